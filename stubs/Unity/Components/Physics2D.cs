// Stand-in for UnityEngine's 2D physics (Physics2D point queries, colliders, Rigidbody2D, trigger
// messages): shapes are boxes, circles and tile cells; nothing is simulated. Rotation is ignored.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    /// <summary>Settings only; bodies are moved by scripts alone.</summary>
    public class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private RigidbodyConstraints2D m_Constraints;

        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public RigidbodyConstraints2D constraints { get => m_Constraints; set => m_Constraints = value; }
    }

    public struct RaycastHit2D
    {
        private readonly Collider2D m_Collider;
        private readonly Vector2 m_Point;

        internal RaycastHit2D(Collider2D collider, Vector2 point)
        {
            m_Collider = collider;
            m_Point = point;
        }

        public Collider2D collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector2 point => m_Point;

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;
        private static int s_CheckedFrame = -1;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        /// <summary>World-space box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                GetBox(out Vector2 min, out Vector2 max);
                return new Bounds(new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, transform.position.z),
                    new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        public abstract bool OverlapPoint(Vector2 point);

        /// <summary>
        /// The engine calls it each frame on enabled colliders of active objects; the first one runs
        /// the frame's trigger check.
        /// </summary>
        private void LateUpdate()
        {
            if (s_CheckedFrame == Time.frameCount)
                return;
            s_CheckedFrame = Time.frameCount;
            Physics2D.UpdateTriggers();
        }

        /// <summary>World-space box around the shape.</summary>
        internal abstract void GetBox(out Vector2 min, out Vector2 max);

        /// <summary>Whether the shape overlaps the box [min, max] (touching edges do not count).</summary>
        internal abstract bool OverlapsBox(Vector2 min, Vector2 max);

        /// <summary>Whether the two shapes overlap (touching edges do not count).</summary>
        internal virtual bool Overlaps(Collider2D other)
        {
            if (other is BoxCollider2D || other is TilemapCollider2D)
                return other.Overlaps(this);
            CircleCollider2D a = (CircleCollider2D)this, b = (CircleCollider2D)other;
            return Vector2.Distance(a.WorldCenter, b.WorldCenter) < a.WorldRadius + b.WorldRadius;
        }

        internal Vector2 WorldCenter
        {
            get
            {
                Vector3 p = transform.position, s = transform.lossyScale;
                return new Vector2(p.x + m_Offset.x * s.x, p.y + m_Offset.y * s.y);
            }
        }

        internal static bool BoxesOverlap(Vector2 aMin, Vector2 aMax, Vector2 bMin, Vector2 bMax)
        {
            return aMin.x < bMax.x && bMin.x < aMax.x && aMin.y < bMax.y && bMin.y < aMax.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size { get => m_Size; set => m_Size = value; }

        public override bool OverlapPoint(Vector2 point)
        {
            GetBox(out Vector2 min, out Vector2 max);
            return point.x >= min.x && point.x < max.x && point.y >= min.y && point.y < max.y;
        }

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector3 s = transform.lossyScale;
            Vector2 half = new Vector2(Mathf.Abs(m_Size.x * s.x) / 2f, Mathf.Abs(m_Size.y * s.y) / 2f);
            Vector2 c = WorldCenter;
            min = c - half;
            max = c + half;
        }

        internal override bool OverlapsBox(Vector2 min, Vector2 max)
        {
            GetBox(out Vector2 aMin, out Vector2 aMax);
            return BoxesOverlap(aMin, aMax, min, max);
        }

        internal override bool Overlaps(Collider2D other)
        {
            if (other is TilemapCollider2D)
                return other.Overlaps(this);
            GetBox(out Vector2 min, out Vector2 max);
            return other.OverlapsBox(min, max);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            return Vector2.Distance(point, WorldCenter) <= WorldRadius;
        }

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            float r = WorldRadius;
            Vector2 c = WorldCenter;
            min = new Vector2(c.x - r, c.y - r);
            max = new Vector2(c.x + r, c.y + r);
        }

        internal override bool OverlapsBox(Vector2 min, Vector2 max)
        {
            Vector2 c = WorldCenter;
            Vector2 nearest = new Vector2(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y));
            return Vector2.Distance(c, nearest) < WorldRadius;
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Only the point query (zero direction) is supported: the first enabled collider on an
        /// active object that contains the origin, or an empty hit.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            Collider2D hit = OverlapPoint(origin);
            return hit != null ? new RaycastHit2D(hit, origin) : default;
        }

        /// <summary>The first enabled collider on an active object that contains the point.</summary>
        public static Collider2D OverlapPoint(Vector2 point)
        {
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c.enabled && c.OverlapPoint(point))
                    return c;
            }
            return null;
        }

        private static readonly HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>
        /// Once per frame (from Collider2D.LateUpdate): compares every enabled trigger with the other enabled colliders on
        /// active objects and sends OnTriggerEnter2D/OnTriggerExit2D to the MonoBehaviours of
        /// both objects when a pair starts or stops overlapping. Colliders on the same object, or
        /// under the same Rigidbody2D, are not compared.
        /// </summary>
        internal static void UpdateTriggers()
        {
            List<Collider2D> colliders = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c.enabled)
                    colliders.Add(c);
            }

            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((!a.isTrigger && !b.isTrigger) || a.gameObject == b.gameObject || SameBody(a, b))
                        continue;
                    if (a.Overlaps(b))
                        now.Add((a, b));
                }
            }

            foreach ((Collider2D a, Collider2D b) in now)
            {
                if (s_Touching.Remove((a, b)))
                    continue;
                Send(a, "OnTriggerEnter2D", b);
                Send(b, "OnTriggerEnter2D", a);
            }
            foreach ((Collider2D a, Collider2D b) in s_Touching)
            {
                Send(a, "OnTriggerExit2D", b);
                Send(b, "OnTriggerExit2D", a);
            }
            s_Touching.Clear();
            s_Touching.UnionWith(now);
        }

        private static bool SameBody(Collider2D a, Collider2D b)
        {
            Rigidbody2D body = a.GetComponentInParent<Rigidbody2D>();
            return body != null && body == b.GetComponentInParent<Rigidbody2D>();
        }

        /// <summary>
        /// Calls the message on every MonoBehaviour of the collider's object (disabled ones too, like
        /// Unity); an object that was deactivated gets none, only the collider it left.
        /// </summary>
        private static void Send(Collider2D target, string message, Collider2D other)
        {
            if (target == null || !target.gameObject.activeInHierarchy)
                return;
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
            {
                for (System.Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, new[] { typeof(Collider2D) }, null);
                    if (m == null)
                        continue;
                    try
                    {
                        m.Invoke(mb, new object[] { other });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                    break;
                }
            }
        }
    }
}
