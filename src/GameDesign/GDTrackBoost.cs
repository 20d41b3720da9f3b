/*
 * A track boost contraption that holds public duration and correction tunings and caches an
 * Animator for callers of GetAnimator.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDTrackBoost : GDContraptionSimpleObject
	{
        public float DurationMulitplier = 1.0f;

        public float MaxOrientationError        = 0.1f;
        public float AngVelCorrectionStrength   = 12.0f;
        public float OrientationCorrectionStrength = 0.75f;

        public float MaxPositionError           = 1.0f;
        public float PositionCorrectionStrength = 0.333f;
        public float VelocityCorrectionStrength = 0.5f;

        private Animator m_animator;

        public override void Initialise()
        {
            base.Initialise();

            // GetComponentInChildren also checks this object itself. If nothing is found, the
            // field stays null and GetAnimator returns null.
            m_animator = GetComponentInChildren<Animator>();
        }

        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null;
        }

        public Animator GetAnimator()
        {
            return m_animator;
        }
	}
}
