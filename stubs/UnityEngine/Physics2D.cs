// Stand-in for Unity's 2D physics (Physics2D, Rigidbody2D, colliders): plain, deterministic; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7
    }

    public enum ForceMode2D { Impulse = 1 }

    public class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] private RigidbodyConstraints2D m_Constraints;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private float m_Mass = 1f;

        private Vector2 m_Velocity;
        private float m_AngularVelocity;
        internal Vector2 lastMove;

        /// <summary>Making a body static stops it.</summary>
        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set
            {
                m_BodyType = value;
                if (value == RigidbodyType2D.Static)
                {
                    m_Velocity = Vector2.zero;
                    m_AngularVelocity = 0f;
                }
            }
        }

        public RigidbodyConstraints2D constraints { get => m_Constraints; set => m_Constraints = value; }

        /// <summary>A static body has no velocity; writes to it are ignored.</summary>
        public Vector2 velocity
        {
            get => m_Velocity;
            set => m_Velocity = m_BodyType == RigidbodyType2D.Static ? Vector2.zero : value;
        }

        /// <summary>Degrees per second about z, as in Unity.</summary>
        public float angularVelocity
        {
            get => m_AngularVelocity;
            set => m_AngularVelocity = m_BodyType == RigidbodyType2D.Static ? 0f : value;
        }

        /// <summary>The transform's world x and y; writing keeps z.</summary>
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set
            {
                var e = transform.eulerAngles;
                transform.eulerAngles = new Vector3(e.x, e.y, value);
            }
        }

        internal bool CanMoveX => (m_Constraints & RigidbodyConstraints2D.FreezePositionX) == 0;
        internal bool CanMoveY => (m_Constraints & RigidbodyConstraints2D.FreezePositionY) == 0;

        /// <summary>
        /// An impulse changes velocity (force / mass) and spin (torque of position - centre about z / inertia) at
        /// once. Only dynamic bodies react.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            var arm = position - this.position;
            float torque = arm.x * force.y - arm.y * force.x;
            m_Velocity += force / m_Mass;
            m_AngularVelocity += torque / Inertia() * Mathf.Rad2Deg;
        }

        /// <summary>Moment of inertia of the body's first shape (a unit box's if it has none).</summary>
        private float Inertia()
        {
            foreach (var c in GetComponentsInChildren<Collider2D>())
            {
                if (c.attachedRigidbody == this && c.GetShape(out var s))
                {
                    float i = s.circle ? m_Mass * s.r * s.r / 2f : m_Mass * (s.hx * s.hx + s.hy * s.hy) / 3f;
                    return Mathf.Max(i, 0.0001f);
                }
            }
            return m_Mass / 6f;
        }

        /// <summary>Moves the body by one step of its velocity (after gravity) and keeps the displacement.</summary>
        internal void Integrate(float step, Vector2 gravity)
        {
            lastMove = Vector2.zero;
            if (m_BodyType == RigidbodyType2D.Static)
            {
                return;
            }
            var v = m_Velocity;
            if (m_BodyType == RigidbodyType2D.Dynamic)
            {
                v += gravity * m_GravityScale * step;
            }
            if (!CanMoveX) v.x = 0f;
            if (!CanMoveY) v.y = 0f;
            m_Velocity = v;
            if ((m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0)
            {
                m_AngularVelocity = 0f;
            }
            else if (m_AngularVelocity != 0f)
            {
                rotation += m_AngularVelocity * step;
            }
            lastMove = v * step;
            Translate(lastMove);
        }

        internal void Translate(Vector2 d)
        {
            if (d.x != 0f || d.y != 0f)
            {
                var p = transform.position;
                transform.position = new Vector3(p.x + d.x, p.y + d.y, p.z);
            }
        }

        internal void SetVelocity(Vector2 v) => m_Velocity = v;
    }

    /// <summary>A world-space shape: an axis-aligned box (centre, half extents) or a circle (centre, radius).</summary>
    internal struct Shape2D
    {
        public bool circle;
        public float cx, cy, hx, hy, r;
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        /// <summary>The Rigidbody2D on this object or the nearest parent; none means static.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal virtual bool GetShape(out Shape2D shape) => (shape = default).circle;

        /// <summary>World centre (the offset as a point of the transform) and lossy scale.</summary>
        protected Vector2 WorldFrame(out Vector2 scale)
        {
            scale = transform.lossyScale;
            return transform.TransformPoint(m_Offset);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = new Vector2(1f, 1f);

        public Vector2 size { get => m_Size; set => m_Size = value; }

        internal override bool GetShape(out Shape2D shape)
        {
            var c = WorldFrame(out var s);
            shape = new Shape2D { cx = c.x, cy = c.y, hx = Mathf.Abs(m_Size.x * s.x) / 2f, hy = Mathf.Abs(m_Size.y * s.y) / 2f };
            return true;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override bool GetShape(out Shape2D shape)
        {
            var c = WorldFrame(out var s);
            float r = Mathf.Abs(m_Radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            shape = new Shape2D { circle = true, cx = c.x, cy = c.y, hx = r, hy = r, r = r };
            return true;
        }
    }

    /// <summary>What one side of a collision is told about the other side.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>A pair that touched stays in contact while its gap is at most this.</summary>
        private const float Skin = 0.01f;
        /// <summary>Penetration up to this depth counts as touching (float noise), not overlapping.</summary>
        private const float Slop = 1e-5f;
        private const int Passes = 4;
        /// <summary>Unity's default friction: a sliding body loses this much of the speed pressed into a surface.</summary>
        private const float Friction = 0.4f;

        public static Vector2 gravity = new Vector2(0f, -9.81f);

        /// <summary>Pairs in contact, keyed by their colliders (by reference), with whether they are a trigger pair.</summary>
        private static readonly Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();
        /// <summary>The project's layer collision matrix: layer pairs that never touch.</summary>
        private static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = (Mathf.Min(layer1, layer2), Mathf.Max(layer1, layer2));
            if (ignore)
            {
                ignoredLayers.Add(key);
            }
            else
            {
                ignoredLayers.Remove(key);
            }
        }

        static Physics2D()
        {
            Engine.OnReset += () =>
            {
                contacts.Clear();
                gravity = new Vector2(0f, -9.81f);
            };
        }

        private struct Item
        {
            public Collider2D col;
            public Rigidbody2D body;
            public RigidbodyType2D type;
            public Shape2D shape;
            public Vector2 move;
        }

        private struct Pair
        {
            public int i, j;
            public bool trigger, overlapped;
        }

        /// <summary>
        /// One step: integrate the bodies, push dynamic bodies out of solid colliders, update the contact table,
        /// then send the enter/exit messages.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (var body in Engine.SceneComponents<Rigidbody2D>())
            {
                body.Integrate(step, gravity);
            }

            var items = new List<Item>();
            foreach (var col in Engine.SceneComponents<Collider2D>())
            {
                if (col != null && col.enabled && col.GetShape(out var shape))
                {
                    var body = col.attachedRigidbody;
                    items.Add(new Item
                    {
                        col = col, body = body, shape = shape,
                        type = body != null ? body.bodyType : RigidbodyType2D.Static,
                        move = body != null ? body.lastMove : Vector2.zero
                    });
                }
            }

            // Like Unity's defaults: solid pairs need a dynamic side; trigger pairs need a non-static body.
            var pairs = new List<Pair>();
            for (int i = 0; i < items.Count; i++)
            {
                for (int j = i + 1; j < items.Count; j++)
                {
                    Item a = items[i], b = items[j];
                    bool trigger = a.col.isTrigger || b.col.isTrigger;
                    bool dynamic = a.type == RigidbodyType2D.Dynamic || b.type == RigidbodyType2D.Dynamic;
                    bool moving = a.type != RigidbodyType2D.Static || b.type != RigidbodyType2D.Static;
                    var layers = (Mathf.Min(a.col.gameObject.layer, b.col.gameObject.layer), Mathf.Max(a.col.gameObject.layer, b.col.gameObject.layer));
                    if ((a.body == null || !ReferenceEquals(a.body, b.body)) && (trigger ? moving : dynamic) && !ignoredLayers.Contains(layers))
                    {
                        pairs.Add(new Pair { i = i, j = j, trigger = trigger });
                    }
                }
            }

            for (int pass = 0; pass < Passes; pass++)
            {
                bool pushed = false;
                for (int k = 0; k < pairs.Count; k++)
                {
                    var p = pairs[k];
                    if (Overlap(items[p.i], items[p.j], out var n, out float depth))
                    {
                        p.overlapped = true;
                        pairs[k] = p;
                        if (!p.trigger)
                        {
                            pushed = true;
                            Resolve(items, p.i, p.j, n, depth);
                        }
                    }
                }
                if (!pushed)
                {
                    break;
                }
            }

            // Pairs no longer considered (destroyed, inactive, disabled, now ineligible) leave silently.
            var old = new Dictionary<(Collider2D, Collider2D), bool>(contacts);
            contacts.Clear();
            var messages = new List<(Collider2D self, Collider2D other, string method)>();
            foreach (var p in pairs)
            {
                Item a = items[p.i], b = items[p.j];
                var key = (a.col, b.col);
                bool was = old.TryGetValue(key, out bool wasTrigger) || old.TryGetValue((b.col, a.col), out wasTrigger);
                if (was && wasTrigger != p.trigger)
                {
                    Emit(messages, a.col, b.col, wasTrigger, "Exit");
                    was = false;
                }
                bool touching = p.overlapped || (was && Separation(a.shape, b.shape, out _) <= Skin);
                if (touching)
                {
                    contacts[key] = p.trigger;
                }
                if (touching != was)
                {
                    Emit(messages, a.col, b.col, p.trigger, touching ? "Enter" : "Exit");
                }
            }
            foreach (var m in messages)
            {
                Send(m.self, m.other, m.method);
            }
        }

        private static void Emit(List<(Collider2D, Collider2D, string)> messages, Collider2D a, Collider2D b, bool trigger, string phase)
        {
            string method = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            messages.Add((a, b, method));
            messages.Add((b, a, method));
        }

        /// <summary>Sends to the collider's object, and also to its body's object when that is another one.</summary>
        private static void Send(Collider2D self, Collider2D other, string method)
        {
            object argument = method.StartsWith("OnCollision", StringComparison.Ordinal)
                ? new Collision2D { collider = other }
                : other;
            var target = self.gameObject;
            if (target != null && target.activeInHierarchy)
            {
                Engine.SendMessage(target, method, argument);
            }
            var owner = self.attachedRigidbody;
            if (owner != null && !ReferenceEquals(owner.gameObject, target) && owner.gameObject.activeInHierarchy)
            {
                Engine.SendMessage(owner.gameObject, method, argument);
            }
        }

        private static bool Overlap(in Item a, in Item b, out Vector2 n, out float depth)
        {
            depth = -Separation(a.shape, b.shape, out n);
            if (depth <= Slop)
            {
                return false;
            }
            if (!a.shape.circle && !b.shape.circle)
            {
                EntryAxis(a, b, ref n, ref depth);
            }
            return true;
        }

        /// <summary>
        /// Two boxes separate along the axis on which they began to overlap during this step's motion (a body
        /// landing near an edge goes up, not sideways); if they already overlapped, by least penetration.
        /// </summary>
        private static void EntryAxis(in Item a, in Item b, ref Vector2 n, ref float depth)
        {
            float dx = b.shape.cx - a.shape.cx, dy = b.shape.cy - a.shape.cy;
            var rel = b.move - a.move;
            float sumX = a.shape.hx + b.shape.hx, sumY = a.shape.hy + b.shape.hy;
            float gapX = Mathf.Abs(dx - rel.x) - sumX, gapY = Mathf.Abs(dy - rel.y) - sumY;
            float tx = gapX >= 0f && rel.x != 0f ? gapX / Mathf.Abs(rel.x) : float.NegativeInfinity;
            float ty = gapY >= 0f && rel.y != 0f ? gapY / Mathf.Abs(rel.y) : float.NegativeInfinity;
            if (tx == float.NegativeInfinity && ty == float.NegativeInfinity)
            {
                return;
            }
            if (ty >= tx)
            {
                n = new Vector2(0f, dy - rel.y >= 0f ? 1f : -1f);
                depth = sumY - dy * n.y;
            }
            else
            {
                n = new Vector2(dx - rel.x >= 0f ? 1f : -1f, 0f);
                depth = sumX - dx * n.x;
            }
        }

        /// <summary>Signed gap between two shapes (negative: penetration depth); n points from a towards b.</summary>
        private static float Separation(in Shape2D a, in Shape2D b, out Vector2 n)
        {
            if (a.circle && !b.circle)
            {
                float gap = Separation(b, a, out n);
                n = -n;
                return gap;
            }
            if (b.circle)
            {
                // Circle-circle: along the centre line; box-circle: from the box's closest point.
                float qx = a.circle ? a.cx : Mathf.Clamp(b.cx, a.cx - a.hx, a.cx + a.hx);
                float qy = a.circle ? a.cy : Mathf.Clamp(b.cy, a.cy - a.hy, a.cy + a.hy);
                var v = new Vector2(b.cx - qx, b.cy - qy);
                float d = Mathf.Sqrt(v.x * v.x + v.y * v.y);
                if (d > 1e-6f || a.circle)
                {
                    n = d > 1e-6f ? v / d : Vector2.up;
                    return d - b.r - (a.circle ? a.r : 0f);
                }
            }
            // Boxes (or a circle centre inside a box): least penetration of the bounding boxes.
            float ddx = b.cx - a.cx, ddy = b.cy - a.cy;
            float px = a.hx + b.hx - Mathf.Abs(ddx), py = a.hy + b.hy - Mathf.Abs(ddy);
            n = px < py ? new Vector2(ddx >= 0f ? 1f : -1f, 0f) : new Vector2(0f, ddy >= 0f ? 1f : -1f);
            return Mathf.Max(-px, -py);
        }

        /// <summary>
        /// Pushes the dynamic side out along n (from a to b) and removes its speed into the other side. Two dynamic
        /// bodies: the upper one moves when stacked, otherwise each moves half; approaching speeds are evened out.
        /// </summary>
        private static void Resolve(List<Item> items, int i, int j, Vector2 n, float depth)
        {
            Item a = items[i], b = items[j];
            if (a.type == RigidbodyType2D.Dynamic && b.type == RigidbodyType2D.Dynamic)
            {
                bool vertical = Mathf.Abs(n.y) > Mathf.Abs(n.x);
                float shareA = vertical ? (n.y > 0f ? 0f : 1f) : 0.5f;
                shareA = !CanMove(a.body, n) ? 0f : !CanMove(b.body, n) ? 1f : shareA;
                Push(items, a.body, n * (-depth * shareA));
                Push(items, b.body, n * (depth * (1f - shareA)));
                Vector2 va = a.body.velocity, vb = b.body.velocity;
                float na = Vector2.Dot(va, n), nb = Vector2.Dot(vb, n);
                if (nb < na)
                {
                    float target = vertical ? (n.y > 0f ? na : nb) : (na + nb) / 2f;
                    a.body.SetVelocity(va + n * (target - na));
                    b.body.SetVelocity(vb + n * (target - nb));
                }
                return;
            }
            if (a.type == RigidbodyType2D.Dynamic)
            {
                (a, b) = (b, a);
                n = -n;
            }
            if (CanMove(b.body, n))
            {
                Push(items, b.body, n * depth);
                var other = a.type == RigidbodyType2D.Kinematic ? a.body.velocity : Vector2.zero;
                float approach = Vector2.Dot(b.body.velocity - other, n);
                if (approach < 0f)
                {
                    var velocity = b.body.velocity - n * approach;
                    // Friction against a surface at rest slows the sliding, by at most the speed it stops.
                    if (other.sqrMagnitude < 1e-10f)
                    {
                        var tangent = new Vector2(-n.y, n.x);
                        float slide = Vector2.Dot(velocity, tangent);
                        velocity -= tangent * (slide < 0f ? -1f : 1f) * Mathf.Min(Mathf.Abs(slide), -approach * Friction);
                    }
                    b.body.SetVelocity(velocity);
                }
            }
        }

        private static bool CanMove(Rigidbody2D body, Vector2 n) => (n.x == 0f || body.CanMoveX) && (n.y == 0f || body.CanMoveY);

        /// <summary>Moves a body (frozen axes stay) and the shapes of all its colliders.</summary>
        private static void Push(List<Item> items, Rigidbody2D body, Vector2 d)
        {
            d = new Vector2(body.CanMoveX ? d.x : 0f, body.CanMoveY ? d.y : 0f);
            body.Translate(d);
            for (int k = 0; k < items.Count; k++)
            {
                if (ReferenceEquals(items[k].body, body))
                {
                    var it = items[k];
                    it.shape.cx += d.x;
                    it.shape.cy += d.y;
                    items[k] = it;
                }
            }
        }
    }
}
