/*
 * Checks whether a selected contraption's state machine is in a named state by comparing hashes of
 * state names, not the strings themselves.
 */
using UnityEngine;
using Engine;


namespace GameDesign
{
    [System.Serializable]
    public class GDConditionContraptionStateMachineState : GDCondition
    {
        [SerializeField]
        [Tooltip( "The contraption to affect" )]
        private GDObjectSelectorSingle m_affectedObject;
        [SerializeField]
        [Tooltip( "The name of the state to check" )]
        private string m_state = string.Empty;

        private int m_stateHash;

        public override void OnEnable()
        {
            base.OnEnable();

            // The hash is computed only here, so a change to m_state takes effect the next time
            // OnEnable runs.
            m_stateHash = HashUtils.HashString( m_state );
        }

        public override bool IsFulfilledInternal( ref GDContext context )
        {
            GDObject obj = context.SelectObject( m_affectedObject );
            GDContraptionStateMachineObject stateMachine = ( obj as GDContraptionStateMachineObject );
            // Objects that are missing, or are not a GDContraptionStateMachineObject, fail the
            // check.
            return ( stateMachine != null && stateMachine.GetStateMachineStateNameHash() == m_stateHash );
        }
    }
}
