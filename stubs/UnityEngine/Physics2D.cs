// Stand-in for the Unity engine (plain 2D physics): each fixed step moves every Rigidbody2D by its
// velocity; colliders without a body (walls) stop it, axis by axis, and report the hit through
// OnCollisionEnter2D; triggers report OnTriggerEnter2D. Boxes are axis-aligned.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> s_list = new List<Rigidbody2D>();
        public Rigidbody2D() { s_list.Add(this); }
        public Vector2 velocity;
        /// <summary>
        /// gravityScale, drag, angularDrag, fixedAngle and freezeRotation are stored, but simulate
        /// reads none of them, so a body gets no gravity or drag and keeps its velocity until a
        /// wall stops it; Unity applies gravity and drag.
        /// </summary>
        public float gravityScale = 1f;
        public float drag, angularDrag;
        public bool fixedAngle, isKinematic, freezeRotation;
        public bool simulated = true;
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
    }

    public class Collider2D : Component
    {
        internal static readonly List<Collider2D> s_list = new List<Collider2D>();
        public Collider2D() { s_list.Add(this); }
        public bool enabled = true;
        public bool isTrigger;
        public Vector2 offset;
        /// <summary>
        /// Only this object's own Rigidbody2D is found; Unity also searches the parent chain, so
        /// here a collider on a child of a body counts as having no body.
        /// </summary>
        public Rigidbody2D attachedRigidbody { get { return gameObject.GetComponents<Rigidbody2D>().FirstOrDefault(); } }
        internal Vector2 worldCenter { get { return transform.TransformPoint(offset); } }
        public Vector2 center { get { return offset; } set { offset = value; } }
        internal virtual Vector2 half { get { return Vector2.zero; } }
        internal virtual bool isCircle { get { return false; } }
        internal float radius2 { get { return half.x; } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 half
        {
            get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x) / 2, Mathf.Abs(size.y * s.y) / 2); }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2 half
        {
            get { Vector3 s = transform.lossyScale; float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); return new Vector2(r, r); }
        }
        internal override bool isCircle { get { return true; } }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
    }

    public static class Physics2D
    {
        static readonly string[] s_arrLayer = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "", "", "", "WorldWall", "WorldPlayer", "WorldMonster",
            "WorldPBullet", "WorldMBullet", "WorldPEffect", "WorldMEffect", "Teach" };
        static readonly HashSet<long> s_setContact = new HashSet<long>();

        internal static int layerOf(string name) { return System.Array.IndexOf(s_arrLayer, name); }

        static bool live(Component c) { return !c.m_bDestroyed && c.gameObject.activeInHierarchy; }

        static List<Collider2D> colliders()
        {
            Collider2D.s_list.RemoveAll(c => c.m_bDestroyed);
            return Collider2D.s_list.Where(c => c.enabled && live(c)).ToList();
        }

        static bool overlaps(Collider2D a, Vector2 pa, Collider2D b, Vector2 pb)
        {
            Vector2 ha = a.half, hb = b.half;
            if (a.isCircle && b.isCircle) { float r = ha.x + hb.x; return (pa - pb).sqrMagnitude < r * r; }
            if (a.isCircle || b.isCircle)
            {
                Vector2 cp = a.isCircle ? pa : pb, bp = a.isCircle ? pb : pa, bh = a.isCircle ? hb : ha;
                float r = a.isCircle ? ha.x : hb.x;
                float dx = Mathf.Max(Mathf.Abs(cp.x - bp.x) - bh.x, 0f), dy = Mathf.Max(Mathf.Abs(cp.y - bp.y) - bh.y, 0f);
                return dx * dx + dy * dy < r * r;
            }
            return Mathf.Abs(pa.x - pb.x) < ha.x + hb.x && Mathf.Abs(pa.y - pb.y) < ha.y + hb.y;
        }

        static bool collides(Collider2D a, Collider2D b)
        {
            // Only two colliders on the same object are kept apart and no layer pair is skipped,
            // whereas Unity skips pairs that its layer collision matrix turns off.
            return a.gameObject != b.gameObject;
        }

        static bool blocks(Collider2D other)
        {
            // A collider on any object that has a Rigidbody2D never blocks, so two bodies pass
            // through each other and only get enter messages, unlike Unity, where colliding bodies
            // push each other apart.
            return !other.isTrigger && other.gameObject.GetComponents<Rigidbody2D>().Length == 0;
        }

        internal static void simulate()
        {
            Rigidbody2D.s_list.RemoveAll(b => b.m_bDestroyed);
            List<Collider2D> all = colliders();
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody2D body in Rigidbody2D.s_list.ToArray())
            {
                if (!live(body) || !body.simulated || body.velocity == Vector2.zero) continue;
                Collider2D[] mine = body.gameObject.GetComponents<Collider2D>().Where(c => c.enabled).ToArray();
                Vector3 pos = body.transform.position;
                Vector2 move = body.velocity * dt;
                Vector3 next = pos;
                // Each axis moves on its own, so a body slides along a wall it runs into.
                for (int axis = 0; axis < 2; axis++)
                {
                    Vector3 tryPos = axis == 0 ? new Vector3(next.x + move.x, next.y, next.z) : new Vector3(next.x, next.y + move.y, next.z);
                    bool blocked = false;
                    foreach (Collider2D c in mine)
                    {
                        if (c.isTrigger || body.isKinematic) continue;
                        Vector2 at = c.worldCenter + (Vector2)(tryPos - pos);
                        foreach (Collider2D o in all)
                            if (o != c && blocks(o) && collides(c, o) && overlaps(c, at, o, o.worldCenter) && !overlaps(c, c.worldCenter, o, o.worldCenter)) { blocked = true; break; }
                        if (blocked) break;
                    }
                    if (!blocked) next = tryPos;
                    else if (axis == 0) body.velocity = new Vector2(0, body.velocity.y);
                    else body.velocity = new Vector2(body.velocity.x, 0);
                    if (blocked) reportBlock(body, all, tryPos - pos);
                }
                body.transform.position = next;
            }
            reportContacts(all);
        }

        // A blocked body touches the wall it ran into: that contact is reported as a collision.
        static void reportBlock(Rigidbody2D body, List<Collider2D> all, Vector3 delta)
        {
            foreach (Collider2D c in body.gameObject.GetComponents<Collider2D>())
                foreach (Collider2D o in all)
                    if (o != c && blocks(o) && collides(c, o) && overlaps(c, c.worldCenter + (Vector2)delta, o, o.worldCenter))
                    {
                        long k = key(c, o);
                        if (s_setContact.Add(k)) sendEnter(c, o, false);
                    }
        }

        static long key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        static void reportContacts(List<Collider2D> all)
        {
            HashSet<long> now = new HashSet<long>();
            List<Collider2D> moving = all.Where(c => c.attachedRigidbody != null).ToList();
            foreach (Collider2D a in moving)
                foreach (Collider2D b in all)
                {
                    if (a == b || !collides(a, b) || (b.attachedRigidbody != null && a.GetInstanceID() > b.GetInstanceID())) continue;
                    long k = key(a, b);
                    bool touching = overlaps(a, a.worldCenter, b, b.worldCenter);
                    if (!touching && s_setContact.Contains(k) && blocks(b))
                    {
                        // Still pressed against the wall it was stopped by.
                        Vector2 h = a.half + b.half;
                        Vector2 d = a.worldCenter - b.worldCenter;
                        touching = Mathf.Abs(d.x) <= h.x + 0.01f && Mathf.Abs(d.y) <= h.y + 0.01f;
                    }
                    if (!touching) continue;
                    now.Add(k);
                    if (!s_setContact.Contains(k)) sendEnter(a, b, a.isTrigger || b.isTrigger);
                }
            s_setContact.Clear();
            s_setContact.UnionWith(now);
        }

        static void sendEnter(Collider2D a, Collider2D b, bool trigger)
        {
            if (trigger)
            {
                a.gameObject.SendMessage("OnTriggerEnter2D", b);
                if (live(a) && live(b)) b.gameObject.SendMessage("OnTriggerEnter2D", a);
            }
            else
            {
                a.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = b, otherCollider = a });
                if (live(a) && live(b)) b.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = a, otherCollider = b });
            }
        }

        /// <summary>The nearest box or circle on the given layers that the ray crosses within distance.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D();
            Vector2 d = direction.normalized;
            float bestT = float.MaxValue;
            foreach (Collider2D c in colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t = rayHit(c, origin, d);
                if (t >= 0 && t <= distance && t < bestT)
                {
                    bestT = t;
                    best = new RaycastHit2D { collider = c, point = origin + d * t, distance = t, fraction = distance > 0 ? t / distance : 0 };
                }
            }
            return best;
        }

        static float rayHit(Collider2D c, Vector2 o, Vector2 d)
        {
            Vector2 p = c.worldCenter, h = c.half;
            if (c.isCircle)
            {
                Vector2 m = o - p;
                float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - h.x * h.x;
                if (cc <= 0) return 0;
                float disc = b * b - cc;
                if (b > 0 || disc < 0) return -1;
                return -b - Mathf.Sqrt(disc);
            }
            float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, lo = (i == 0 ? p.x : p.y) - (i == 0 ? h.x : h.y), hi = (i == 0 ? p.x : p.y) + (i == 0 ? h.x : h.y);
                if (Mathf.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) return -1; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; }
                tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return -1;
            }
            return tmin;
        }
    }
}
