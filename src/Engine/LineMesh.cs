using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Coloured line segments recorded between Begin and End into one mesh, which Render then draws
    /// as often as wanted until the next Begin.
    /// </summary>
    public class LineMesh
    {
        private Mesh m_mesh = new Mesh();
        private List<Vector3> m_vertices = new List<Vector3>();
        private List<Color> m_colours = new List<Color>();
        private bool m_recording = false;

        /// <summary>
        /// Drops the lines recorded before.
        /// </summary>
        public void Begin()
        {
            m_vertices.Clear();
            m_colours.Clear();
            m_recording = true;
        }

        public void AddLine(Vector3 start, Vector3 end, Color32 colour)
        {
            m_vertices.Add(start);
            m_vertices.Add(end);
            m_colours.Add(colour);
            m_colours.Add(colour);
        }

        /// <summary>
        /// Builds the mesh from the recorded lines.
        /// </summary>
        public void End()
        {
            int[] indices = new int[m_vertices.Count];
            for (int i = 0; i < indices.Length; ++i)
            {
                indices[i] = i;
            }

            m_mesh.Clear();
            m_mesh.SetVertices(m_vertices);
            m_mesh.SetColors(m_colours);
            m_mesh.SetIndices(indices, MeshTopology.Lines, 0);
            m_recording = false;
        }

        public bool IsRecording()
        {
            return m_recording;
        }

        /// <summary>
        /// Two per line.
        /// </summary>
        public int GetNumVerts()
        {
            return m_vertices.Count;
        }

        /// <summary>
        /// Draws the lines now, transformed by matrix, with the material's first pass.
        /// </summary>
        public void Render(Matrix4x4 matrix, Material material)
        {
            if (m_vertices.Count == 0)
            {
                return;
            }

            material.SetPass(0);
            UnityEngine.Graphics.DrawMeshNow(m_mesh, matrix);
        }
    }
}
