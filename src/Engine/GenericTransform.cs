using UnityEngine;

namespace Engine
{
    /// <summary>
    /// A position, rotation and scale held by value, detached from any scene object. Copies are
    /// independent snapshots; CopyTo and CopyToLocal write one back onto a Transform.
    /// </summary>
    [System.Serializable]
    public struct GenericTransform
    {
        [SerializeField]
        private Vector3 m_position;

        [SerializeField]
        private Quaternion m_rotation;

        [SerializeField]
        private Vector3 m_scale;

        /// <summary>
        /// Origin, no rotation, unit scale. A default-constructed value has a zero scale and a zero
        /// quaternion instead, so this is the value to start from.
        /// </summary>
        public static GenericTransform Identity
        {
            get { return new GenericTransform(Vector3.zero, Quaternion.identity, Vector3.one); }
        }

        public GenericTransform(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            m_position = position;
            m_rotation = rotation;
            m_scale = scale;
        }

        /// <summary>
        /// Takes the world position and rotation of the transform and its local scale.
        /// </summary>
        public GenericTransform(Transform transform)
        {
            m_position = transform.position;
            m_rotation = transform.rotation;
            m_scale = transform.localScale;
        }

        /// <summary>
        /// Takes the transform of the component's object.
        /// </summary>
        public GenericTransform(Component component)
            : this(component.transform)
        {
        }

        public Vector3 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public Quaternion Rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }

        public Vector3 Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        public Vector3 Forward
        {
            get { return m_rotation * Vector3.forward; }
        }

        public Vector3 Up
        {
            get { return m_rotation * Vector3.up; }
        }

        public Vector3 Right
        {
            get { return m_rotation * Vector3.right; }
        }

        /// <summary>
        /// Local point to world: scaled, then rotated, then moved.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            return m_position + (m_rotation * Vector3.Scale(m_scale, point));
        }

        /// <summary>
        /// World point to local, the inverse of TransformPoint. A zero scale component gives an
        /// infinite or undefined coordinate on that axis.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(m_rotation) * (point - m_position);
            return new Vector3(local.x / m_scale.x, local.y / m_scale.y, local.z / m_scale.z);
        }

        /// <summary>
        /// Reads the world position and rotation and the local scale.
        /// </summary>
        public void CopyFrom(Transform transform)
        {
            m_position = transform.position;
            m_rotation = transform.rotation;
            m_scale = transform.localScale;
        }

        /// <summary>
        /// Writes these values as the transform's world position and rotation and its local scale.
        /// </summary>
        public void CopyTo(Transform transform)
        {
            transform.position = m_position;
            transform.rotation = m_rotation;
            transform.localScale = m_scale;
        }

        public void CopyFromLocal(Transform transform)
        {
            m_position = transform.localPosition;
            m_rotation = transform.localRotation;
            m_scale = transform.localScale;
        }

        /// <summary>
        /// Writes these values relative to the transform's parent.
        /// </summary>
        public void CopyToLocal(Transform transform)
        {
            transform.localPosition = m_position;
            transform.localRotation = m_rotation;
            transform.localScale = m_scale;
        }

        /// <summary>
        /// Position and scale are interpolated linearly and rotation spherically; t is clamped to
        /// 0..1.
        /// </summary>
        public static GenericTransform Lerp(GenericTransform from, GenericTransform to, float t)
        {
            return new GenericTransform(Vector3.Lerp(from.m_position, to.m_position, t),
                                        Quaternion.Slerp(from.m_rotation, to.m_rotation, t),
                                        Vector3.Lerp(from.m_scale, to.m_scale, t));
        }

        public static implicit operator GenericTransform(Transform transform)
        {
            return new GenericTransform(transform);
        }
    }
}
