// Stand-in helper for the engine's shader properties: the values of a Material (or of the global
// shader state), kept by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class MaterialProperties
    {
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector4> m_vectors = new Dictionary<int, Vector4>();
        private readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Matrix4x4> m_matrices = new Dictionary<int, Matrix4x4>();
        private readonly Dictionary<int, Texture> m_textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Vector2> m_textureOffsets = new Dictionary<int, Vector2>();
        public void CopyFrom(MaterialProperties other)
        {
            Copy(other.m_floats, m_floats);
            Copy(other.m_vectors, m_vectors);
            Copy(other.m_colors, m_colors);
            Copy(other.m_matrices, m_matrices);
            Copy(other.m_textures, m_textures);
            Copy(other.m_textureOffsets, m_textureOffsets);
        }

        private static void Copy<T>(Dictionary<int, T> from, Dictionary<int, T> to)
        {
            to.Clear();
            foreach (KeyValuePair<int, T> pair in from)
                to[pair.Key] = pair.Value;
        }

        public void SetFloat(int id, float value) { m_floats[id] = value; }

        // A colour and a vector are the same four numbers to a shader: each answers for the other.
        public void SetVector(int id, Vector4 value)
        {
            m_vectors[id] = value;
            m_colors[id] = new Color(value.x, value.y, value.z, value.w);
        }

        public void SetColor(int id, Color value)
        {
            m_colors[id] = value;
            m_vectors[id] = new Vector4(value.r, value.g, value.b, value.a);
        }

        public Color GetColor(int id)
        {
            Color value;
            return m_colors.TryGetValue(id, out value) ? value : new Color(0.0f, 0.0f, 0.0f, 0.0f);
        }

        public void SetMatrix(int id, Matrix4x4 value) { m_matrices[id] = value; }

        public void SetTexture(int id, Texture value) { m_textures[id] = value; }

        public Texture GetTexture(int id)
        {
            Texture value;
            return m_textures.TryGetValue(id, out value) ? value : null;
        }

        public void SetTextureOffset(int id, Vector2 value) { m_textureOffsets[id] = value; }

        public Vector2 GetTextureOffset(int id)
        {
            Vector2 value;
            return m_textureOffsets.TryGetValue(id, out value) ? value : Vector2.zero;
        }
    }
}
