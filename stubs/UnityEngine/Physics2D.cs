// Stand-in for Unity's 2D physics: boxes and circles without rotation, gravity,
// push-out, queries and contact messages, written from what the game's scripts
// call. Not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public Vector2 linearVelocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public float linearDamping;
        public bool freezeRotation;
        public bool simulated = true;
        internal Vector2? moveTarget;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 target) => moveTarget = target;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal bool Counts =>
            isActiveAndEnabled && (attachedRigidbody is not Rigidbody2D rb || rb.simulated);

        /// <summary>
        /// Rotation of the transform is ignored here, so every shape stays axis-aligned, unlike
        /// Unity, where colliders turn with their object.
        /// </summary>
        internal Shape Shape
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 scale = new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
                Vector2 center = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
                if (this is CircleCollider2D c)
                    return new Shape(center, Vector2.one * (c.radius * Mathf.Max(scale.x, scale.y)), true);
                Vector2 size = ((BoxCollider2D)this).size;
                return new Shape(center, new Vector2(size.x * scale.x, size.y * scale.y) * 0.5f, false);
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public sealed class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;
    }

    // A box by its half extents, or a circle whose radius is half.x.
    internal readonly struct Shape
    {
        public readonly Vector2 center, half;
        public readonly bool round;

        public Shape(Vector2 center, Vector2 half, bool round)
        {
            this.center = center;
            this.half = half;
            this.round = round;
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Gravity is this fixed downward value in this stub, while Unity reads it from the
        /// settable Physics2D.gravity.
        /// </summary>
        const float Gravity = -9.81f;
        const float Skin = 0.01f;
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Clear()
        {
            ignored.Clear();
            touching.Clear();
        }

        static Collider2D[] Colliders(int layerMask = ~0) =>
            Engine.objects.Where(g => (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components).OfType<Collider2D>().Where(c => c.Counts).ToArray();

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        // How far a is pushed into b (negative: apart), and the way out for a.
        static float Contact(Shape a, Shape b, out Vector2 normal)
        {
            Vector2 d = a.center - b.center;
            if (a.round && b.round)
            {
                float len = d.magnitude;
                normal = len > 1e-6f ? d / len : Vector2.up;
                return a.half.x + b.half.x - len;
            }
            if (a.round != b.round)
            {
                Shape circle = a.round ? a : b, box = a.round ? b : a;
                Vector2 p = circle.center - box.center;
                Vector2 closest = new Vector2(Mathf.Clamp(p.x, -box.half.x, box.half.x), Mathf.Clamp(p.y, -box.half.y, box.half.y));
                Vector2 gap = p - closest;
                float len = gap.magnitude;
                if (len > 1e-6f)
                {
                    normal = a.round ? gap / len : -gap / len;
                    return circle.half.x - len;
                }
            }
            float px = a.half.x + b.half.x - Mathf.Abs(d.x);
            float py = a.half.y + b.half.y - Mathf.Abs(d.y);
            normal = px < py ? new Vector2(Mathf.Sign(d.x), 0f) : new Vector2(0f, Mathf.Sign(d.y));
            return Mathf.Min(px, py);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = ~0) =>
            OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = ~0)
        {
            var query = new Shape(point, Vector2.one * radius, true);
            return Colliders(layerMask).Where(c => Contact(query, c.Shape, out _) > 0f).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = ~0) =>
            Cast(origin, Vector2.zero, direction, distance, layerMask).FirstOrDefault();

        /// <summary>
        /// The angle argument is ignored, so the box sweeps unrotated, whereas Unity turns the cast
        /// box by that angle.
        /// </summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = ~0) =>
            Cast(origin, size * 0.5f, direction, distance, layerMask);

        // A box of half extents `half` (none for a ray) swept along direction, nearest hits first.
        static RaycastHit2D[] Cast(Vector2 origin, Vector2 half, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                Shape s = c.Shape;
                float t;
                Vector2 normal;
                // A box cast meets a circle collider as its bounding square here, while Unity
                // sweeps against the true circle.
                bool hit = s.round && half.x == 0f
                    ? RayCircle(origin, dir, s.center, s.half.x, out t, out normal)
                    : RayBox(origin, dir, s.center, s.half + half, out t, out normal);
                if (hit && t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, point = origin + dir * t, normal = normal, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool RayBox(Vector2 o, Vector2 d, Vector2 c, Vector2 h, out float t, out Vector2 normal)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            normal = -d;
            t = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float ca = axis == 0 ? c.x : c.y, ha = axis == 0 ? h.x : h.y;
                if (Mathf.Abs(da) < 1e-9f)
                {
                    if (Mathf.Abs(oa - ca) > ha) return false;
                    continue;
                }
                float t1 = (ca - ha - oa) / da, t2 = (ca + ha - oa) / da;
                float side = -1f;
                if (t1 > t2) (t1, t2, side) = (t2, t1, 1f);
                if (t1 > near)
                {
                    near = t1;
                    if (near >= 0f) normal = axis == 0 ? new Vector2(side, 0f) : new Vector2(0f, side);
                }
                far = Mathf.Min(far, t2);
            }
            if (far < Mathf.Max(near, 0f)) return false;
            t = Mathf.Max(near, 0f);
            return true;
        }

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t, out Vector2 normal)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), k = m.sqrMagnitude - r * r, disc = b * b - k;
            t = Mathf.Max(0f, -b - System.MathF.Sqrt(System.MathF.Max(disc, 0f)));
            normal = k <= 0f ? -d : (o + d * t - c).normalized;
            return k <= 0f || (b <= 0f && disc >= 0f);
        }

        internal static void Step(float dt)
        {
            Collider2D[] all = Colliders();
            foreach (Rigidbody2D rb in all.Select(c => c.attachedRigidbody).Where(rb => rb != null).Distinct())
            {
                if (rb.bodyType == RigidbodyType2D.Static) continue;
                if (rb.bodyType == RigidbodyType2D.Dynamic)
                {
                    rb.linearVelocity += new Vector2(0f, Gravity * rb.gravityScale * dt);
                    rb.linearVelocity *= 1f / (1f + rb.linearDamping * dt);
                }
                rb.position = rb.moveTarget ?? rb.position + rb.linearVelocity * dt;
                rb.moveTarget = null;
            }

            // Contacts are resolved only by pushing bodies apart and cancelling inward velocity,
            // with none of the bounce or friction that Unity takes from physics materials.
            for (int pass = 0; pass < 4; pass++)
                foreach (Collider2D a in all)
                    foreach (Collider2D b in all)
                        PushOut(a, b);

            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D a in all)
            {
                foreach (Collider2D b in all)
                {
                    if (a.GetInstanceID() >= b.GetInstanceID() || !Interacts(a, b)) continue;
                    if (Contact(a.Shape, b.Shape, out _) <= -Skin) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b))) Touched(a, b);
                }
            }
            touching = now;
        }

        /// <summary>
        /// A kinematic body here gets collision messages against static colliders and other
        /// kinematic bodies, which Unity by default does not send.
        /// </summary>
        static bool Interacts(Collider2D a, Collider2D b)
        {
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            return (ra != null || rb != null) && ra != rb && !ignored.Contains((a, b));
        }

        static bool IsDynamic(Rigidbody2D rb) => rb != null && rb.bodyType == RigidbodyType2D.Dynamic;

        // Moves a dynamic body out of a solid collider; two dynamic bodies share it by mass.
        static void PushOut(Collider2D a, Collider2D b)
        {
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            if (!IsDynamic(ra) || a.isTrigger || b.isTrigger || !Interacts(a, b)) return;
            float depth = Contact(a.Shape, b.Shape, out Vector2 n);
            if (depth <= 0f) return;
            float share = IsDynamic(rb) ? rb.mass / (ra.mass + rb.mass) : 1f;
            Separate(ra, n, depth * share);
            if (IsDynamic(rb)) Separate(rb, -n, depth * (1f - share));
        }

        static void Separate(Rigidbody2D body, Vector2 n, float distance)
        {
            body.position += n * distance;
            body.linearVelocity -= n * Mathf.Min(0f, Vector2.Dot(body.linearVelocity, n));
        }

        /// <summary>
        /// Only enter messages are sent, while Unity also sends the Stay and Exit forms of both
        /// collision and trigger messages.
        /// </summary>
        static void Touched(Collider2D a, Collider2D b)
        {
            if (a.isTrigger || b.isTrigger)
            {
                Engine.SendAll(a.gameObject, "OnTriggerEnter2D", b);
                Engine.SendAll(b.gameObject, "OnTriggerEnter2D", a);
                return;
            }
            Engine.SendAll(a.gameObject, "OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject, collider = b });
            Engine.SendAll(b.gameObject, "OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject, collider = a });
        }
    }
}
