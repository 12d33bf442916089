// Stand-in for the Unity engine's 3D physics (UnityEngine.Physics, Collider, BoxCollider, CharacterController,
// Rigidbody, Ray, RaycastHit, Collision): the only geometry is the box colliders and character controllers
// the game adds (a character controller's stays upright as its object turns). Rays hit those boxes; a
// character controller's Move is stopped by solid ones; a rigidbody moves at its velocity (no gravity,
// nothing pushed back); once a frame, triggers overlapping another
// collider (one of the two with a rigidbody or a character controller) get OnTriggerEnter/OnTriggerExit,
// and solid colliders that a moving (non-kinematic) rigidbody's collider comes to touch get
// OnCollisionEnter, on both sides, as the engine does. Layers that the project's collision matrix leaves out
// (or IgnoreLayerCollision sets apart) do not meet.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        public Vector3 point { get { return m_Point; } }
        public Collider collider { get { return m_Collider; } }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point;
        public Vector3 point { get { return m_Point; } }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];
        public Collider collider { get { return m_Collider; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
    }

    public class ControllerColliderHit
    {
        internal Vector3 m_Point;
        public Vector3 point { get { return m_Point; } }
    }

    public partial class Collider
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>The collider's volume as a box in its own space: its centre and size before the transform.</summary>
        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        /// <summary>Enabled, active, and with a shape known here (a bare Collider has none).</summary>
        internal bool Live { get { return !m_destroyed && m_Enabled && gameObject.activeInHierarchy && LocalBox.size != Vector3.zero; } }
        internal bool MovesByItself { get { return this is CharacterController || GetComponent<Rigidbody>() != null; } }
        internal bool Dynamic { get { Rigidbody r = GetComponent<Rigidbody>(); return r != null && !r.isKinematic; } }
        internal bool Solid { get { return !isTrigger && !(this is CharacterController c && !c.detectCollisions); } }

        internal virtual Bounds WorldBox() { return transform.TransformBounds(LocalBox); }

        internal override void OnBecameActive() { base.OnBecameActive(); Physics.Hook(); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
        public override Bounds bounds { get { return WorldBox(); } }
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;
        public bool detectCollisions = true;

        internal override Bounds LocalBox { get { return new Bounds(center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius)); } }
        public override Bounds bounds { get { return WorldBox(); } }

        /// <summary>The engine's controller is an upright capsule: turning its object about the vertical changes
        /// neither its place nor its extent, so its box stays upright at the position plus center.</summary>
        internal override Bounds WorldBox() { return new Bounds(transform.position + center, LocalBox.size); }

        /// <summary>Moves by motion, axis by axis (up/down first); a step that would run into a solid collider it
        /// was not already touching is not taken, and the controller's scripts are told OnControllerColliderHit.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            CollisionFlags flags = CollisionFlags.None;
            var hits = new List<Collider>();
            foreach (int axis in new[] { 1, 0, 2 })
            {
                if (motion[axis] == 0f) continue;
                Vector3 step = Vector3.zero;
                step[axis] = motion[axis];
                Collider blocker = Physics.Blocker(this, axis, motion[axis], out float allowed);
                step[axis] = allowed;
                transform.position += step;
                if (blocker == null) continue;
                flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                if (!hits.Contains(blocker)) hits.Add(blocker);
            }
            foreach (Collider c in hits)
            {
                Bounds box = c.WorldBox();
                Vector3 centre = bounds.center, point = centre;
                for (int axis = 0; axis < 3; ++axis) point[axis] = Mathf.Clamp(centre[axis], box.min[axis], box.max[axis]);
                gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { m_Point = point }, SendMessageOptions.DontRequireReceiver);
            }
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;

        /// <summary>A force pushing for one physics step.</summary>
        public void AddForce(Vector3 force) { velocity += force * Time.fixedDeltaTime / mass; }

        internal override void OnBecameActive() { base.OnBecameActive(); Physics.Hook(); }
    }

    public static class Physics
    {
        static readonly HashSet<Tuple<Collider, Collider>> s_touching = new HashSet<Tuple<Collider, Collider>>();
        static readonly HashSet<Tuple<Collider, Collider>> s_colliding = new HashSet<Tuple<Collider, Collider>>();
        static readonly bool[,] s_ignored = ProjectLayerCollisionMatrix();
        static bool s_hooked;

        internal static void Hook()
        {
            if (s_hooked) return;
            s_hooked = true;
            PlayerLoop.BeforeFrame += () => Step(PlayerLoop.FrameStep * Time.timeScale);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) { s_ignored[layer1, layer2] = s_ignored[layer2, layer1] = ignore; }

        /// <summary>The project's physics settings: the layer pairs its collision matrix leaves out. A side's
        /// projectiles (the game's layers 15 for the heroes', 16 for the monsters') pass through that side's own
        /// characters (8, 9), as they leave their caster from inside its body; both fly over the obstacles of the
        /// environment-minus-projectile layer (12).</summary>
        static bool[,] ProjectLayerCollisionMatrix()
        {
            var ignored = new bool[32, 32];
            ignored[15, 8] = ignored[8, 15] = true;
            ignored[16, 9] = ignored[9, 16] = true;
            ignored[15, 12] = ignored[12, 15] = true;
            ignored[16, 12] = ignored[12, 16] = true;
            return ignored;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, -1); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return Raycast(origin, direction, out _, maxDistance, layerMask); }

        /// <summary>The nearest collider (triggers too, as the engine's default) on the layers of layerMask that
        /// the ray meets within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            float best = maxDistance;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (Enter(c, origin, dir, out float t) && t <= best)
                {
                    best = t;
                    hitInfo = new RaycastHit { m_Collider = c, m_Point = origin + dir * t };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Where (distance along dir) the ray from origin enters the collider's box, worked out in the
        /// collider's own space, where the box is axis-aligned (a character controller's upright box: in the world's).</summary>
        static bool Enter(Collider c, Vector3 origin, Vector3 dir, out float distance)
        {
            distance = 0f;
            bool upright = c is CharacterController;
            Bounds box = upright ? c.WorldBox() : c.LocalBox;
            Vector3 o = upright ? origin : c.transform.InverseTransformPoint(origin);
            Vector3 d = upright ? dir : c.transform.InverseTransformPoint(origin + dir) - o;
            float near = 0f, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; ++axis)
            {
                float min = box.min[axis], max = box.max[axis], oa = o[axis], da = d[axis];
                if (Mathf.Abs(da) < 1e-9f)
                {
                    if (oa < min || oa > max) return false;
                    continue;
                }
                float t1 = (min - oa) / da, t2 = (max - oa) / da;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return true;
        }

        /// <summary>The first solid collider, not already touched, that the controller's box sweeps into when moved
        /// by amount along axis, and how far it may go: up to just short of that collider, else the whole amount.</summary>
        internal static Collider Blocker(CharacterController mover, int axis, float amount, out float allowed)
        {
            const float skin = 1e-4f;
            Bounds from = mover.WorldBox();
            Bounds swept = from;
            Vector3 step = Vector3.zero;
            step[axis] = amount;
            swept.Encapsulate(new Bounds(from.center + step, from.size));
            Collider blocker = null;
            allowed = amount;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c == mover || !c.Live || c.isTrigger || c.gameObject == mover.gameObject) continue;
                if (c is CharacterController other && !other.detectCollisions) continue;
                if (s_ignored[mover.gameObject.layer, c.gameObject.layer]) continue;
                Bounds box = c.WorldBox();
                if (!Overlap(swept, box) || Overlap(from, box)) continue;
                float gap = Mathf.Max(0f, (amount > 0f ? box.min[axis] - from.max[axis] : from.min[axis] - box.max[axis]) - skin);
                if (gap < Mathf.Abs(allowed)) { allowed = Mathf.Sign(amount) * gap; blocker = c; }
            }
            return blocker;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            for (int axis = 0; axis < 3; ++axis)
                if (a.min[axis] > b.max[axis] || b.min[axis] > a.max[axis]) return false;
            return true;
        }

        static void Step(float dt)
        {
            foreach (Rigidbody r in Object.FindObjectsOfType<Rigidbody>())
                if (!r.isKinematic) r.transform.position += r.velocity * dt;

            var now = new HashSet<Tuple<Collider, Collider>>();
            var colliding = new HashSet<Tuple<Collider, Collider>>();
            Collider[] live = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToArray();
            for (int i = 0; i < live.Length; ++i)
                for (int j = i + 1; j < live.Length; ++j)
                {
                    Collider a = live[i], b = live[j];
                    if (a.gameObject == b.gameObject || s_ignored[a.gameObject.layer, b.gameObject.layer]) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (trigger ? !a.MovesByItself && !b.MovesByItself : !a.Dynamic && !b.Dynamic || !a.Solid || !b.Solid) continue;
                    if (Overlap(a.WorldBox(), b.WorldBox())) (trigger ? now : colliding).Add(Tuple.Create(a, b));
                }
            foreach (var pair in now.Where(p => !s_touching.Contains(p)).ToArray()) Tell(pair, "OnTriggerEnter", pair.Item2, pair.Item1);
            foreach (var pair in s_touching.Where(p => !now.Contains(p)).ToArray())
                if (pair.Item1.Live && pair.Item2.Live) Tell(pair, "OnTriggerExit", pair.Item2, pair.Item1);
            s_touching.Clear();
            s_touching.UnionWith(now);

            foreach (var pair in colliding.Where(p => !s_colliding.Contains(p)).ToArray())
            {
                // The contact is the middle of where the two boxes overlap.
                Bounds a = pair.Item1.WorldBox(), b = pair.Item2.WorldBox();
                Vector3 point = Vector3.zero;
                for (int axis = 0; axis < 3; ++axis) point[axis] = (Mathf.Max(a.min[axis], b.min[axis]) + Mathf.Min(a.max[axis], b.max[axis])) * 0.5f;
                var contact = new[] { new ContactPoint { m_Point = point } };
                Tell(pair, "OnCollisionEnter", new Collision { m_Collider = pair.Item2, m_Contacts = contact }, new Collision { m_Collider = pair.Item1, m_Contacts = contact });
            }
            s_colliding.Clear();
            s_colliding.UnionWith(colliding);
        }

        /// <summary>Tells the first collider's object of the second (toFirst), then the second's of the first, while both are live.</summary>
        static void Tell(Tuple<Collider, Collider> pair, string message, object toFirst, object toSecond)
        {
            if (pair.Item1.Live && pair.Item2.Live) pair.Item1.gameObject.SendMessage(message, toFirst, SendMessageOptions.DontRequireReceiver);
            if (pair.Item1.Live && pair.Item2.Live) pair.Item2.gameObject.SendMessage(message, toSecond, SendMessageOptions.DontRequireReceiver);
        }
    }
}
