/*
 * Removes one state from each object the selector picks, calling DeactivateState with the gameplay
 * removal mode and the configured remote affect mode. Objects that are not locally controlled are
 * skipped only when m_applyToRemoteObjects is false. The selected list goes back to the context
 * after the loop.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    [System.Serializable]
    public class GDActionRemoveState : GDAction
    {
        [Tooltip("The object(s) to remove the state of")]
        [SerializeField]
        private GDObjectSelectorAny m_affectedObject;

        [StateNameOnly]
        [SerializeField]
        [Tooltip("The state to remove")]
        GDState m_state = null;

        [Tooltip("Whether this action will be executed if the affected object is not locally controlled")]
        [SerializeField]
        bool m_applyToRemoteObjects = true;

        [EnumFlags]
        [SerializeField]
        [Tooltip("Selects how the state is applied (or not) if the source/target are local/remote")]
        GDRemoteAffectMode m_affectMode = GDConstants.DefaultRemoteAffectMode;

        //////////////////////////////////////////////////
        public override void Execute(ref GDContext context)
        {
            List<GDObject> objectsToDeactivateState = context.SelectObjects(m_affectedObject);
            for (int i = 0; i < objectsToDeactivateState.Count; i++)
            {
                GDObject gdObject = objectsToDeactivateState[i];
                // Locally controlled objects always pass this check; remote ones pass only when
                // the flag is true.
                if(m_applyToRemoteObjects || gdObject.IsLocallyControlled)
                {
                    gdObject.DeactivateState(m_state, GDRemoveStateMode.Gameplay, m_affectMode, ref context);
                }
            }

            context.ReleaseSelectedObjects(objectsToDeactivateState);
        }
    }
}
