/*
 * Asks one selected object whether it can change to a configured status by a configured change
 * type, leaving the decision to the object's CanChangeStatusTo.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDConditionCanSetObjectStatus : GDCondition
    {
        [SerializeField]
        [Tooltip( "The object of which we want to test the type" )]
        private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;
        [SerializeField]
        [Tooltip( "The status that need to be set" )]
        protected GDObjectStatus m_status = GDObjectStatus.Active;
        [SerializeField]
        protected GDStatusChangeType m_changeType;

        public override bool IsFulfilledInternal( ref GDContext context )
        {
            GDObject obj = context.SelectObject( m_objectToTest );
            if ( obj != null )
            {
                return obj.CanChangeStatusTo( m_status, m_changeType, ref context );
            }

            // When the selector finds no object, the condition fails instead of raising an error.
            return false;
        }
    }
}
