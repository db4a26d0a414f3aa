// Stand-in for the Unity engine's physics: rigidbodies move by their velocity, raycasts and trigger
// events work on axis-aligned boxes. There is no collision response and no gravity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// The bounds here is an empty box at the transform position, so a plain Collider is found
        /// only by a ray that passes exactly through that point; in Unity a collider's bounds is
        /// the world box around its actual shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal bool Active => m_Enabled && !_destroyed && gameObject.IsLive;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>The world-space box around the rotated, scaled box.</summary>
        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 e = Vector3.Scale(size * 0.5f, t.lossyScale);
                Quaternion r = t.rotation;
                Vector3 ax = r * new Vector3(e.x, 0, 0), ay = r * new Vector3(0, e.y, 0), az = r * new Vector3(0, 0, e.z);
                Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(t.TransformPoint(center), ext * 2f);
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion, yMotion, zMotion;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() =>
            Runtime.SceneObjects().SelectMany(g => g.GetComponents<Collider>()).Where(c => c.Active).ToList();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // A ray that starts inside a box gets a hit at distance 0 here, while Unity's
                // raycast does not report colliders that contain the ray's origin.
                if (RayBox(origin, d, c.bounds, out float t) && t <= maxDistance && t < best)
                {
                    best = t;
                    // The normal is the reversed ray direction, not the normal of the face that
                    // was hit as in Unity.
                    hitInfo = new RaycastHit { collider = c, distance = t, point = origin + d * t, normal = -d };
                }
            }
            return hitInfo.collider != null;
        }

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float tmin)
        {
            tmin = 0f;
            float tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < b.min[i] || o[i] > b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tmin = Mathf.Max(tmin, t1);
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            return true;
        }

        /// <summary>Moves rigidbodies by their velocity, then sends trigger enter/exit for box overlaps
        /// between a trigger and a collider, one of them with a rigidbody.</summary>
        internal static void Step(float dt)
        {
            foreach (GameObject go in Runtime.SceneObjects())
                foreach (Rigidbody rb in go.GetComponents<Rigidbody>())
                    if (!rb.isKinematic && rb.velocity != Vector3.zero) rb.transform.position += rb.velocity * dt;

            List<Collider> all = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider a in all.Where(c => c.isTrigger))
                foreach (Collider b in all)
                {
                    if (a == b || (b.isTrigger && now.Contains((b, a)))) continue;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || (ra != null && ra == rb)) continue;
                    if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                }
            // Only enter and exit are sent; this stub never sends OnTriggerStay, which Unity sends
            // each step while a pair keeps overlapping.
            foreach (var p in now) if (!_touching.Contains(p)) Notify(p, "OnTriggerEnter");
            foreach (var p in _touching.ToList())
                if (!now.Contains(p) && p.Item1.Active && p.Item2.Active) Notify(p, "OnTriggerExit");
            _touching = now;
        }

        static void Notify((Collider a, Collider b) p, string message)
        {
            Send(p.a, p.b, message);
            Send(p.b, p.a, message);
        }

        static void Send(Collider self, Collider other, string message)
        {
            if (!self.Active) return;
            self.gameObject.SendMessage(message, other);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject && rb.gameObject.IsLive) rb.gameObject.SendMessage(message, other);
        }

        internal static void Reset() => _touching.Clear();
    }
}
