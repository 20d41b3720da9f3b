// Stand-in for the engine's Material: a shader and the property values given to it. Plain: it keeps
// its colours, floats, vectors, matrices, textures and keywords by name and answers from them.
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
        private int m_renderQueue = -1;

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

        public Shader shader
        {
            get { return m_shader; }
            set { m_shader = value; }
        }

        public Color color
        {
            get { return GetColor(s_colorId); }
            set { SetColor(s_colorId, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(s_mainTexId); }
            set { SetTexture(s_mainTexId, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return m_properties.GetTextureOffset(s_mainTexId); }
            set { m_properties.SetTextureOffset(s_mainTexId, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return m_properties.GetTextureScale(s_mainTexId); }
            set { m_properties.SetTextureScale(s_mainTexId, value); }
        }

        /// <summary>The material's own queue if set, else its shader's.</summary>
        public int renderQueue
        {
            get { return m_renderQueue >= 0 || m_shader == null ? m_renderQueue : m_shader.renderQueue; }
            set { m_renderQueue = value; }
        }

        /// <summary>A shader here has one pass.</summary>
        public int passCount
        {
            get { return 1; }
        }

        public string[] shaderKeywords
        {
            get { return new List<string>(m_keywords).ToArray(); }
            set
            {
                m_keywords.Clear();
                if (value != null)
                    m_keywords.UnionWith(value);
            }
        }

        public bool enableInstancing { get; set; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_properties.CopyFrom(mat.m_properties);
            m_keywords.Clear();
            m_keywords.UnionWith(mat.m_keywords);
            m_renderQueue = mat.m_renderQueue;
            m_tags.Clear();
            foreach (KeyValuePair<string, string> tag in mat.m_tags)
                m_tags[tag.Key] = tag.Value;
        }

        public bool HasProperty(string name) { return m_properties.Has(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_properties.Has(nameID); }

        public void SetFloat(string name, float value) { m_properties.SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_properties.SetFloat(nameID, value); }
        public float GetFloat(string name) { return m_properties.GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_properties.GetFloat(nameID); }

        public void SetInt(string name, int value) { m_properties.SetFloat(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { m_properties.SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)m_properties.GetFloat(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return (int)m_properties.GetFloat(nameID); }

        public void SetColor(string name, Color value) { m_properties.SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_properties.SetColor(nameID, value); }
        public Color GetColor(string name) { return m_properties.GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_properties.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { m_properties.SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_properties.SetVector(nameID, value); }
        public Vector4 GetVector(string name) { return m_properties.GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_properties.GetVector(nameID); }

        public void SetMatrix(string name, Matrix4x4 value) { m_properties.SetMatrix(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_properties.SetMatrix(nameID, value); }
        public Matrix4x4 GetMatrix(string name) { return m_properties.GetMatrix(Shader.PropertyToID(name)); }
        public Matrix4x4 GetMatrix(int nameID) { return m_properties.GetMatrix(nameID); }

        public void SetTexture(string name, Texture value) { m_properties.SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_properties.SetTexture(nameID, value); }
        public Texture GetTexture(string name) { return m_properties.GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_properties.GetTexture(nameID); }

        public void SetTextureOffset(string name, Vector2 value) { m_properties.SetTextureOffset(Shader.PropertyToID(name), value); }
        public Vector2 GetTextureOffset(string name) { return m_properties.GetTextureOffset(Shader.PropertyToID(name)); }
        public void SetTextureScale(string name, Vector2 value) { m_properties.SetTextureScale(Shader.PropertyToID(name), value); }
        public Vector2 GetTextureScale(string name) { return m_properties.GetTextureScale(Shader.PropertyToID(name)); }

        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }

        public void SetOverrideTag(string tag, string val)
        {
            if (string.IsNullOrEmpty(val))
                m_tags.Remove(tag);
            else
                m_tags[tag] = val;
        }

        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            string value;
            return m_tags.TryGetValue(tag, out value) ? value : defaultValue;
        }

        public string GetTag(string tag, bool searchFallbacks)
        {
            return GetTag(tag, searchFallbacks, string.Empty);
        }

        /// <summary>Makes this material's pass the one that GL and DrawMeshNow draw with; true if the pass exists.</summary>
        public bool SetPass(int pass)
        {
            if (pass < 0 || pass >= passCount)
                return false;
            Graphics.s_activeMaterial = this;
            return true;
        }
    }
}
