/*
 * Settings for a timed state that fades its owner by its distance from the local viewpoint
 * vehicle. Each activation gets a GDStateInvisibilityInstance, which reads these values through
 * the getters on every update.
 */
using UnityEngine;

using Engine;

namespace GameDesign
{
    public class GDStateInvisibility : GDStateTimed
    {
        [SerializeField] private float m_minEnemyOpacity = 0.0f;
        [SerializeField] private float m_minAllyOpacity = 0.5f;
        [SerializeField] private float m_maxAllyOpacity = 1.0f;
        [SerializeField] private float m_maxEnemyOpacity = 1.0f;

        /// <summary>
        /// Opacity is at its maximum at or inside m_maxOpacityDistance and at its minimum at or
        /// beyond m_minOpacityDistance, so the Min distance is the larger one; between them it is
        /// blended linearly.
        /// </summary>
        [SerializeField] private float m_maxOpacityDistance = 15.0f;
        [SerializeField] private float m_minOpacityDistance = 30.0f;

        /// <summary>
        /// At or below this alpha the instance marks its owner untargettable.
        /// </summary>
        [SerializeField] private float m_targettabilityOpacityThreshold = 0.5f;

        public float MinAllyOpacity
        {
            get { return m_minAllyOpacity; }
        }

        public float MaxAllyOpacity
        {
            get { return m_maxAllyOpacity; }
        }

        public float MinEnemyOpacity
        {
            get { return m_minEnemyOpacity; }
        }

        public float MaxEnemyOpacity
        {
            get { return m_maxEnemyOpacity; }
        }

        public float MaxOpacityDistance
        {
            get { return m_maxOpacityDistance; }
        }

        public float MinOpacityDistance
        {
            get { return m_minOpacityDistance; }
        }

        public float TargettabilityOpacityThreshold
        {
            get { return m_targettabilityOpacityThreshold; }
        }

        // ========= GDState =========
        public override GDStateInstance CreateInstance(GDObject owner)
        {
            return new GDStateInvisibilityInstance(this, owner);
        }
    }
}
