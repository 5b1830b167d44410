// Stand-in for TextMesh Pro (TMPro): text components and font assets hold their values; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center = 514
    }

    public class TMP_FontAsset : Object
    {
    }

    /// <summary>
    /// Unlike TextMesh Pro, setting a value here builds no mesh and marks nothing for redraw.
    /// </summary>
    public class TextMeshPro : MonoBehaviour
    {
        private string m_Text = "";
        private Color m_Color = Color.white;
        private TMP_FontAsset m_Font;
        private float m_FontSize = 36f;
        private TextAlignmentOptions m_Alignment;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public TMP_FontAsset font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public float fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }
    }
}
