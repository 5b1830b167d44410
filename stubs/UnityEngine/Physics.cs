// Stand-in for Unity's physics: each fixed step the NuGet package Jitter2 moves the bodies (colliders as boxes; dynamic Rigidbodies under gravity, forces and contacts, kinematic ones and body-less colliders where the game puts them, triggers left out) and the transforms take their poses; Raycast, OverlapSphere and the trigger and collision Enter/Stay/Exit messages test the colliders' axis-aligned bounds by Unity's rules.
using System;
using System.Collections.Generic;
using System.Linq;

using Jitter2;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        /// <summary>
        /// Internal here, while Unity makes attachedRigidbody public.
        /// </summary>
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    Rigidbody body = t.m_GameObject.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        public Bounds bounds => WorldBounds(LocalBox());

        // The closest point on the collider's box (its bounds) to the position.
        public Vector3 ClosestPoint(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        internal virtual Bounds LocalBox()
        {
            return new Bounds(Vector3.zero, Vector3.one);
        }

        internal bool IsLive => !m_Destroyed && m_Enabled && m_GameObject.activeInHierarchy;

        internal Bounds WorldBounds(Bounds local)
        {
            Transform t = transform;
            Vector3 lo = local.min;
            Vector3 hi = local.max;
            Bounds result = new Bounds(t.TransformPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
                result.Encapsulate(t.TransformPoint(corner));
            }
            return result;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override Bounds LocalBox()
        {
            return new Bounds(m_Center, m_Size);
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_SharedMesh;
        [SerializeField] private bool m_InflateMesh;

        public bool inflateMesh
        {
            get { return m_InflateMesh; }
            set { m_InflateMesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set { m_SharedMesh = value; }
        }

        internal override Bounds LocalBox()
        {
            Mesh mesh = m_SharedMesh;
            if (mesh == null)
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                mesh = filter != null ? filter.sharedMesh : null;
            }
            return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
        }
    }

    public class Rigidbody : Component
    {
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private bool m_UseGravity = true;
        private bool m_DetectCollisions = true;
        /// <summary>
        /// Mass has no public property here; Unity's Rigidbody.mass lets game code read and set it.
        /// </summary>
        [SerializeField] internal float m_Mass = 1f;
        // What AddForce and AddTorque gave since the last step, as impulses.
        internal Vector3 m_Impulse;
        internal Vector3 m_AngularImpulse;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        public bool useGravity
        {
            get { return m_UseGravity; }
            set { m_UseGravity = value; }
        }

        public bool detectCollisions
        {
            get { return m_DetectCollisions; }
            set { m_DetectCollisions = value; }
        }

        public float drag
        {
            get { return m_Drag; }
            set { m_Drag = value; }
        }

        public float angularDrag
        {
            get { return m_AngularDrag; }
            set { m_AngularDrag = value; }
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!m_IsKinematic)
            {
                m_Impulse += Change(force, mode) * m_Mass;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (!m_IsKinematic)
            {
                // Unity adds Acceleration and VelocityChange torques straight to the angular
                // velocity, whatever the inertia. Here every mode becomes an angular impulse that
                // Move divides by the body's inertia, so those two modes depend on the body's
                // shape and size.
                m_AngularImpulse += Change(torque, mode) * m_Mass;
            }
        }

        private Vector3 Change(Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return amount / m_Mass;
                case ForceMode.VelocityChange: return amount;
                case ForceMode.Acceleration: return amount * EngineHost.FrameTime;
                default: return amount / m_Mass * EngineHost.FrameTime;
            }
        }
    }

    /// <summary>
    /// Collision here gives only the other collider; Unity's also offers the other rigidbody,
    /// gameObject, contact points, impulse and relative velocity.
    /// </summary>
    public class Collision
    {
        private readonly Collider m_Collider;
        private readonly Rigidbody m_Rigidbody;

        internal Collision(Collider other)
        {
            m_Collider = other;
            m_Rigidbody = other.attachedRigidbody;
        }

        public Collider collider => m_Collider;
    }

    /// <summary>
    /// The distance and normal are filled in but have no public getters here, unlike Unity's
    /// RaycastHit.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;

        public Collider collider => m_Collider;

        /// <summary>
        /// This is always the collider's own transform, whereas Unity gives the transform of the
        /// attached Rigidbody when the collider has one.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;

        public Vector3 point => m_Point;
    }

    public static class Physics
    {
        private sealed class Contact
        {
            public Collider a;
            public Collider b;
            public bool trigger;
            public bool seen;
        }

        // A body of the package for a Rigidbody or a body-less collider, with the pose its transform had after the last step.
        private sealed class Body
        {
            public RigidBody j;
            public string shape;
            public Vector3 offset;
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 velocity;
            public Vector3 angularVelocity;
        }

        // The package's contact tolerances suit bodies of about a metre, ten times the pieces: lengths go to it in decimetres.
        private const float SCALE = 10f;

        /// <summary>
        /// Gravity stays at Unity's default of 9.81 downwards, in decimetres here, and there is no
        /// Physics.gravity to change it as there is in Unity.
        /// </summary>
        private static readonly World s_World = new World { Gravity = new JVector(0f, -9.81f * SCALE, 0f) };
        private static readonly Dictionary<Component, Body> s_Bodies = new Dictionary<Component, Body>();
        private static readonly Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();
        private static readonly List<Contact> s_ContactOrder = new List<Contact>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 1e-12f)
            {
                return false;
            }
            bool found = false;
            foreach (Collider c in EngineCore.s_Colliders)
            {
                // UseGlobal acts as Collide here. Unity reads Physics.queriesHitTriggers for it,
                // which is true by default, and this stub has no such setting.
                if (!c.IsLive || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                {
                    continue;
                }
                if (IntersectRay(c.bounds, origin, dir, out float distance, out Vector3 normal) && distance <= maxDistance && (!found || distance < hitInfo.m_Distance))
                {
                    found = true;
                    hitInfo.m_Collider = c;
                    hitInfo.m_Distance = distance;
                    hitInfo.m_Point = origin + dir * distance;
                    hitInfo.m_Normal = normal;
                }
            }
            return found;
        }

        /// <summary>
        /// Triggers are always included and there is no QueryTriggerInteraction overload, unlike
        /// Unity.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in EngineCore.s_Colliders)
            {
                if (c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0 && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        private static bool IntersectRay(Bounds box, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 lo = box.min;
            Vector3 hi = box.max;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axisHit = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(dir[axis]) < 1e-9f)
                {
                    if (origin[axis] < lo[axis] || origin[axis] > hi[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - origin[axis]) / dir[axis];
                float t2 = (hi[axis] - origin[axis]) / dir[axis];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axisHit = axis;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (tMax < 0f)
            {
                return false;
            }
            if (tMin < 0f)
            {
                // The ray starts inside the box: Unity reports no hit for it.
                return false;
            }
            distance = tMin;
            if (axisHit >= 0)
            {
                Vector3 n = Vector3.zero;
                n[axisHit] = dir[axisHit] > 0f ? -1f : 1f;
                normal = n;
            }
            return true;
        }

        private static long Key(Collider a, Collider b)
        {
            return ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
        }

        private static JVector J(Vector3 v, float scale = SCALE) => new JVector(v.x * scale, v.y * scale, v.z * scale);

        private static Vector3 U(JVector v, float scale = SCALE) => new Vector3(v.X / scale, v.Y / scale, v.Z / scale);

        private static JQuaternion J(Quaternion q) => new JQuaternion(q.x, q.y, q.z, q.w);

        // The collider's box in the world's units.
        private static Vector3 Size(Collider c)
        {
            Vector3 size = Vector3.Scale(c.LocalBox().max - c.LocalBox().min, c.transform.lossyScale);
            return new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z));
        }

        // The boxes of the owner's solid colliders as the package's shapes, around their centre of mass.
        private static Body Create(Transform t, List<Collider> colliders, string shape)
        {
            Quaternion inverse = Quaternion.Inverse(t.rotation);
            Vector3[] centers = colliders.Select(c => c.transform.TransformPoint((c.LocalBox().min + c.LocalBox().max) * 0.5f)).ToArray();
            Vector3[] sizes = colliders.Select(Size).ToArray();
            float[] volumes = sizes.Select(v => v.x * v.y * v.z).ToArray();
            float volume = volumes.Sum();
            Vector3 com = Vector3.zero;
            for (int i = 0; i < centers.Length; i++)
            {
                com += centers[i] * (volumes[i] / volume);
            }
            Body body = new Body { j = s_World.CreateRigidBody(), shape = shape, offset = inverse * (com - t.position) };
            for (int i = 0; i < centers.Length; i++)
            {
                JMatrix turn = JMatrix.CreateFromQuaternion(J(inverse * colliders[i].transform.rotation));
                body.j.AddShape(new TransformedShape(new BoxShape(J(sizes[i])), J(inverse * (centers[i] - com)), turn), MassInertiaUpdateMode.Preserve);
            }
            Rigidbody rb = t.GetComponent<Rigidbody>();
            body.j.SetMassInertia(rb != null ? rb.m_Mass : 1f);
            // Pieces keep the package's smooth default and the ground grips (pairs take the larger): a push high on a piece tips it.
            body.j.Friction = rb != null ? body.j.Friction : 1f;
            // A thrown piece would otherwise sink a frame's fall into the board before its contact is found.
            body.j.EnableCcd = true;
            body.j.Position = J(com);
            body.j.Orientation = J(t.rotation);
            body.position = t.position;
            body.rotation = t.rotation;
            return body;
        }

        // One step of the package: bodies follow the colliders, dynamic ones are stepped and their transforms take the poses.
        private static void Move()
        {
            float dt = EngineHost.FrameTime;
            Dictionary<Component, List<Collider>> owners = new Dictionary<Component, List<Collider>>();
            foreach (Collider c in EngineCore.s_Colliders)
            {
                Rigidbody rb = c.attachedRigidbody;
                if (c.IsLive && !c.isTrigger && (rb == null || rb.detectCollisions))
                {
                    Component owner = rb != null ? (Component)rb : c;
                    if (!owners.TryGetValue(owner, out List<Collider> list))
                    {
                        owners[owner] = list = new List<Collider>();
                    }
                    list.Add(c);
                }
            }
            foreach (KeyValuePair<Component, List<Collider>> pair in owners)
            {
                Transform t = pair.Key.transform;
                string shape = string.Join(";", pair.Value.Select(c =>
                {
                    Vector3 size = Size(c);
                    return c.GetInstanceID() + ":" + size.x + "," + size.y + "," + size.z;
                }));
                if (s_Bodies.TryGetValue(pair.Key, out Body body) && body.shape != shape)
                {
                    s_World.Remove(body.j);
                    body = null;
                }
                if (body == null)
                {
                    s_Bodies[pair.Key] = body = Create(t, pair.Value, shape);
                }
                RigidBody j = body.j;
                Rigidbody rb = pair.Key as Rigidbody;
                Vector3 target = t.position + t.rotation * body.offset;
                if (rb != null && !rb.isKinematic)
                {
                    bool was = j.MotionType == MotionType.Dynamic;
                    j.MotionType = MotionType.Dynamic;
                    if (t.position != body.position || t.rotation != body.rotation)
                    {
                        j.Position = J(target);
                        j.Orientation = J(t.rotation);
                    }
                    if (!was || rb.velocity != body.velocity)
                    {
                        j.Velocity = J(rb.velocity);
                    }
                    if (!was || rb.angularVelocity != body.angularVelocity)
                    {
                        j.AngularVelocity = J(rb.angularVelocity, 1f);
                    }
                    j.AffectedByGravity = rb.useGravity;
                    j.Damping = (Math.Min(1f, rb.drag * dt), Math.Min(1f, rb.angularDrag * dt));
                    j.ApplyImpulse(J(rb.m_Impulse), true);
                    JMatrix turn = JMatrix.CreateFromQuaternion(j.Orientation);
                    JSymmetricMatrix inertia = j.InverseInertia;
                    JVector spin = j.AngularVelocity + JVector.Transform(JVector.Transform(JVector.TransposedTransform(J(rb.m_AngularImpulse, SCALE * SCALE), turn), inertia), turn);
                    // Unity's default maxAngularVelocity.
                    j.AngularVelocity = spin * Math.Min(1f, 7f / Math.Max(spin.Length(), 1e-6f));
                    rb.m_Impulse = rb.m_AngularImpulse = Vector3.zero;
                }
                else
                {
                    // Kinematic: it moves to where the game put it at the speed that takes, pushing what is in the way.
                    j.MotionType = MotionType.Kinematic;
                    if (t.rotation != body.rotation)
                    {
                        j.Orientation = J(t.rotation);
                    }
                    j.Velocity = J((target - U(j.Position)) / dt);
                    j.AngularVelocity = JVector.Zero;
                }
            }
            foreach (KeyValuePair<Component, Body> pair in s_Bodies.ToArray())
            {
                if (!owners.ContainsKey(pair.Key))
                {
                    s_World.Remove(pair.Value.j);
                    s_Bodies.Remove(pair.Key);
                }
            }
            s_World.Step(dt, false);
            foreach (KeyValuePair<Component, Body> pair in s_Bodies)
            {
                Transform t = pair.Key.transform;
                RigidBody j = pair.Value.j;
                if (j.MotionType == MotionType.Dynamic && pair.Key is Rigidbody rb)
                {
                    JQuaternion q = j.Orientation;
                    t.rotation = new Quaternion(q.X, q.Y, q.Z, q.W);
                    t.position = U(j.Position) - t.rotation * pair.Value.offset;
                    rb.velocity = pair.Value.velocity = U(j.Velocity);
                    rb.angularVelocity = pair.Value.angularVelocity = U(j.AngularVelocity, 1f);
                }
                pair.Value.position = t.position;
                pair.Value.rotation = t.rotation;
            }
        }

        internal static void Simulate()
        {
            Move();
            List<Collider> live = new List<Collider>();
            foreach (Collider c in EngineCore.s_Colliders)
            {
                if (c.IsLive)
                {
                    live.Add(c);
                }
            }
            int n = live.Count;
            Bounds[] bounds = new Bounds[n];
            Rigidbody[] bodies = new Rigidbody[n];
            int[] order = new int[n];
            for (int i = 0; i < n; i++)
            {
                bounds[i] = live[i].bounds;
                bodies[i] = live[i].attachedRigidbody;
                order[i] = i;
            }
            Array.Sort(order, (x, y) =>
            {
                int byX = bounds[x].min.x.CompareTo(bounds[y].min.x);
                return byX != 0 ? byX : x.CompareTo(y);
            });
            foreach (Contact contact in s_ContactOrder)
            {
                contact.seen = false;
            }
            List<Contact> entered = new List<Contact>();
            List<Contact> stayed = new List<Contact>();
            for (int oi = 0; oi < n; oi++)
            {
                int i = order[oi];
                float maxX = bounds[i].max.x;
                for (int oj = oi + 1; oj < n && bounds[order[oj]].min.x <= maxX; oj++)
                {
                    int j = order[oj];
                    if (!bounds[i].Intersects(bounds[j]))
                    {
                        continue;
                    }
                    Rigidbody ra = bodies[i];
                    Rigidbody rb = bodies[j];
                    // Layers play no part in which pairs meet, here or in Move. Unity also skips
                    // pairs whose layers its collision matrix keeps apart, and pairs set by
                    // Physics.IgnoreCollision, which this stub lacks.
                    if ((ra != null && ra == rb) || (ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions))
                    {
                        continue;
                    }
                    Collider a = i < j ? live[i] : live[j];
                    Collider b = i < j ? live[j] : live[i];
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool allowed = trigger ? (ra != null || rb != null) : ((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic));
                    if (!allowed)
                    {
                        continue;
                    }
                    long key = Key(a, b);
                    if (s_Contacts.TryGetValue(key, out Contact existing) && existing.trigger == trigger)
                    {
                        existing.seen = true;
                        stayed.Add(existing);
                    }
                    else
                    {
                        entered.Add(new Contact { a = a, b = b, trigger = trigger, seen = true });
                    }
                }
            }
            List<Contact> exited = new List<Contact>();
            foreach (Contact contact in s_ContactOrder)
            {
                if (!contact.seen)
                {
                    exited.Add(contact);
                    s_Contacts.Remove(Key(contact.a, contact.b));
                }
            }
            s_ContactOrder.RemoveAll(c => !c.seen);
            foreach (Contact contact in entered)
            {
                long key = Key(contact.a, contact.b);
                if (s_Contacts.TryGetValue(key, out Contact old))
                {
                    s_ContactOrder.Remove(old);
                }
                s_Contacts[key] = contact;
                s_ContactOrder.Add(contact);
            }
            foreach (Contact contact in exited)
            {
                // A disabled, inactive or destroyed collider leaves silently, as in Unity.
                if (contact.a.IsLive && contact.b.IsLive)
                {
                    Dispatch(contact, "Exit");
                }
            }
            foreach (Contact contact in entered)
            {
                Dispatch(contact, "Enter");
            }
            foreach (Contact contact in stayed)
            {
                Dispatch(contact, "Stay");
            }
        }

        private static void Dispatch(Contact contact, string phase)
        {
            if (contact.trigger)
            {
                SendPair(contact.a, contact.b, "OnTrigger" + phase, contact.b);
                SendPair(contact.b, contact.a, "OnTrigger" + phase, contact.a);
            }
            else
            {
                SendPair(contact.a, contact.b, "OnCollision" + phase, new Collision(contact.b));
                SendPair(contact.b, contact.a, "OnCollision" + phase, new Collision(contact.a));
            }
        }

        private static void SendPair(Collider self, Collider other, string message, object argument)
        {
            if (self.m_Destroyed || other.m_Destroyed)
            {
                return;
            }
            GameObject own = self.gameObject;
            EngineCore.SendToGameObject(own, message, argument);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != own)
            {
                EngineCore.SendToGameObject(body.gameObject, message, argument);
            }
        }

        internal static void Clear()
        {
            s_World.Clear();
            s_Bodies.Clear();
            s_Contacts.Clear();
            s_ContactOrder.Clear();
        }
    }
}
