/*
 * Groups several conditions into one by handing the context to the array's AreFulfilled. Debug
 * drawing goes to the contained conditions after this condition's own.
 */
using UnityEngine;
using Engine;


namespace GameDesign
{
    public class GDConditionComposite : GDCondition
    {
        [ExtendedArrayColour( 0xFFF8CC )]
        [SerializeField]
        [Tooltip( "The conditions to check for this condition to be valid" )]
        private GDConditionArray m_conditions = new GDConditionArray( 2 );

        public override bool IsFulfilledInternal( ref GDContext context )
        {
            return m_conditions.AreFulfilled( ref context );
        }

        public override void DebugDraw( ref GDContext context )
        {
            base.DebugDraw( ref context );

            // Runs after the base call, so the children's debug output follows this condition's.
            m_conditions.DebugDraw( ref context );
        }
    }
}
