// Stand-in for the engine's Material: a shader and the property values given to it. Plain: it keeps
// its colours, floats, vectors, matrices, textures and keywords by name, and answers its colours
// from them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int s_colorId = Shader.PropertyToID("_Color");
        private static readonly int s_mainTexId = Shader.PropertyToID("_MainTex");

        internal readonly MaterialProperties m_properties = new MaterialProperties();
        private readonly HashSet<string> m_keywords = new HashSet<string>();
        private readonly Dictionary<string, string> m_tags = new Dictionary<string, string>();
        private Shader m_shader;

        public Material(Shader shader)
        {
            m_shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            m_shader = source.m_shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Color color
        {
            get { return GetColor(s_colorId); }
            set { SetColor(s_colorId, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return m_properties.GetTextureOffset(s_mainTexId); }
            set { m_properties.SetTextureOffset(s_mainTexId, value); }
        }

        /// <summary>
        /// Starts at 0 here, whereas Unity answers the shader's own queue until one is set.
        /// </summary>
        public int renderQueue { get; set; }

        private void CopyPropertiesFromMaterial(Material mat)
        {
            m_properties.CopyFrom(mat.m_properties);
            m_keywords.Clear();
            m_keywords.UnionWith(mat.m_keywords);
            renderQueue = mat.renderQueue;
            m_tags.Clear();
            foreach (KeyValuePair<string, string> tag in mat.m_tags)
                m_tags[tag.Key] = tag.Value;
        }

        public void SetFloat(string name, float value) { m_properties.SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_properties.SetFloat(nameID, value); }
        public void SetInt(string name, int value) { m_properties.SetFloat(Shader.PropertyToID(name), value); }
        public void SetColor(string name, Color value) { m_properties.SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_properties.SetColor(nameID, value); }
        public Color GetColor(int nameID) { return m_properties.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { m_properties.SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_properties.SetVector(nameID, value); }
        public void SetMatrix(string name, Matrix4x4 value) { m_properties.SetMatrix(Shader.PropertyToID(name), value); }
        public void SetTexture(string name, Texture value) { m_properties.SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_properties.SetTexture(nameID, value); }
        public void SetTextureOffset(string name, Vector2 value) { m_properties.SetTextureOffset(Shader.PropertyToID(name), value); }
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public void SetOverrideTag(string tag, string val)
        {
            if (string.IsNullOrEmpty(val))
                m_tags.Remove(tag);
            else
                m_tags[tag] = val;
        }

        /// <summary>True if the pass exists: a shader here has one pass. There is nothing to draw with it.</summary>
        public bool SetPass(int pass)
        {
            return pass == 0;
        }
    }
}
