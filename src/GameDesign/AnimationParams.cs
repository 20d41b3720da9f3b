/*
 * Tuning for correcting a replicated vehicle's orientation and position: error limits, correction
 * strengths, a smoothing limit, the replication data and two springs.
 */
using UnityEngine;

namespace GameDesign
{
    public struct AnimationParams
    {
        public float maxOrientationError;
        public float angVelCorrectionStrength;
        public float orientationCorrectionStrength;
        public float maxPositionError;
        public float positionCorrectionStrength;
        public float velocityCorrectionStrength;
        public float positionSmoothingLimit;
        public VehicleReplicationData m_replicationData;

        public SpringParams positionSpring;
        public SpringParams velocitySpring;

        /// <summary>
        /// Strength and damping for one spring; positionSpring and velocitySpring each hold one.
        /// </summary>
        public struct SpringParams
        {
            public float SpringStrength;
            public float SpringDamping;
        }
    }
}
