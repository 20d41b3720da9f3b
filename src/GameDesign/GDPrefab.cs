using System;
using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// A prefab to create, with the transform to place it at under its parent.
    /// </summary>
    [Serializable]
    public class GDPrefab
    {
        [SerializeField]
        private GameObject m_prefab;

        [SerializeField]
        private GenericTransform m_transform = GenericTransform.Identity;

        public GameObject Prefab
        {
            get { return m_prefab; }
        }

        public GenericTransform Transform
        {
            get { return m_transform; }
        }
    }
}
