// Stand-in for the Unity engine (UnityEngine): a plain position/rotation/scale hierarchy; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Local position, rotation and scale under a parent. World position = parent position +
    /// parent rotation * (parent lossyScale * local position); lossyScale multiplies the scales.
    /// </summary>
    public class Transform : Component
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        private Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }


        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (ReferenceEquals(p, m_Parent))
            {
                return;
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Engine.ChangeHierarchy(gameObject, () =>
            {
                m_Parent?.children.Remove(this);
                m_Parent = p;
                p?.children.Add(this);
            });
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                m_LocalScale = p is null ? scale : Divide(scale, p.lossyScale);
            }
        }

        internal void Detach()
        {
            m_Parent?.children.Remove(this);
            m_Parent = null;
        }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 position
        {
            get => m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p) => Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale);

        private static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);

        internal void CopyFrom(Transform t)
        {
            m_LocalPosition = t.m_LocalPosition;
            m_LocalRotation = t.m_LocalRotation;
            m_LocalScale = t.m_LocalScale;
            m_Parent = t.m_Parent;
            children.AddRange(t.children);
            if (m_Parent is not null)
            {
                m_Parent.children[m_Parent.children.IndexOf(t)] = this;
            }
            foreach (Transform c in children)
            {
                c.m_Parent = this;
            }
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// This is a plain stored field, unlike Unity, where setting sizeDelta resizes the
        /// rectangle relative to its anchors and so changes its layout.
        /// </summary>
        public Vector2 sizeDelta;
    }
}
