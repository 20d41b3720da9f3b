/*
 * Serializable pairing of a prefab with the number of instances to pool.
 */
using UnityEngine;
using System;

namespace GameDesign
{
    [Serializable]
    public struct GDDeployablePool
    {
        public GameObject Prefab;
        public int        InstanceCount;
    }
}
