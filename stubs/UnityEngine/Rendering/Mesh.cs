// Stand-in for the engine's Mesh: vertices, their uvs and colours, and triangles in
// sub-meshes. Plain: it keeps what it is given, computes its bounds, and combines
// meshes for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Lines = 3
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector2[] m_uv = new Vector2[0];
        private Color[] m_colors = new Color[0];
        private List<int[]> m_subMeshes = new List<int[]> { new int[0] };
        private Bounds m_bounds;

        public Mesh()
        {
        }

        /// <summary>A copy of this mesh, as a MeshFilter makes for its own.</summary>
        internal Mesh Copy()
        {
            Mesh copy = new Mesh();
            copy.name = name;
            copy.m_vertices = (Vector3[])m_vertices.Clone();
            copy.m_uv = (Vector2[])m_uv.Clone();
            copy.m_colors = (Color[])m_colors.Clone();
            copy.m_subMeshes = m_subMeshes.ConvertAll(s => (int[])s.Clone());
            copy.m_bounds = m_bounds;
            return copy;
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])m_colors.Clone(); }
            set { m_colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        /// <summary>The triangles of every sub-mesh together; setting them makes one sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] subMesh in m_subMeshes)
                    all.AddRange(subMesh);
                return all.ToArray();
            }
            set
            {
                m_subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return m_subMeshes.Count; }
            set
            {
                while (m_subMeshes.Count < value)
                    m_subMeshes.Add(new int[0]);
                if (value >= 0 && m_subMeshes.Count > value)
                    m_subMeshes.RemoveRange(value, m_subMeshes.Count - value);
            }
        }

        public Bounds bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_uv = new Vector2[0];
            m_colors = new Color[0];
            m_subMeshes = new List<int[]> { new int[0] };
            m_bounds = new Bounds();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_vertices = inVertices.ToArray();
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Channels other than 0 are ignored here, whereas Unity keeps them as uv2 to uv8.
            if (channel == 0)
                m_uv = uvs.ToArray();
        }

        public void SetColors(List<Color> inColors)
        {
            m_colors = inColors.ToArray();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            // Grows the sub-mesh count to fit, and does not check indices against the vertex
            // count; Unity logs an error for either.
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            m_subMeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        /// <summary>Sets a sub-mesh's indices; the kind of primitive they make matters only to drawing, which there is none of.</summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            SetTriangles(indices, submesh);
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles.ToArray(), submesh);
        }

        /// <summary>The box around the vertices, in the mesh's space.</summary>
        internal void GetVertexBounds(out Vector3 min, out Vector3 max)
        {
            min = m_bounds.min;
            max = m_bounds.max;
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                m_bounds = new Bounds();
                return;
            }
            Vector3 min = m_vertices[0];
            Vector3 max = m_vertices[0];
            foreach (Vector3 v in m_vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Joins the given meshes (their chosen sub-mesh, moved by their matrix) into this one.</summary>
        private void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<int[]> subMeshes = new List<int[]>();
            List<int> merged = new List<int>();
            bool anyUvs = false;
            bool anyColors = false;
            foreach (CombineInstance instance in combine)
            {
                Mesh source = instance.mesh;
                if (source == null)
                    continue;
                int offset = vertices.Count;
                Matrix4x4 matrix = useMatrices ? instance.transform : Matrix4x4.identity;
                for (int i = 0; i < source.m_vertices.Length; i++)
                {
                    vertices.Add(matrix.MultiplyPoint3x4(source.m_vertices[i]));
                    uvs.Add(i < source.m_uv.Length ? source.m_uv[i] : Vector2.zero);
                    colors.Add(i < source.m_colors.Length ? source.m_colors[i] : Color.white);
                }
                anyUvs |= source.m_uv.Length > 0;
                anyColors |= source.m_colors.Length > 0;
                int subMesh = Mathf.Clamp(instance.subMeshIndex, 0, source.m_subMeshes.Count - 1);
                int[] indices = Array.ConvertAll(source.m_subMeshes[subMesh], index => index + offset);
                if (mergeSubMeshes)
                    merged.AddRange(indices);
                else
                    subMeshes.Add(indices);
            }
            m_vertices = vertices.ToArray();
            m_uv = anyUvs ? uvs.ToArray() : new Vector2[0];
            m_colors = anyColors ? colors.ToArray() : new Color[0];
            m_subMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subMeshes;
            if (m_subMeshes.Count == 0)
                m_subMeshes.Add(new int[0]);
            RecalculateBounds();
        }

        public void CombineMeshes(CombineInstance[] combine)
        {
            CombineMeshes(combine, true, true);
        }
    }
}
