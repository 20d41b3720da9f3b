/*
 * Removes states of the configured type, by default removable debuffs, from each selected object
 * through DeactivateStateType with the gameplay removal mode and the remote affect mode. Locally
 * controlled objects are always handled; remote ones are handled only when m_applyToRemoteObjects
 * is true. The selected list goes back to the context afterwards.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    [System.Serializable]
    public class GDActionRemoveStateType : GDAction
    {
        [Tooltip("The object(s) to remove the states form")]
        [SerializeField]
        private GDObjectSelectorAny m_affectedObject;

        [Tooltip("The type of state to remove")]
        [SerializeField]
        GDStateType m_stateType = GDStateType.RemovableDebuff;

        [Tooltip("Whether this action will be executed if the affected object is not locally controlled")]
        [SerializeField]
        bool m_applyToRemoteObjects = true;

        [SerializeField]
        [Tooltip("Selects how the state is applied (or not) if the source/target are local/remote")]
        [EnumFlags]
        GDRemoteAffectMode m_affectMode = GDConstants.DefaultRemoteAffectMode;

        //////////////////////////////////////////////////
        public override void Execute(ref GDContext context)
        {
            List<GDObject> objectsToDeactivateState = context.SelectObjects(m_affectedObject);
            for (int i = 0; i < objectsToDeactivateState.Count; i++)
            {
                GDObject gdObject = objectsToDeactivateState[i];

                // With the flag false, this acts on locally controlled objects alone.
                if(m_applyToRemoteObjects || gdObject.IsLocallyControlled)
                {
                    gdObject.DeactivateStateType(m_stateType, GDRemoveStateMode.Gameplay, m_affectMode, ref context);
                }
            }

            context.ReleaseSelectedObjects(objectsToDeactivateState);
        }
    }
}
