/*
 * Defines a serializable wrapper around a reference name string, read-only from code, and a
 * serializable ExtendedArray of these wrappers that is created with an initial size.
 */
using UnityEngine;

namespace Engine
{
    [System.Serializable]
    public class AssetReference
    {
        #region Private Fields

        [SerializeField]
        private string m_referenceName;

        #endregion Private Fields

        #region Public Properties

        public string ReferenceName
        {
            get { return m_referenceName;}
        }

        #endregion Public Properties
    }

    [System.Serializable]
    public class AssetReferenceArray : ExtendedArray<AssetReference>
    {
        #region Public Constructors

        /// <summary>
        /// The size is passed straight to the ExtendedArray base constructor.
        /// </summary>
        public AssetReferenceArray( int size ) : base( size )
        {
        }

        #endregion Public Constructors
    }
}
