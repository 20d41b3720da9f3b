/*
 * Defines two serializable wrappers, each holding one path string that is filled from serialized
 * data and exposed read-only through Path. AssetPath_Image and AssetPath have the same shape and
 * differ only in type. Neither checks or changes the stored string.
 */
using UnityEngine;

namespace Engine
{
    [System.Serializable]
    public class AssetPath_Image
    {
        #region Private Fields

        [SerializeField]
        private string m_path;

        #endregion Private Fields

        #region Public Properties

        public string Path
        {
            get { return m_path;}
        }

        #endregion Public Properties
    }

    [System.Serializable]
    public class AssetPath
    {
        #region Private Fields

        [SerializeField]
        private string m_path;

        #endregion Private Fields

        #region Public Properties

        public string Path
        {
            get { return m_path;}
        }

        #endregion Public Properties
    }
}
