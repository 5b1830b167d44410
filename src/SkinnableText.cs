using TMPro;
using UnityEngine;

/// <summary>
/// A TextMeshPro text of the settings box that takes a skin's font and colour for its role.
/// </summary>
public class SkinnableText : MonoBehaviour
{
    public SkinnableTextType type;

    private TextMeshPro text;

    public void SetFont(TMP_FontAsset font, Color32 color)
    {
        if (text == null)
        {
            text = GetComponent<TextMeshPro>();
        }

        text.font = font;
        text.color = color;
    }
}
