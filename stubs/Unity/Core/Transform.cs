// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy, local/world position and scale
// (rotation is kept but does not move children).
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        /// <summary>World position: the parent's position plus localPosition scaled by the parent's lossyScale.</summary>
        public Vector3 position
        {
            // Unlike Unity, the parent's rotation is left out of this sum, so a rotated parent
            // does not swing its children's world positions.
            get => m_Parent == null ? m_LocalPosition : m_Parent.position + Vector3.Scale(m_LocalPosition, m_Parent.lossyScale);
            set => m_LocalPosition = m_Parent == null ? value : Divide(value - m_Parent.position, m_Parent.lossyScale);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root => m_Parent == null ? this : m_Parent.root;

        public int childCount => m_Children.Count;

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Moves under p as its last child; worldPositionStays keeps the world position and scale.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                m_LocalScale = p == null ? worldScale : Divide(worldScale, p.lossyScale);
            }
            Engine.HierarchyChanged(m_GameObject);
        }

        public Transform GetChild(int index) => m_Children[index];

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
                return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(Mathf.Clamp(index, 0, m_Parent.m_Children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>A child by name, or a descendant by a path "a/b"; inactive ones too.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            m_LocalRotation = m_LocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        /// <summary>A local point to world space (scale and position only).</summary>
        public Vector3 TransformPoint(Vector3 position) => this.position + Vector3.Scale(position, lossyScale);

        /// <summary>The children at the time of the call, in sibling order.</summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        private static Vector3 Divide(Vector3 v, Vector3 by) => new Vector3(
            by.x == 0f ? 0f : v.x / by.x,
            by.y == 0f ? 0f : v.y / by.y,
            by.z == 0f ? 0f : v.z / by.z);
    }

    /// <summary>A Transform with a size; anchoredPosition is the local x/y position, rect is centred on the pivot.</summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        /// <summary>
        /// In Unity, anchoredPosition is measured from the anchor reference point and equals the
        /// local x and y only when the anchors sit at the parent's pivot. This stub has no anchors,
        /// so it always reads and writes localPosition directly.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }

        /// <summary>
        /// Unity adds the anchor spread times the parent's size to sizeDelta and offsets the rect
        /// by the pivot. Here sizeDelta is always the full size, and the pivot is fixed at the
        /// centre.
        /// </summary>
        public Rect rect => new Rect(-m_SizeDelta.x / 2f, -m_SizeDelta.y / 2f, m_SizeDelta.x, m_SizeDelta.y);
    }
}
