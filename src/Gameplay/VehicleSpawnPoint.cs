/*
 * Wraps its GameObject's transform for spawning. ExecuteInEditMode makes Awake build the wrapper
 * in the editor too.
 */
using UnityEngine;
using Engine;

namespace Gameplay
{
    [ExecuteInEditMode]
    public class VehicleSpawnPoint : MonoBehaviour
    {
        private Engine.GenericTransform m_genericTransform;

        public Engine.GenericTransform SpawnTransform
        {
            // Null until Awake has run.
            get { return m_genericTransform; }
        }

        void Awake()
        {
            m_genericTransform = new Engine.GenericTransform(gameObject.transform);
        }
    }
}
