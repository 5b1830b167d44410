// Stand-in for Unity's Input: touches, keys and acceleration hold what the host puts there (through EngineHost).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only two keys exist here, with Unity's values for them; Unity's KeyCode names every key.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    /// <summary>
    /// A touch here carries only its phase; Unity's Touch also gives position, fingerId and more.
    /// </summary>
    public struct Touch
    {
        internal TouchPhase m_Phase;

        public TouchPhase phase => m_Phase;
    }

    public static class Input
    {
        private static readonly List<Touch> s_Touches = new List<Touch>();
        private static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        public static Vector3 acceleration { get; internal set; } = new Vector3(0f, 0f, -1f);

        public static int touchCount => s_Touches.Count;

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_KeysDown.Contains(key);
        }

        internal static void PressKey(KeyCode key)
        {
            s_KeysDown.Add(key);
        }

        internal static void AddTouch()
        {
            s_Touches.Add(new Touch { m_Phase = TouchPhase.Began });
        }

        // After each frame: pressed keys are released, a touch that began ends, an ended touch goes.
        internal static void EndFrame()
        {
            s_KeysDown.Clear();
            for (int i = s_Touches.Count - 1; i >= 0; i--)
            {
                Touch touch = s_Touches[i];
                if (touch.m_Phase == TouchPhase.Ended)
                {
                    s_Touches.RemoveAt(i);
                }
                else
                {
                    touch.m_Phase = TouchPhase.Ended;
                    s_Touches[i] = touch;
                }
            }
        }

        internal static void Clear()
        {
            s_Touches.Clear();
            s_KeysDown.Clear();
            acceleration = new Vector3(0f, 0f, -1f);
        }
    }
}
