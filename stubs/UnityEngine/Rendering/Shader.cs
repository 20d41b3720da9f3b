// Stand-in for the engine's Shader: a named shader asset. Plain: there is no GPU, so a shader is
// a name that materials point at; Find gives the shader of that name (a blank one, as the built
// game holds them), property names get stable ids, and global properties and keywords are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly List<string> s_propertyNames = new List<string>();
        internal static readonly MaterialProperties s_globals = new MaterialProperties();
        private static readonly HashSet<string> s_globalKeywords = new HashSet<string>();

        private Shader(string name)
        {
            this.name = name;
        }

        public bool isSupported
        {
            get { return true; }
        }

        public int maximumLOD { get; set; } = -1;

        public int renderQueue { get; set; } = 2000;

        public static int globalMaximumLOD { get; set; } = -1;

        /// <summary>The shader of that name, made blank on first use; null for no name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            Shader shader;
            if (!s_shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                s_shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>A stable id for a property name, the same for every call with that name.</summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!s_propertyIds.TryGetValue(name, out id))
            {
                id = s_propertyNames.Count;
                s_propertyNames.Add(name);
                s_propertyIds[name] = id;
            }
            return id;
        }

        internal static string IdToName(int id)
        {
            return id >= 0 && id < s_propertyNames.Count ? s_propertyNames[id] : null;
        }

        public static void SetGlobalFloat(string name, float value) { s_globals.SetFloat(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { s_globals.SetFloat(nameID, value); }
        public static float GetGlobalFloat(string name) { return s_globals.GetFloat(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return s_globals.GetFloat(nameID); }
        public static void SetGlobalInt(string name, int value) { s_globals.SetFloat(PropertyToID(name), value); }
        public static void SetGlobalInt(int nameID, int value) { s_globals.SetFloat(nameID, value); }
        public static int GetGlobalInt(string name) { return (int)s_globals.GetFloat(PropertyToID(name)); }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals.SetVector(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_globals.SetVector(nameID, value); }
        public static Vector4 GetGlobalVector(string name) { return s_globals.GetVector(PropertyToID(name)); }
        public static Vector4 GetGlobalVector(int nameID) { return s_globals.GetVector(nameID); }
        public static void SetGlobalColor(string name, Color value) { s_globals.SetColor(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { s_globals.SetColor(nameID, value); }
        public static Color GetGlobalColor(string name) { return s_globals.GetColor(PropertyToID(name)); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_globals.SetMatrix(PropertyToID(name), value); }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { s_globals.SetMatrix(nameID, value); }
        public static Matrix4x4 GetGlobalMatrix(string name) { return s_globals.GetMatrix(PropertyToID(name)); }
        public static void SetGlobalTexture(string name, Texture value) { s_globals.SetTexture(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { s_globals.SetTexture(nameID, value); }
        public static Texture GetGlobalTexture(string name) { return s_globals.GetTexture(PropertyToID(name)); }
        public static Texture GetGlobalTexture(int nameID) { return s_globals.GetTexture(nameID); }

        public static void EnableKeyword(string keyword) { s_globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_globalKeywords.Contains(keyword); }
    }
}
