// Stand-in for Unity's 2D physics: Rigidbody2D, Collider2D/BoxCollider2D, Joint2D/SpringJoint2D (settings only,
// not simulated) and Physics2D.Simulate, a plain axis-separated box sweep with gravity, drag, friction and trigger
// messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyConstraints2D { None = 0, FreezeRotation = 4 }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum JointBreakAction2D { Ignore, CallbackOnly, Disable, Destroy }

    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
        private RigidbodyType2D type;
        [NonSerialized] private Vector2 pos, synced, v, force;
        [NonSerialized] private Vector2? moveTarget;

        public RigidbodyType2D bodyType { get => type; set { type = value; if (value == RigidbodyType2D.Static) v = Vector2.zero; } }
        public Vector2 velocity { get => v; set { if (type != RigidbodyType2D.Static) v = value; } }
        public Vector2 position { get { Sync(); return pos; } set { pos = value; Write(); } }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float gravityScale { get; set; } = 1f;
        /// <summary>
        /// Rotation is never simulated here, so constraints and collisionDetectionMode are stored
        /// but never read, while Unity freezes the chosen axes and sweeps continuous bodies to stop
        /// tunnelling.
        /// </summary>
        public RigidbodyConstraints2D constraints { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (type != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) v += f / mass; else force += f;
        }
        public void MovePosition(Vector2 target) => moveTarget = target;

        internal override void OnComponentAdded() { all.Add(this); pos = synced = transform.position; }
        internal override void OnComponentDestroyed() => all.Remove(this);
        internal bool Live => gameObject.IsLive && gameObject.activeInHierarchy;

        // A transform moved by a script since the last write teleports the body, as the engine's transform sync does.
        private void Sync() { Vector2 t = transform.position; if (!t.Equals(synced)) pos = synced = t; }
        private void Write() { transform.position = new Vector3(pos.x, pos.y, transform.position.z); synced = transform.position; }

        internal void Step(float dt)
        {
            Sync();
            Vector2? target = moveTarget;
            moveTarget = null;
            if (type == RigidbodyType2D.Static) { force = Vector2.zero; return; }
            if (type == RigidbodyType2D.Dynamic)
            {
                v += (Physics2D.gravity * gravityScale + force / mass) * dt;
                v *= 1f / (1f + drag * dt);
            }
            force = Vector2.zero;
            Vector2 d = target.HasValue ? target.Value - pos : v * dt;
            // Dynamic bodies are only stopped by boxes: they never push other bodies, and no
            // OnCollisionEnter2D is sent, while Unity resolves contacts between bodies and sends
            // collision messages.
            if (type == RigidbodyType2D.Dynamic)
            {
                pos.x += Sweep(d.x, 0);
                float dy = Sweep(d.y, 1);
                // Resting on a box, the sliding slows by friction (the default material's 0.4) until it stops.
                if (dy > d.y) v.x = Math.Sign(v.x) * Math.Max(0f, Math.Abs(v.x) - Physics2D.Friction * Math.Abs(Physics2D.gravity.y * gravityScale) * dt);
                pos.y += dy;
            }
            else pos += d;
            Write();
        }

        // Moves along one axis until a solid box of another object is met; the velocity on that axis is then zeroed.
        private float Sweep(float d, int axis)
        {
            if (d == 0) return 0;
            bool hit = false;
            foreach (Collider2D own in GetComponents<Collider2D>())
            {
                if (!own.Solid) continue;
                (Vector2 a0, Vector2 a1) = own.Box(pos);
                foreach (Collider2D other in Collider2D.all)
                {
                    if (other.gameObject == gameObject || !other.Solid) continue;
                    (Vector2 b0, Vector2 b1) = other.Box(other.transform.position);
                    if (!Physics2D.Overlap(Get(a0, 1 - axis), Get(a1, 1 - axis), Get(b0, 1 - axis), Get(b1, 1 - axis))) continue;
                    float limit;
                    if (d > 0 && Get(a1, axis) <= Get(b0, axis) + Physics2D.Eps && Get(a1, axis) + d > Get(b0, axis)) limit = Math.Max(0, Get(b0, axis) - Get(a1, axis));
                    else if (d < 0 && Get(a0, axis) >= Get(b1, axis) - Physics2D.Eps && Get(a0, axis) + d < Get(b1, axis)) limit = Math.Min(0, Get(b1, axis) - Get(a0, axis));
                    else continue;
                    if (IgnoresCollisionWith(other)) continue;
                    d = limit;
                    hit = true;
                }
            }
            if (hit) { if (axis == 0) v.x = 0; else v.y = 0; }
            return d;
        }

        private static float Get(Vector2 p, int axis) => axis == 0 ? p.x : p.y;

        // Bodies joined by a joint with enableCollision off pass through each other.
        private bool IgnoresCollisionWith(Collider2D other) => Joint2D.all.Any(j => j.enabled && !j.enableCollision && j.connectedBody != null &&
            ((j.gameObject == gameObject && j.connectedBody.gameObject == other.gameObject) || (j.gameObject == other.gameObject && j.connectedBody == this)));
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();
        public bool isTrigger { get; set; }

        internal virtual Vector2 Size => Vector2.zero;
        internal bool Active => enabled && gameObject.IsLive && gameObject.activeInHierarchy;
        internal bool Solid => !isTrigger && Active;

        /// <summary>The world box (min, max) when the object's position is <paramref name="at"/>; no rotation.</summary>
        internal (Vector2, Vector2) Box(Vector2 at)
        {
            Vector3 s = transform.localScale;
            // The box ignores rotation, while Unity's BoxCollider2D turns with its transform.
            Vector2 half = new Vector2(Math.Abs(Size.x * s.x), Math.Abs(Size.y * s.y)) / 2f;
            return (at - half, at + half);
        }

        internal override void OnComponentAdded() => all.Add(this);
        internal override void OnComponentDestroyed() => all.Remove(this);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 Size => size;
    }

    /// <summary>
    /// Joints are never simulated in this stub: a spring never pulls and breakForce never breaks a
    /// joint, while Unity applies the spring and breaks the joint past breakForce.
    /// </summary>
    public class Joint2D : Behaviour
    {
        internal static readonly List<Joint2D> all = new List<Joint2D>();
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public JointBreakAction2D breakAction { get; set; } = JointBreakAction2D.Destroy;

        internal override void OnComponentAdded() => all.Add(this);
        internal override void OnComponentDestroyed() => all.Remove(this);
    }

    public class SpringJoint2D : Joint2D
    {
        public bool autoConfigureDistance { get; set; } = true;
        public float distance { get; set; }
        public float dampingRatio { get; set; }
        public float frequency { get; set; }
    }

    public static class Physics2D
    {
        internal const float Eps = 1e-4f;
        internal const float Friction = 0.4f;
        private static HashSet<(Rigidbody2D body, Collider2D trigger)> touching = new HashSet<(Rigidbody2D, Collider2D)>();

        internal static readonly Vector2 gravity = new Vector2(0, -9.81f);

        internal static bool Overlap(float a0, float a1, float b0, float b1) => a0 < b1 - Eps && a1 > b0 + Eps;

        /// <summary>One fixed step: moves the bodies, then sends OnTriggerExit2D/OnTriggerEnter2D to the bodies' scripts.</summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody2D body in Rigidbody2D.all.ToList()) if (body.Live) body.Step(step);

            var triggers = Collider2D.all.Where(c => c.isTrigger && c.Active).Select(c => (collider: c, box: c.Box(c.transform.position))).ToList();
            var now = new HashSet<(Rigidbody2D body, Collider2D trigger)>();
            foreach (Rigidbody2D body in Rigidbody2D.all)
            {
                if (!body.Live || body.bodyType == RigidbodyType2D.Static) continue;
                // Only colliders on the body's own object count here, while in Unity colliders on
                // child objects also belong to the parent's Rigidbody2D.
                foreach (Collider2D own in body.GetComponents<Collider2D>())
                {
                    if (!own.Active) continue;
                    (Vector2 a0, Vector2 a1) = own.Box(own.transform.position);
                    foreach ((Collider2D trigger, (Vector2 b0, Vector2 b1)) in triggers)
                        if (trigger.gameObject != body.gameObject && Overlap(a0.x, a1.x, b0.x, b1.x) && Overlap(a0.y, a1.y, b0.y, b1.y)) now.Add((body, trigger));
                }
            }
            var before = touching;
            touching = now;
            // Only the body's object gets these messages and no OnTriggerStay2D is sent, while
            // Unity sends enter, stay and exit to the scripts of both objects.
            foreach (var pair in before) if (!now.Contains(pair) && pair.body) pair.body.gameObject.SendMessage("OnTriggerExit2D", pair.trigger);
            foreach (var pair in now) if (!before.Contains(pair) && pair.body) pair.body.gameObject.SendMessage("OnTriggerEnter2D", pair.trigger);
        }
    }
}
