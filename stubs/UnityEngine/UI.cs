// Stand-in for Unity UI (UnityEngine.UI): on-screen Text, Image and Button hold their values; a button's onClick calls its listeners.
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Each class here only stores what it is given; the Sprite's texture can be set in this stub,
    /// whereas Unity's Sprite exposes texture read-only.
    /// </summary>
    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;

        public Texture2D texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public class Text : Graphic
    {
        private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class Image : Graphic
    {
        private Sprite m_Sprite;
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;
    }
}
