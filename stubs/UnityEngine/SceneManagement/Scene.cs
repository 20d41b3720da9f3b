// Stand-in for the engine's Scene: a handle on a loaded (or once loaded) scene and its root objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>What the stand-in keeps of one scene.</summary>
    internal sealed class SceneData
    {
        public string m_name;
        public int m_buildIndex;
        public bool m_isLoaded;
        public int m_handle;
        public readonly List<GameObject> m_roots = new List<GameObject>();
    }

    public partial struct Scene
    {
        private readonly SceneData m_data;

        internal Scene(SceneData data)
        {
            m_data = data;
        }

        internal SceneData Data
        {
            get { return m_data; }
        }

        public int handle
        {
            get { return m_data == null ? 0 : m_data.m_handle; }
        }

        public string name
        {
            get { return m_data == null ? null : m_data.m_name; }
        }

        public int buildIndex
        {
            get { return m_data == null ? -1 : m_data.m_buildIndex; }
        }

        public bool isLoaded
        {
            get { return m_data != null && m_data.m_isLoaded; }
        }

        public bool IsValid()
        {
            return m_data != null && m_data.m_isLoaded;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            GetRootGameObjects(roots);
            return roots.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            // There is no check that the scene is loaded here; Unity throws an ArgumentException
            // for a scene that is not.
            if (m_data != null)
                rootGameObjects.AddRange(m_data.m_roots);
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).m_data == m_data;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }
}
