// Stand-in of the Unity engine: plain physics. Bodies move by their velocity under linear drag, with no
// gravity, no joints solved and no collision response; colliders are world axis-aligned boxes that send
// collision and trigger messages and answer raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

    public class Rigidbody : Component
    {
        /// <summary>
        /// angularDrag, useGravity and constraints are stored, but nothing here reads them. Unity's
        /// simulation applies all three.
        /// </summary>
        public float mass = 1, drag, angularDrag = 0.05f;
        public bool isKinematic, useGravity = true;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        internal Vector3 pending;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: pending += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: pending += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: pending += force / mass; break;
                default: pending += force; break;
            }
        }

        /// <summary>No torque: the same as AddForce.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        /// <summary>
        /// This sets the transform at once, whereas Unity applies MovePosition and MoveRotation
        /// during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) { position = p; }
        public void MoveRotation(Quaternion q) { rotation = q; }
        /// <summary>
        /// Only the linear velocity is returned. Unity also adds the body's spin about its centre
        /// of mass at that point.
        /// </summary>
        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; !(t is null); t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual Vector3 HalfSize => Vector3.zero;

        internal (Vector3 min, Vector3 max) Bounds
        {
            get
            {
                Vector3 s = transform.lossyScale, h = Vector3.Scale(new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)), HalfSize);
                if (this is SphereCollider) h = Vector3.one * Math.Max(h.x, Math.Max(h.y, h.z));
                Vector3 c = transform.TransformPoint(center);
                return (c - h, c + h);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 HalfSize => size / 2;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 HalfSize => Vector3.one * radius;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        internal override Vector3 HalfSize
        {
            get
            {
                Vector3 h = Vector3.one * radius;
                float along = Math.Max(height / 2, radius);
                if (direction == 0) h.x = along; else if (direction == 1) h.y = along; else h.z = along;
                return h;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    /// <summary>Describes the other side of a collision.</summary>
    public class Collision
    {
        public GameObject gameObject;
        public Transform transform;
        public Rigidbody rigidbody;
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public static class Physics
    {
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static HashSet<(int, int)> touching = new HashSet<(int, int)>(), triggering = new HashSet<(int, int)>();

        static (int, int) Key(Collider a, Collider b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignored.Contains(Key(collider1, collider2));

        static List<Collider> Colliders() => Engine.Live<Collider>().Where(c => c.enabled).ToList();

        /// <summary>Hits enabled non-trigger colliders of the mask's layers, but not one the ray starts inside.</summary>
        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            foreach (Collider c in Colliders())
            {
                // Triggers are always skipped here, whereas with Unity's default settings a
                // raycast also hits trigger colliders.
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var (min, max) = c.Bounds;
                float near = 0, far = maxDistance;
                bool inside = true, hit = true;
                for (int i = 0; i < 3 && hit; i++)
                {
                    float o = Axis(ray.origin, i), d = Axis(ray.direction, i), lo = Axis(min, i), hi = Axis(max, i);
                    inside &= o >= lo && o <= hi;
                    if (Math.Abs(d) < 1e-8f) { hit = o >= lo && o <= hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    hit = near <= far;
                }
                if (hit && !inside) return true;
            }
            return false;
        }

        static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.Live<Rigidbody>().Where(r => !r.isKinematic).ToList())
            {
                rb.velocity += rb.pending;
                rb.pending = Vector3.zero;
                rb.velocity *= 1 / (1 + rb.drag * dt);
                rb.position += rb.velocity * dt;
            }

            var colliders = Colliders().Select(c => (collider: c, body: c.attachedRigidbody, bounds: c.Bounds)).ToList();
            var nowTouching = new HashSet<(int, int)>();
            var nowTriggering = new HashSet<(int, int)>();
            var messages = new List<Action>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if ((a.body == null && b.body == null) || (a.body != null && a.body == b.body)) continue;
                    var key = Key(a.collider, b.collider);
                    if (ignored.Contains(key)) continue;
                    Vector3 lo = Max(a.bounds.min, b.bounds.min), hi = Min(a.bounds.max, b.bounds.max);
                    bool overlap = lo.x <= hi.x && lo.y <= hi.y && lo.z <= hi.z;
                    if (a.collider.isTrigger || b.collider.isTrigger)
                    {
                        // Only OnTriggerStay and OnTriggerExit are sent. Unity first sends
                        // OnTriggerEnter on the step where the overlap begins.
                        if (overlap)
                        {
                            nowTriggering.Add(key);
                            messages.Add(() => Trigger(a.collider, a.body, b.collider, b.body, "OnTriggerStay"));
                        }
                        else if (triggering.Contains(key))
                            messages.Add(() => Trigger(a.collider, a.body, b.collider, b.body, "OnTriggerExit"));
                    }
                    else if (overlap && ((a.body != null && !a.body.isKinematic) || (b.body != null && !b.body.isKinematic)))
                    {
                        nowTouching.Add(key);
                        // Only OnCollisionEnter is sent. Unity also sends OnCollisionStay while
                        // the pair touches and OnCollisionExit when it separates.
                        if (!touching.Contains(key))
                        {
                            Vector3 point = (lo + hi) / 2;
                            messages.Add(() =>
                            {
                                Send(a.collider, a.body, "OnCollisionEnter", Describe(b.collider, b.body, point, Center(a.bounds) - Center(b.bounds)));
                                Send(b.collider, b.body, "OnCollisionEnter", Describe(a.collider, a.body, point, Center(b.bounds) - Center(a.bounds)));
                            });
                        }
                    }
                }
            touching = nowTouching;
            triggering = nowTriggering;
            messages.ForEach(m => m());
        }

        static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        static Vector3 Center((Vector3 min, Vector3 max) b) => (b.min + b.max) / 2;

        static Collision Describe(Collider other, Rigidbody body, Vector3 point, Vector3 normal) => new Collision
        {
            gameObject = other.gameObject,
            transform = other.transform,
            collider = other,
            rigidbody = body,
            contacts = new[] { new ContactPoint { point = point, normal = normal.normalized } }
        };

        static void Trigger(Collider a, Rigidbody aBody, Collider b, Rigidbody bBody, string message)
        {
            Send(a, aBody, message, b);
            Send(b, bBody, message, a);
        }

        /// <summary>To the scripts of the collider's object and of its body's object.</summary>
        static void Send(Collider self, Rigidbody body, string message, object arg)
        {
            Engine.SendToScripts(self.gameObject, message, arg);
            if (body != null && body.gameObject != self.gameObject) Engine.SendToScripts(body.gameObject, message, arg);
        }

        internal static void Clear()
        {
            ignored.Clear();
            touching.Clear();
            triggering.Clear();
        }
    }
}
