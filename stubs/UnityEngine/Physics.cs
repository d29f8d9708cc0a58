// Stand-in for the Unity engine's physics: Collider (Box, Sphere, Capsule, Mesh), Rigidbody, ForceMode,
// PhysicMaterial, RaycastHit and Physics (Raycast, RaycastAll, OverlapSphere, the layer collision matrix). Plain:
// shapes are world axis-aligned boxes (rotation ignored; spheres stay spheres), bodies move by their velocity with
// gravity, and trigger overlaps of layers that collide send OnTriggerEnter / OnTriggerExit once per frame
// (Host.FixedStep).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class PhysicMaterial : Object { }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;
        internal virtual Vector3 WorldSize(Vector3 s) { Vector3 v = Vector3.Scale(LocalSize, s); return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
        // World box from the transform's position and lossyScale.
        public Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position + Vector3.Scale(LocalCenter, s), WorldSize(s)); } }
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public PhysicMaterial material;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 WorldSize(Vector3 s) { return Vector3.one * 2 * radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1; // 0 x, 1 y, 2 z
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize
        {
            get { float d = 2 * radius, h = Math.Max(height, d); return new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d); }
        }
    }

    // Treated as a box of the given local size around the object's position.
    public class MeshCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalSize => size;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        [NonSerialized] Vector3 force, torque; // accelerations waiting for the next step

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { Add(ref velocity, ref this.force, force, mode); }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { Add(ref angularVelocity, ref this.torque, torque, mode); }
        // Pushes away from the point, fading to nothing at the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 d = transform.position - explosionPosition;
            if (d.magnitude <= explosionRadius) AddForce(d.normalized * explosionForce * (1 - d.magnitude / explosionRadius));
        }
        void Add(ref Vector3 v, ref Vector3 pending, Vector3 f, ForceMode mode)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) f = f / mass;
            // Impulse and VelocityChange add to velocity at once even on a kinematic body, and the
            // change is kept for when it stops being kinematic; Unity lets no forces affect a
            // kinematic body. Pending Force and Acceleration are dropped at the next step instead.
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) pending += f; else v += f;
        }

        internal void Step(float dt)
        {
            if (isKinematic) { force = torque = Vector3.zero; return; }
            // Gravity is fixed at (0, -9.81, 0) and there is no drag or angular drag. Bodies also
            // never collide with each other, so no OnCollision messages exist, unlike Unity.
            velocity += (force + (useGravity ? new Vector3(0, -9.81f, 0) : Vector3.zero)) * dt;
            angularVelocity += torque * dt;
            force = torque = Vector3.zero;
            transform.position += velocity * dt;
            if (angularVelocity != Vector3.zero)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * dt, angularVelocity.normalized) * transform.rotation;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        // Trigger pairs overlapping at the last step (either order matches).
        static readonly HashSet<(Collider, Collider)> pairs = new HashSet<(Collider, Collider)>(new PairComparer());
        // The layer collision matrix: bit b of ignored[a] is set when layers a and b do not collide.
        static readonly int[] ignored = new int[32];

#pragma warning disable CA2255 // hooked when the library loads, so bodies and triggers run without a first call
        [ModuleInitializer]
        internal static void Hook()
        {
            Host.FixedStep += Step;
            Host.Resetting += () => { pairs.Clear(); Array.Clear(ignored, 0, 32); };
        }
#pragma warning restore CA2255

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignored[layer1] |= 1 << layer2; ignored[layer2] |= 1 << layer1; }
            else { ignored[layer1] &= ~(1 << layer2); ignored[layer2] &= ~(1 << layer1); }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return (ignored[layer1] & (1 << layer2)) != 0; }

        /// <summary>
        /// The default mask of -1 includes the Ignore Raycast layer. Unity's default,
        /// Physics.DefaultRaycastLayers, leaves that layer out.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default(RaycastHit);
            foreach (RaycastHit h in Hits(new Ray(origin, direction), maxDistance, layerMask))
                if (hitInfo.collider == null || h.distance < hitInfo.distance) hitInfo = h;
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return Hits(ray, float.PositiveInfinity, -1).ToArray(); }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders(layerMask)) if (Touches(c, c.bounds, position, radius)) found.Add(c);
            return found.ToArray();
        }

        // A ray starting inside a collider does not hit it.
        static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                if (!b.Contains(ray.origin) && b.IntersectRay(ray, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c });
            }
            return hits;
        }

        static List<Collider> Colliders(int layerMask)
        {
            List<Collider> list = new List<Collider>();
            foreach (Component c in Engine.Components)
                if (c is Collider col && (layerMask & (1 << c.gameObject.layer)) != 0 && col.Live) list.Add(col);
            return list;
        }

        static bool Touches(Collider c, Bounds b, Vector3 p, float r)
        {
            return c is SphereCollider ? Vector3.Distance(p, b.center) <= r + b.extents.x : Vector3.Distance(p, b.ClosestPoint(p)) <= r;
        }

        static bool Overlap(Collider a, Bounds ab, Collider b, Bounds bb)
        {
            if (a is SphereCollider) return Touches(b, bb, ab.center, ab.extents.x);
            if (b is SphereCollider) return Touches(a, ab, bb.center, bb.extents.x);
            return ab.Intersects(bb);
        }

        static void Step(float dt)
        {
            foreach (Component c in Engine.Components.ToArray())
                if (c is Rigidbody rb && !rb.destroyed && rb.gameObject.activeInHierarchy) rb.Step(dt);

            // A pair counts when one is a trigger, their layers collide and they belong to different Rigidbodies (on the
            // object or a parent), or one to none.
            List<Collider> cols = Colliders(-1);
            Bounds[] bounds = cols.ConvertAll(c => c.bounds).ToArray();
            Rigidbody[] bodies = cols.ConvertAll(c => c.GetComponentInParent<Rigidbody>()).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>(pairs.Comparer);
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    if (!(a.isTrigger || b.isTrigger) || bodies[i] == bodies[j] || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)
                        || !Overlap(a, bounds[i], b, bounds[j])) continue;
                    now.Add((a, b));
                    if (!pairs.Contains((a, b))) entered.Add((a, b));
                }
            // Pairs whose collider is gone, disabled or inactive are dropped without a message.
            List<(Collider, Collider)> exited = new List<(Collider, Collider)>();
            foreach ((Collider a, Collider b) p in pairs) if (!now.Contains(p) && p.a.Live && p.b.Live) exited.Add(p);
            pairs.Clear();
            pairs.UnionWith(now);
            foreach ((Collider a, Collider b) in exited) Send("OnTriggerExit", a, b);
            // Only Enter and Exit are sent. Unity also sends OnTriggerStay each physics step while
            // a pair overlaps.
            foreach ((Collider a, Collider b) in entered) if (a.Live && b.Live) Send("OnTriggerEnter", a, b); // not to one an earlier message put away
        }

        static void Send(string message, Collider a, Collider b)
        {
            // Messages go only to the colliders' own objects. Unity also sends them to the object
            // of the attached Rigidbody.
            a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
            b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
        }

        sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y)
            {
                return ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2) || ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1);
            }
            public int GetHashCode((Collider, Collider) p) { return RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2); }
        }
    }
}
