// Stand-in for the engine's Collider: the base of the shapes that physics queries and trigger and
// collision messages answer from. Plain: each kind gives its simple world shape.
namespace UnityEngine
{
    public partial class Collider : Component
    {
        private bool m_enabled = true;
        private PhysicMaterial m_sharedMaterial;
        private PhysicMaterial m_material;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool isTrigger { get; set; }

        /// <summary>The rigidbody this collider moves with: the nearest one on it or above it.</summary>
        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        public PhysicMaterial sharedMaterial
        {
            get { return m_sharedMaterial; }
            set
            {
                m_sharedMaterial = value;
                m_material = null;
            }
        }

        /// <summary>This collider's own copy of its material, made on first use.</summary>
        public PhysicMaterial material
        {
            get
            {
                if (m_material == null)
                {
                    m_material = new PhysicMaterial();
                    if (m_sharedMaterial != null)
                    {
                        m_material.dynamicFriction = m_sharedMaterial.dynamicFriction;
                        m_material.bounciness = m_sharedMaterial.bounciness;
                    }
                    m_sharedMaterial = m_material;
                }
                return m_material;
            }
            set
            {
                m_material = value;
                m_sharedMaterial = value;
            }
        }

        /// <summary>True when physics sees this collider: enabled, alive and active.</summary>
        internal bool IsLive
        {
            get { return m_enabled && !m_destroyed && gameObject != null && gameObject.activeInHierarchy; }
        }

        /// <summary>The simple world shape of this collider, or null when it has none.</summary>
        internal virtual PhysicsShape GetShape()
        {
            return null;
        }

        /// <summary>The largest of the absolute world scales, used for round shapes.</summary>
        internal float MaxScale()
        {
            Vector3 scale = transform.lossyScale;
            return Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
        }

        internal static Vector3 AbsScale(Vector3 scale)
        {
            return new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
        }

        /// <summary>The world axis-aligned box around the collider's shape.</summary>
        public Bounds bounds
        {
            get
            {
                PhysicsShape shape = GetShape();
                if (shape == null || !IsLive)
                    return new Bounds();
                Vector3 min;
                Vector3 max;
                shape.GetAabb(out min, out max);
                Bounds box = new Bounds();
                box.SetMinMax(min, max);
                return box;
            }
        }

        /// <summary>Casts a ray at this collider alone.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            PhysicsShape shape = IsLive ? GetShape() : null;
            float distance;
            Vector3 point;
            Vector3 normal;
            Vector3 direction = ray.direction.normalized;
            if (shape == null || !shape.Cast(ray.origin, direction, 0.0f, maxDistance, out distance, out point, out normal))
                return false;
            hitInfo.m_Point = point;
            hitInfo.m_Normal = normal;
            hitInfo.m_Distance = distance;
            hitInfo.m_Collider = this;
            return true;
        }
    }
}
