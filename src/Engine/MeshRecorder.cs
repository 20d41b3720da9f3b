using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Meshes recorded between Begin and End with where to draw them, handed to the engine by
    /// RenderAll for its next render. A recorded material is drawn in the recorder's render queue
    /// (through a copy, so the original is left as it is).
    /// </summary>
    public class MeshRecorder
    {
        private struct Entry
        {
            public Mesh Mesh;
            public Matrix4x4 Matrix;
            public Material Material;
        }

        private int m_renderQueue;
        private List<Entry> m_entries = new List<Entry>();
        private Dictionary<Material, Material> m_queuedMaterials = new Dictionary<Material, Material>();

        public MeshRecorder(int renderQueue)
        {
            m_renderQueue = renderQueue;
        }

        /// <summary>
        /// Drops the meshes recorded before.
        /// </summary>
        public void Begin()
        {
            m_entries.Clear();
        }

        public void End()
        {
        }

        /// <summary>
        /// A null material is drawn with the one RenderAll is given.
        /// </summary>
        public void RecordMesh(Mesh mesh, GenericTransform transform, Material material)
        {
            Entry entry;
            entry.Mesh = mesh;
            entry.Matrix = Matrix4x4.TRS(transform.Position, transform.Rotation, transform.Scale);
            entry.Material = (material != null) ? GetQueuedMaterial(material) : null;
            m_entries.Add(entry);
        }

        public void RenderAll(Material defaultMaterial)
        {
            for (int i = 0; i < m_entries.Count; ++i)
            {
                Material material = (m_entries[i].Material != null) ? m_entries[i].Material : defaultMaterial;
                UnityEngine.Graphics.DrawMesh(m_entries[i].Mesh, m_entries[i].Matrix, material, 0);
            }
        }

        private Material GetQueuedMaterial(Material material)
        {
            Material queued;
            if (!m_queuedMaterials.TryGetValue(material, out queued))
            {
                queued = new Material(material);
                queued.renderQueue = m_renderQueue;
                m_queuedMaterials.Add(material, queued);
            }
            return queued;
        }
    }
}
