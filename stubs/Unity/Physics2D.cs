// Stand-in for Unity's 2D physics (not Unity): box, circle and polygon colliders, rigidbodies that
// move by their velocity, trigger messages for overlapping pairs and overlap queries. There is no
// collision solving: solid colliders do not push each other apart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] internal bool m_IsTrigger;
        [SerializeField] internal Vector2 m_Offset;
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        /// <summary>
        /// Unlike Unity, the offset is scaled but not rotated, and throughout this stub every shape
        /// ignores the transform's rotation.
        /// </summary>
        internal Vector2 Center => (Vector2)transform.position + Vector2.Scale(offset, transform.lossyScale);
        public Bounds bounds { get { var (min, max) = Extent(); return new Bounds((min + max) * 0.5f, max - min); } }
        internal abstract (Vector2 min, Vector2 max) Extent();
        internal virtual bool ContainsPoint(Vector2 p) { var (min, max) = Extent(); return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y; }
        internal bool Live => !destroyed && m_Enabled && gameObject.activeInHierarchy;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] internal Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal override (Vector2 min, Vector2 max) Extent()
        {
            Vector2 half = Vector2.Scale(size, transform.lossyScale) * 0.5f;
            half = new Vector2(Math.Abs(half.x), Math.Abs(half.y));
            return (Center - half, Center + half);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] internal float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal float WorldRadius => radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));
        internal override (Vector2 min, Vector2 max) Extent()
        {
            var r = new Vector2(WorldRadius, WorldRadius);
            return (Center - r, Center + r);
        }
        internal override bool ContainsPoint(Vector2 p) => (p - Center).magnitude <= WorldRadius;
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] internal Vector2[] m_Points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        public Vector2[] points { get => m_Points; set => m_Points = value ?? Array.Empty<Vector2>(); }
        IEnumerable<Vector2> WorldPoints() => points.Select(p => Center + Vector2.Scale(p, transform.lossyScale));
        internal override (Vector2 min, Vector2 max) Extent()
        {
            var pts = WorldPoints().ToList();
            if (pts.Count == 0) return (Center, Center);
            return (new Vector2(pts.Min(p => p.x), pts.Min(p => p.y)), new Vector2(pts.Max(p => p.x), pts.Max(p => p.y)));
        }
        internal override bool ContainsPoint(Vector2 p)
        {
            var pts = WorldPoints().ToList();
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
                if ((pts[i].y > p.y) != (pts[j].y > p.y) && p.x < (pts[j].x - pts[i].x) * (p.y - pts[i].y) / (pts[j].y - pts[i].y) + pts[i].x)
                    inside = !inside;
            return inside;
        }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] internal Vector2 m_Velocity;
        [SerializeField] internal float m_Mass = 1f;
        [SerializeField] internal float m_Drag;
        [SerializeField] internal float m_GravityScale = 1f;
        [SerializeField] internal RigidbodyType2D m_BodyType;
        [SerializeField] internal bool m_FreezeRotation;
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public float mass { get => m_Mass; set => m_Mass = Math.Max(0.0001f, value); }
        public float drag { get => m_Drag; set => m_Drag = Math.Max(0, value); }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public bool freezeRotation { get => m_FreezeRotation; set => m_FreezeRotation = value; }
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            // Unity collects the force and applies it at the next physics step; here the velocity
            // changes at once, and Force mode is already multiplied by fixedDeltaTime.
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }
    }

    public static class Physics2D
    {
        /// <summary>Top-down game: the host turns gravity off in its project settings.</summary>
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset() => touching.Clear();

        static IEnumerable<Collider2D> LiveColliders()
            => Engine.AllSceneGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.Live);

        internal static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
                return (ca.Center - cb.Center).magnitude <= ca.WorldRadius + cb.WorldRadius;
            if (a is CircleCollider2D c1 && !(b is CircleCollider2D)) return CircleBox(c1, b);
            if (b is CircleCollider2D c2 && !(a is CircleCollider2D)) return CircleBox(c2, a);
            // Pairs without a circle, and a circle against a polygon, are tested with axis-aligned
            // bounding boxes here, where Unity tests the exact shapes.
            var (amin, amax) = a.Extent(); var (bmin, bmax) = b.Extent();
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y;
        }

        static bool CircleBox(CircleCollider2D c, Collider2D box)
        {
            var (min, max) = box.Extent();
            Vector2 p = c.Center;
            var nearest = new Vector2(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y));
            return (nearest - p).magnitude <= c.WorldRadius;
        }

        internal static void Step(float dt)
        {
            foreach (var rb in Engine.AllSceneGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList())
            {
                if (rb.destroyed || rb.bodyType == RigidbodyType2D.Static) continue;
                if (rb.bodyType == RigidbodyType2D.Dynamic)
                {
                    rb.velocity += gravity * rb.gravityScale * dt;
                    if (rb.drag > 0) rb.velocity *= 1f / (1f + dt * rb.drag);
                }
                if (rb.velocity != Vector2.zero) rb.transform.position += (Vector3)(rb.velocity * dt);
            }

            var colliders = LiveColliders().ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    // Pairs of two solid colliders are skipped, so OnCollisionEnter2D,
                    // OnCollisionStay2D and OnCollisionExit2D are never sent, unlike Unity.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D ra = a.attachedRigidbody, rbb = b.attachedRigidbody;
                    if (ra == null && rbb == null) continue;
                    if (ra != null && ra == rbb) continue;
                    if (Overlaps(a, b)) now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            foreach (var pair in touching.ToList())
                if (!now.Contains(pair))
                {
                    touching.Remove(pair);
                    Send(pair.Item1, pair.Item2, "OnTriggerExit2D");
                }
            foreach (var pair in now)
            {
                if (pair.Item1.destroyed || pair.Item2.destroyed) continue;
                bool entered = touching.Add(pair);
                Send(pair.Item1, pair.Item2, entered ? "OnTriggerEnter2D" : "OnTriggerStay2D");
            }
        }

        static void Send(Collider2D a, Collider2D b, string message)
        {
            Deliver(a, b, message);
            Deliver(b, a, message);
        }

        // Sent to the collider's object and, if different, its rigidbody's object; disabled scripts receive it too.
        static void Deliver(Collider2D self, Collider2D other, string message)
        {
            if (self.destroyed || other.destroyed) return;
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    if (!mb.destroyed) Messages.Call(mb, message, new object[] { other }, false);
            }
        }

        /// <summary>
        /// The angle is ignored and the box stays axis-aligned. The default mask of -1 also
        /// includes the Ignore Raycast layer, which Unity's default excludes.
        /// </summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = -1)
        {
            var probe = new Bounds(point, size);
            return LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && probe.Intersects(c.bounds)).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -1)
        {
            int n = 0;
            foreach (var c in LiveColliders())
            {
                if (n >= results.Length) break;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var (min, max) = c.Extent();
                var nearest = new Vector2(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y));
                // A polygon counts only if the query centre lies inside it, and the radius is
                // ignored. Boxes are tested unrotated. Unity tests the circle against each exact
                // shape.
                bool hit = c is CircleCollider2D cc ? (cc.Center - point).magnitude <= cc.WorldRadius + radius
                         : c is PolygonCollider2D ? c.ContainsPoint(point)
                         : (nearest - point).magnitude <= radius;
                if (hit) results[n++] = c;
            }
            return n;
        }
    }

}
