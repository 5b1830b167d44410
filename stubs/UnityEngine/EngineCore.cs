// Stand-in for Unity's engine core: the scene's objects, script messages by reflection, activation, coroutines, Instantiate, Destroy and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineCore
    {
        internal const double Step = 0.02;

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> s_Colliders = new List<Collider>();
        internal static readonly List<Animator> s_Animators = new List<Animator>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, double>> s_PendingDestroys = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<string, MethodInfo> s_MethodCache = new Dictionary<string, MethodInfo>();

        internal static int s_Frame;
        internal static double s_Time;
        private static int s_Tick;

        // ---- objects and components ----

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go))
            {
                return null;
            }
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent: cannot add " + type + " to " + go.name);
                return null;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type named by each RequireComponent is added here, while Unity
                // also adds the second and third types the attribute can name.
                Type r = required.m_Type0;
                if (r != null && !r.IsAbstract && go.GetComponent(r) == null)
                {
                    AddComponent(go, r);
                }
            }
            Component c = CreateComponent(go, type);
            if (go.activeInHierarchy)
            {
                ActivateComponent(c);
            }
            return c;
        }

        private static Component CreateComponent(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
            }
            if (c is Collider col)
            {
                s_Colliders.Add(col);
            }
            if (c is Animator an)
            {
                s_Animators.Add(an);
            }
            return c;
        }

        private static void ActivateComponent(Component c)
        {
            GameObject go = c.m_GameObject;
            if (c.m_Destroyed || !go.activeInHierarchy)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                if (!mb.m_Awoken)
                {
                    mb.m_Awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && go.activeInHierarchy)
                {
                    mb.m_OnEnableCalled = true;
                    Send(mb, "OnEnable");
                }
            }
            else if (c is Animator an && an.m_Enabled)
            {
                an.Rebind();
            }
        }

        private static void DeactivateComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    Send(mb, "OnDisable");
                }
            }
        }

        private static void CollectSubtree(GameObject go, List<GameObject> list, bool activeOnly)
        {
            if (activeOnly && !go.m_ActiveSelf)
            {
                return;
            }
            list.Add(go);
            foreach (Transform child in go.transform.m_Children)
            {
                CollectSubtree(child.m_GameObject, list, activeOnly);
            }
        }

        internal static void ChangeActivation(GameObject go, bool active)
        {
            // The object itself changed; below it, only the children that are active themselves follow.
            List<GameObject> list = new List<GameObject> { go };
            foreach (Transform child in go.transform.m_Children)
            {
                CollectSubtree(child.m_GameObject, list, true);
            }
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (active)
                    {
                        if (!g.activeInHierarchy)
                        {
                            break;
                        }
                        ActivateComponent(c);
                    }
                    else
                    {
                        DeactivateComponent(c);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || !b.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (b is MonoBehaviour mb)
            {
                if (mb.m_Enabled && !mb.m_OnEnableCalled)
                {
                    ActivateComponent(mb);
                }
                else if (!mb.m_Enabled && mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    Send(mb, "OnDisable");
                }
            }
            else if (b is Animator an && an.m_Enabled)
            {
                an.Rebind();
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroys.Add(new KeyValuePair<Object, double>(obj, s_Time + Math.Max(0f, delay)));
        }

        private static void ProcessDestroys()
        {
            if (s_PendingDestroys.Count == 0)
            {
                return;
            }
            List<KeyValuePair<Object, double>> due = new List<KeyValuePair<Object, double>>();
            for (int i = 0; i < s_PendingDestroys.Count; i++)
            {
                if (s_PendingDestroys[i].Value <= s_Time + 1e-6)
                {
                    due.Add(s_PendingDestroys[i]);
                    s_PendingDestroys.RemoveAt(i);
                    i--;
                }
            }
            foreach (KeyValuePair<Object, double> entry in due)
            {
                DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy)
            {
                ChangeActivation(go, false);
            }
            List<GameObject> list = new List<GameObject>();
            CollectSubtree(go, list, false);
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!(c is Transform))
                    {
                        DestroyComponent(c);
                    }
                }
            }
            Transform t = go.transform;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            foreach (GameObject g in list)
            {
                g.transform.m_Destroyed = true;
                g.m_Destroyed = true;
                s_Objects.Remove(g);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                DeactivateComponent(mb);
                if (mb.m_Awoken)
                {
                    Send(mb, "OnDestroy");
                }
                s_Behaviours.Remove(mb);
            }
            if (c is Collider col)
            {
                s_Colliders.Remove(col);
            }
            if (c is Animator an)
            {
                s_Animators.Remove(an);
            }
            c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // ---- instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component component)
            {
                source = component.m_GameObject;
            }
            if (source == null)
            {
                return original.CloneAsset();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneHierarchy(source, map, true);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            Transform st = source.transform;
            if (position.HasValue || worldSpace || parent == null)
            {
                rt.m_LocalPosition = position ?? st.position;
                rt.m_LocalRotation = rotation ?? st.rotation;
                rt.m_LocalScale = st.lossyScale;
                if (parent != null)
                {
                    rt.SetParent(parent, true);
                }
            }
            else
            {
                rt.SetParent(parent, false);
            }
            if (source.m_ActiveSelf)
            {
                root.SetActive(true);
            }
            return map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map, bool isRoot)
        {
            GameObject go = new GameObject(source.name);
            go.m_ActiveSelf = !isRoot && source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            Transform st = source.transform;
            Transform t = go.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            foreach (Component c in source.m_Components)
            {
                if (!(c is Transform) && !c.m_Destroyed)
                {
                    map[c] = CreateComponent(go, c.GetType());
                }
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject copy = CloneHierarchy(child.m_GameObject, map, false);
                copy.transform.m_Parent = t;
                t.m_Children.Add(copy.transform);
            }
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb)
            {
                ((Behaviour)to).m_Enabled = fb.m_Enabled;
            }
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f))
                    {
                        continue;
                    }
                    f.SetValue(to, MapValue(f.GetValue(from), f.GetValue(to), map, 0));
                }
            }
        }

        // What Unity serializes, and so copies: public fields and [SerializeField] ones, not [NonSerialized] ones or delegates.
        private static bool IsSerializedField(FieldInfo f)
        {
            // Readonly instance fields pass this test and are copied by reflection, while Unity
            // does not serialize readonly fields and leaves the clone with its own initialized
            // value.
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        private static object MapValue(object value, object fallback, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Events.UnityEventBase unityEvent)
            {
                return unityEvent.Copy();
            }
            Type type = value.GetType();
            // Structs come back as they are, so a struct field that refers to an object inside the
            // copied hierarchy still points at the original's object, while Unity serializes
            // struct fields one by one and remaps such references to the clone.
            if (type.IsValueType || type == typeof(string))
            {
                return value;
            }
            if (type.IsArray)
            {
                Array array = (Array)((Array)value).Clone();
                if (!type.GetElementType().IsValueType && array.Rank == 1)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(MapValue(array.GetValue(i), array.GetValue(i), map, depth + 1), i);
                    }
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(MapValue(item, item, map, depth + 1));
                }
                return list;
            }
            // Only serializable classes from the same assembly as this engine are copied field by
            // field, and only below depth 8, while Unity copies [Serializable] classes from any
            // script assembly down to a depth of ten.
            if (depth < 8 && type.IsSerializable && type.Assembly == typeof(EngineCore).Assembly && !typeof(Delegate).IsAssignableFrom(type))
            {
                // A serializable plain class is copied as a Unity serialized field is.
                object copy = Activator.CreateInstance(type, true);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerializedField(f))
                        {
                            continue;
                        }
                        f.SetValue(copy, MapValue(f.GetValue(value), f.GetValue(copy), map, depth + 1));
                    }
                }
                return copy;
            }
            // Other objects (dictionaries, sets, plain classes) are not serialized by Unity: the copy keeps its own.
            return fallback;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            if (s_MethodCache.TryGetValue(key, out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_MethodCache[key] = found;
            return found;
        }

        internal static bool Send(MonoBehaviour target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null)
            {
                return false;
            }
            Call(target, m, args);
            return true;
        }

        internal static void Call(MonoBehaviour target, MethodInfo m, object[] args)
        {
            ParameterInfo[] parameters = m.GetParameters();
            object[] actual = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                actual[i] = args != null && i < args.Length ? args[i] : (parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType) : null);
            }
            object result;
            try
            {
                result = m.Invoke(target, actual);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            if (result is IEnumerator routine && !target.m_Destroyed && target.m_GameObject.activeInHierarchy)
            {
                // Any message that returns an IEnumerator becomes a coroutine here, Update and
                // LateUpdate included, while Unity rejects those as coroutines.
                StartCoroutine(target, routine);
            }
        }

        internal static void SendToGameObject(GameObject go, string name, params object[] args)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy)
                {
                    Send(mb, name, args);
                }
            }
        }

        internal static void SendToAll(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy)
                {
                    Send(mb, name, args);
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Routine = routine;
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_Owner == owner)
            {
                Finish(routine);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Owner == owner)
                {
                    Finish(c);
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
        }

        private static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                bool more;
                try
                {
                    more = c.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!more || c.m_Done)
                {
                    Finish(c);
                    return;
                }
                object yielded = c.m_Routine.Current;
                c.m_YieldFrame = s_Frame;
                c.m_YieldTick = s_Tick;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    Coroutine child = StartCoroutine(c.m_Owner, nested);
                    if (child == null || child.m_Done)
                    {
                        continue;
                    }
                    yielded = child;
                }
                else if (yielded is Coroutine waited && waited.m_Done)
                {
                    continue;
                }
                else if (yielded is WaitForSeconds wait)
                {
                    c.m_ResumeTime = s_Time + wait.m_Seconds;
                }
                c.m_Waiting = yielded;
                return;
            }
        }

        private static bool CanResume(Coroutine c, bool endOfFrame)
        {
            object waiting = c.m_Waiting;
            if (endOfFrame)
            {
                return waiting is WaitForEndOfFrame && s_Tick > c.m_YieldTick;
            }
            if (waiting is WaitForEndOfFrame)
            {
                return false;
            }
            if (waiting is Coroutine child)
            {
                return child.m_Done;
            }
            if (s_Frame <= c.m_YieldFrame)
            {
                return false;
            }
            if (waiting is WaitForSeconds)
            {
                // Game time moves in fixed 0.02 s frames, so WaitForSeconds(0.05) yielded at 0.10
                // resumes in the frame at 0.16, while in Unity the frame times, and so the resume
                // time, follow the real frame rate.
                return s_Time + 1e-5 >= c.m_ResumeTime;
            }
            if (waiting is CustomYieldInstruction custom)
            {
                return !custom.keepWaiting;
            }
            // Any other yielded value, such as null or a WaitForFixedUpdate, resumes in the next
            // frame after Update, while Unity resumes WaitForFixedUpdate after the physics step.
            return true;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            s_Tick++;
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done)
                {
                    continue;
                }
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if (CanResume(c, endOfFrame))
                {
                    Advance(c);
                }
            }
        }

        // ---- invokes ----

        private sealed class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public int Frame;
        }

        private static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            s_Invokes.Add(new PendingInvoke { Owner = owner, Method = method, Due = s_Time + Math.Max(0f, delay), Frame = s_Frame });
        }

        // As in Unity, a pending Invoke survives deactivation and ends with its behaviour.
        private static void RunInvokes()
        {
            foreach (PendingInvoke pending in s_Invokes.ToArray())
            {
                if (pending.Owner.m_Destroyed)
                {
                    s_Invokes.Remove(pending);
                    continue;
                }
                if (s_Frame > pending.Frame && s_Time + 1e-5 >= pending.Due)
                {
                    s_Invokes.Remove(pending);
                    MethodInfo m = FindMethod(pending.Owner.GetType(), pending.Method);
                    if (m == null)
                    {
                        Debug.LogError("Trying to Invoke method: " + pending.Owner.GetType().Name + "." + pending.Method + " couldn't be called.");
                        continue;
                    }
                    Call(pending.Owner, m, null);
                }
            }
        }

        // ---- frame ----

        private static bool IsRunning(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy;
        }

        private static void RunStarts(MonoBehaviour[] behaviours)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.m_Started && mb.m_Awoken && IsRunning(mb))
                {
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            }
        }

        private static void RunMessage(MonoBehaviour[] behaviours, string name)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.m_Started && IsRunning(mb))
                {
                    MethodInfo m = FindMethod(mb.GetType(), name);
                    if (m != null)
                    {
                        Call(mb, m, null);
                    }
                }
            }
        }

        internal static void Frame()
        {
            s_Frame++;
            // Time is the frame count times the fixed step (frame 3 gives 0.06) and never real
            // elapsed time as in Unity.
            s_Time = s_Frame * Step;
            s_Tick++;
            EngineHost.RaiseFrameStarted();
            RunStarts(s_Behaviours.ToArray());
            // FixedUpdate and the physics step run exactly once per frame, because the frame time
            // equals the fixed step, while Unity runs them zero or more times per frame depending
            // on the time that has passed.
            RunMessage(s_Behaviours.ToArray(), "FixedUpdate");
            Physics.Simulate();
            MonoBehaviour[] behaviours = s_Behaviours.ToArray();
            RunStarts(behaviours);
            RunMessage(behaviours, "Update");
            RunCoroutines(false);
            RunInvokes();
            foreach (Animator animator in s_Animators.ToArray())
            {
                animator.Advance(Time.deltaTime);
            }
            RunMessage(s_Behaviours.ToArray(), "LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            Input.EndFrame();
        }

        internal static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Colliders.Clear();
            s_Animators.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroys.Clear();
            s_Frame = 0;
            s_Time = 0;
            s_Tick = 0;
            Physics.Clear();
        }
    }
}
