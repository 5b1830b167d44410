// Stand-in for Unity's MonoBehaviour: a script component; its messages (Awake, Start, Update, ...) are found by reflection and its coroutines run on the engine's frames.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineCore.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            EngineCore.StopCoroutine(this, routine);
        }

        // Calls the named method after that many seconds of game time, unless the object is disabled or destroyed first.
        public void Invoke(string methodName, float time)
        {
            EngineCore.Invoke(this, methodName, time);
        }

        public void StopAllCoroutines()
        {
            EngineCore.StopAllCoroutines(this);
        }
    }
}
