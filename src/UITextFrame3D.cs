/*
 * Exposes the text of the first TextMeshPro among its children, looking it up on first use and
 * caching it.
 */
using TMPro;
using UnityEngine;

public class UITextFrame3D : MonoBehaviour
{
    private TextMeshPro textField;

    private TextMeshPro TextField
    {
        get
        {
            if (textField == null)
            {
                textField = GetComponentInChildren<TextMeshPro>();
            }
            return textField;
        }
    }

    public string Text
    {
        get { return TextField.text; }
        set
        {
            TextField.text = value;
        }
    }
}
