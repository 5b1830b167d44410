/*
 * A serializable name and on/off pair for one settings toggle.
 */
using System;

[Serializable]
public class ToggleData
{
    public string name;
    public bool isEnabled;

    public ToggleData(string name, bool isEnabled)
    {
        this.name = name;
        this.isEnabled = isEnabled;
    }
}
