/*
 * Per-skin text styling: a TextMesh Pro font asset and a color.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public struct TextInfo
{
    public Skin skin;
    public TMP_FontAsset font;
    public Color32 color;
}
