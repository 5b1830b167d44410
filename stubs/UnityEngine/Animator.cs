// Stand-in for Unity's Animator: plays the named states of a placeholder controller built by the host, in game time, and fires their animation events by method name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public sealed class AnimationClip : Object
    {
        internal float m_Length;

        public float length => m_Length;
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;

        public AnimationClip clip => m_Clip;
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;

        public bool IsName(string name)
        {
            return m_Name != null && m_Name == name;
        }

        public float normalizedTime => m_NormalizedTime;

        public float length => m_Length;

        public float speed => m_Speed;
    }

    // Host-built stand-in for an animator controller asset: states (name, length, events), triggers and bools that lead to states, and a default state.
    public class PlaceholderAnimatorController : RuntimeAnimatorController
    {
        public sealed class State
        {
            public string Name;
            public float Length;
            public float Speed = 1f;
            public bool Loop;
            public string Next;
            internal readonly List<StateEvent> Events = new List<StateEvent>();
            internal AnimationClip Clip;
        }

        internal sealed class StateEvent
        {
            public float Time;
            public string Method;
            public object Argument;
        }

        internal sealed class Transition
        {
            public string From;
            public string Parameter;
            public bool IsTrigger;
            public bool Value;
            public string To;
        }

        internal readonly Dictionary<string, State> m_States = new Dictionary<string, State>();
        internal readonly List<Transition> m_Transitions = new List<Transition>();

        public PlaceholderAnimatorController(string name)
        {
            this.name = name;
        }

        public string DefaultState { get; set; }

        public State AddState(string name, float length, bool loop = false, string next = null)
        {
            State state = new State { Name = name, Length = length, Loop = loop, Next = next };
            state.Clip = new AnimationClip { name = name, m_Length = length };
            m_States[name] = state;
            if (DefaultState == null)
            {
                DefaultState = name;
            }
            return state;
        }

        public PlaceholderAnimatorController AddEvent(string state, float time, string method, object argument = null)
        {
            List<StateEvent> events = m_States[state].Events;
            events.Add(new StateEvent { Time = time, Method = method, Argument = argument });
            events.Sort((a, b) => a.Time.CompareTo(b.Time));
            return this;
        }

        public PlaceholderAnimatorController AddTrigger(string trigger, string toState, string fromState = null)
        {
            m_Transitions.Add(new Transition { From = fromState, Parameter = trigger, IsTrigger = true, To = toState });
            return this;
        }

        public PlaceholderAnimatorController AddBool(string parameter, bool value, string toState, string fromState = null)
        {
            m_Transitions.Add(new Transition { From = fromState, Parameter = parameter, Value = value, To = toState });
            return this;
        }

        internal State Find(string name)
        {
            return name != null && m_States.TryGetValue(name, out State state) ? state : null;
        }
    }

    public class Animator : Behaviour
    {
        private RuntimeAnimatorController m_Controller;
        private PlaceholderAnimatorController.State m_State;
        private float m_StateTime;
        private int m_EventCursor;
        private float m_Speed = 1f;
        private Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private HashSet<string> m_Triggers = new HashSet<string>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                Rebind();
            }
        }

        private PlaceholderAnimatorController Placeholder => m_Controller as PlaceholderAnimatorController;

        /// <summary>
        /// Any name is stored, even one that no transition reads; Unity logs a warning for a
        /// parameter the controller lacks.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            m_Bools[name] = value;
        }

        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
        }

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        // Without a time the state starts from its beginning, unless it is the one already playing.
        public void Play(string stateName, int layer, float normalizedTime = float.NegativeInfinity)
        {
            // The layer argument is ignored, as the placeholder has no layers; Unity plays the
            // state on the layer given.
            PlaceholderAnimatorController controller = Placeholder;
            PlaceholderAnimatorController.State state = controller != null ? controller.Find(stateName) : null;
            if (state == null)
            {
                Debug.LogWarning("Animator.Play: state '" + stateName + "' could not be found on " + name);
                return;
            }
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (state == m_State)
                {
                    return;
                }
                normalizedTime = 0f;
            }
            Enter(state, normalizedTime);
        }

        /// <summary>
        /// layerIndex is ignored, unlike Unity, which reads the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = default(AnimatorStateInfo);
            if (m_State != null)
            {
                info.m_Name = m_State.Name;
                info.m_Length = m_State.Speed != 0f ? m_State.Length / Math.Abs(m_State.Speed) : m_State.Length;
                // Unlike Unity, where the integer part counts finished loops, a looping state
                // wraps its time in Advance, so this stays below about 1; the 1e-4 nudge also
                // shows here, e.g. length 2 at time 1 gives 0.50005.
                info.m_NormalizedTime = m_State.Length > 0f ? (m_StateTime + 1e-4f) / m_State.Length : 1f;
                info.m_Speed = m_State.Speed;
            }
            return info;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (m_State == null)
            {
                return new AnimatorClipInfo[0];
            }
            return new[] { new AnimatorClipInfo { m_Clip = m_State.Clip } };
        }

        internal void Rebind()
        {
            m_Bools = new Dictionary<string, bool>();
            m_Triggers = new HashSet<string>();
            m_State = null;
            PlaceholderAnimatorController controller = Placeholder;
            if (controller != null && controller.Find(controller.DefaultState) is PlaceholderAnimatorController.State state)
            {
                Enter(state, 0f);
            }
        }

        private void Enter(PlaceholderAnimatorController.State state, float normalizedTime)
        {
            m_State = state;
            m_StateTime = normalizedTime * state.Length;
            m_EventCursor = 0;
            List<PlaceholderAnimatorController.StateEvent> events = state.Events;
            bool atEnd = state.Length > 0f && m_StateTime >= state.Length;
            while (m_EventCursor < events.Count && (atEnd || events[m_EventCursor].Time < m_StateTime))
            {
                m_EventCursor++;
            }
        }

        private void TakeTransition()
        {
            PlaceholderAnimatorController controller = Placeholder;
            foreach (PlaceholderAnimatorController.Transition t in controller.m_Transitions)
            {
                if (t.From != null && (m_State == null || t.From != m_State.Name))
                {
                    continue;
                }
                PlaceholderAnimatorController.State target = controller.Find(t.To);
                if (target == null)
                {
                    continue;
                }
                if (t.IsTrigger)
                {
                    if (m_Triggers.Remove(t.Parameter))
                    {
                        // The target starts at once with no blend, whereas a Unity transition may
                        // cross-fade over a set duration and wait for an exit time.
                        Enter(target, 0f);
                        return;
                    }
                }
                else if (target != m_State && m_Bools.TryGetValue(t.Parameter, out bool value) && value == t.Value)
                {
                    Enter(target, 0f);
                    return;
                }
            }
        }

        internal void Advance(float deltaTime)
        {
            if (m_Destroyed || !m_Enabled || !m_GameObject.activeInHierarchy || Placeholder == null)
            {
                return;
            }
            TakeTransition();
            if (m_State == null)
            {
                return;
            }
            PlaceholderAnimatorController.State state = m_State;
            m_StateTime += deltaTime * state.Speed * m_Speed;
            for (int guard = 0; guard < 100 && m_State == state; guard++)
            {
                List<PlaceholderAnimatorController.StateEvent> events = state.Events;
                while (m_State == state && m_EventCursor < events.Count && events[m_EventCursor].Time <= m_StateTime + 1e-4f)
                {
                    PlaceholderAnimatorController.StateEvent e = events[m_EventCursor++];
                    Fire(e);
                }
                if (m_State != state || !state.Loop || state.Length <= 0f || m_StateTime + 1e-4f < state.Length)
                {
                    break;
                }
                m_StateTime = Math.Max(0f, m_StateTime - state.Length);
                m_EventCursor = 0;
            }
            if (m_State == state && !state.Loop && m_StateTime + 1e-4f >= state.Length && state.Next != null)
            {
                PlaceholderAnimatorController.State next = Placeholder.Find(state.Next);
                if (next != null)
                {
                    Enter(next, 0f);
                }
            }
        }

        private void Fire(PlaceholderAnimatorController.StateEvent e)
        {
            bool received = false;
            foreach (Component c in m_GameObject.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed)
                {
                    continue;
                }
                MethodInfo m = EngineCore.FindMethod(mb.GetType(), e.Method);
                if (m == null)
                {
                    continue;
                }
                received = true;
                object argument = e.Argument;
                ParameterInfo[] parameters = m.GetParameters();
                // The one stored argument is converted to the parameter's type, e.g. the int 3 for
                // a float parameter gives 3f; a Unity AnimationEvent instead carries separate
                // float, int, string and object values.
                if (parameters.Length == 1 && argument != null && !parameters[0].ParameterType.IsInstanceOfType(argument))
                {
                    argument = Convert.ChangeType(argument, parameters[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
                }
                EngineCore.Call(mb, m, new[] { argument });
            }
            if (!received)
            {
                Debug.LogError("'" + name + "' AnimationEvent '" + e.Method + "' has no receiver! Are you missing a component?");
            }
        }
    }
}
