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
                id = s_propertyIds.Count;
                s_propertyIds[name] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(int nameID, float value) { s_globals.SetFloat(nameID, value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_globals.SetVector(nameID, value); }
        public static void SetGlobalTexture(int nameID, Texture value) { s_globals.SetTexture(nameID, value); }
        public static Texture GetGlobalTexture(int nameID) { return s_globals.GetTexture(nameID); }

        public static void EnableKeyword(string keyword) { s_globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_globalKeywords.Remove(keyword); }
    }
}
