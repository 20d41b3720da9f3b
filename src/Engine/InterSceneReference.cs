using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Engine
{
    /// <summary>
    /// A reference from an asset or one scene to a game object in another scene, which the engine
    /// cannot store directly: the scene's name and the object's path from its root, names joined
    /// by '/'. GetGameObject finds the object while that scene is loaded.
    /// </summary>
    [Serializable]
    public class InterSceneReference
    {
        [SerializeField]
        private string m_sceneName = string.Empty;

        [SerializeField]
        private string m_objectPath = string.Empty;

        /// <summary>
        /// Null when the scene is not loaded or holds no object at that path.
        /// </summary>
        public GameObject GetGameObject()
        {
            if (string.IsNullOrEmpty(m_sceneName) || string.IsNullOrEmpty(m_objectPath))
            {
                return null;
            }

            Scene scene = SceneManager.GetSceneByName(m_sceneName);
            if (!scene.IsValid() || !scene.isLoaded)
            {
                return null;
            }

            int separator = m_objectPath.IndexOf('/');
            string rootName = (separator < 0) ? m_objectPath : m_objectPath.Substring(0, separator);

            GameObject[] roots = scene.GetRootGameObjects();
            for (int i = 0; i < roots.Length; ++i)
            {
                if (roots[i].name != rootName)
                {
                    continue;
                }

                if (separator < 0)
                {
                    return roots[i];
                }

                Transform found = roots[i].transform.Find(m_objectPath.Substring(separator + 1));
                if (found != null)
                {
                    return found.gameObject;
                }
            }

            return null;
        }
    }
}
