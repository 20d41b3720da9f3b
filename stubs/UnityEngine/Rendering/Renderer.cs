// Stand-in for the engine's Renderer: what draws an object, with its materials and settings.
// Plain: nothing draws; it keeps its materials (making the object's own copies when asked for
// .material/.materials, as the engine does) and settings, and gives its world bounds.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        private bool m_enabled = true;
        private Material[] m_sharedMaterials = new Material[0];
        private bool[] m_instanced = new bool[0];

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public bool motionVectors { get; set; }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set
            {
                if (m_sharedMaterials.Length == 0)
                    sharedMaterials = new[] { value };
                else
                {
                    m_sharedMaterials[0] = value;
                    m_instanced[0] = false;
                }
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_sharedMaterials.Clone(); }
            set
            {
                m_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                m_instanced = new bool[m_sharedMaterials.Length];
            }
        }

        /// <summary>This renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (m_sharedMaterials.Length == 0)
                    return null;
                return Instance(0);
            }
            set
            {
                // A material given this way is the renderer's own: it is not copied again.
                sharedMaterial = value;
                m_instanced[0] = true;
            }
        }

        /// <summary>This renderer's own copies of all its materials.</summary>
        public Material[] materials
        {
            get
            {
                Material[] copies = new Material[m_sharedMaterials.Length];
                for (int i = 0; i < copies.Length; i++)
                    copies[i] = Instance(i);
                return copies;
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_instanced.Length; i++)
                    m_instanced[i] = true;
            }
        }

        private Material Instance(int index)
        {
            Material shared = m_sharedMaterials[index];
            if (shared == null || m_instanced[index])
                return shared;
            Material copy = new Material(shared);
            m_sharedMaterials[index] = copy;
            m_instanced[index] = true;
            return copy;
        }

        /// <summary>The box this renderer covers in local space, if it knows one.</summary>
        internal virtual bool GetLocalBounds(out Bounds bounds)
        {
            bounds = new Bounds();
            return false;
        }

        /// <summary>The world axis-aligned box around what this renderer draws.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!GetLocalBounds(out local))
                    return new Bounds(transform.position, Vector3.zero);
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }
}
