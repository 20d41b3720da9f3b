/*
 * A mobile contraption object whose public fields hold boost speed, duration, gravity and
 * correction tunings. BoostObject runs the contraption's enter trigger with the given object set
 * as the current aggressor.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    [ExecuteInEditMode]
    public class GDBoostPad : GDContraptionSimpleObject
    {
        public float TargetSpeed                = 75.0f;
        public float Duration                   = 0.5f;

        public bool  UseGravity                 = true;

        public float MaxOrientationError        = 0.1f;
        public float AngVelCorrectionStrength   = 12.0f;
        public float OrientationCorrectionStrength = 0.75f;

        public float MaxPositionError           = 1.0f;
        public float PositionCorrectionStrength = 0.333f;
        public float VelocityCorrectionStrength = 0.5f;

        public override bool IsMobile { get { return true; } }

        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null;
        }

        public void BoostObject(GDObject obj)
        {
            // Apply this boost to the given object.
            GDContext context = m_context;
            context.CurrentAggressor = obj;

            // Reuses the enter trigger, so a boost acts as if the object had entered the pad.
            Contraption.EnterTrigger.Execute(ref context);
        }
    }
}
