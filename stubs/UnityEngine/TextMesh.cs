// Stand-in for Unity's legacy TextMesh and Font: they hold their values; nothing is drawn.
namespace UnityEngine
{
    /// <summary>
    /// TextAnchor lists only MiddleCenter, at the value 4 it has in Unity, which also defines the
    /// other eight anchors.
    /// </summary>
    public enum TextAnchor
    {
        MiddleCenter = 4
    }

    public sealed class Font : Object
    {
        private Material m_Material;

        public Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        private string m_Text = "";
        private Font m_Font;
        private TextAnchor m_Anchor;
        private int m_FontSize;
        private Color m_Color = Color.white;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public TextAnchor anchor
        {
            get { return m_Anchor; }
            set { m_Anchor = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }
}
