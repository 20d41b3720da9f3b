/*
 * Sets a named state on each selected contraption state machine. The name is hashed once in
 * OnEnable, and Execute passes that hash with the context to SetStateMachineState. Selected
 * objects of other types are skipped, and the list is released afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;

namespace GameDesign
{
    [System.Serializable]
    public class GDActionSetContraptionStateMachineState : GDAction
    {
        [Tooltip("The contraption to affect")]
        [SerializeField]
        private GDObjectSelectorAny m_affectedObject;

        [Tooltip("The name of the state to set")]
        [SerializeField]
        private string m_state = string.Empty;

        /// <summary>
        /// Holds the hash of m_state, set in OnEnable. Execute relies on OnEnable having run first,
        /// and a name changed later is not rehashed.
        /// </summary>
        private int m_stateHash;

        public GDActionSetContraptionStateMachineState()
        {

        }

        public string State
        {
            get { return m_state; }
        }

        public override void OnEnable()
        {
            base.OnEnable();

            m_stateHash = HashUtils.HashString(m_state);
        }

        public override void Execute(ref GDContext context)
        {
            List<GDObject> objectsToToggle = context.SelectObjects(m_affectedObject);
            for (int i = 0; i < objectsToToggle.Count; i++)
            {
                // Each selected object is expected to be a contraption state machine; any other
                // type makes the cast null and is skipped.
                GDContraptionStateMachineObject contraptionStateMachine = objectsToToggle[i] as GDContraptionStateMachineObject;

                if (contraptionStateMachine != null)
                    contraptionStateMachine.SetStateMachineState(m_stateHash, ref context);
            }

            context.ReleaseSelectedObjects(objectsToToggle);
        }
    }
}
