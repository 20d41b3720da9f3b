/*
 * Sets a status, by default Destroyed, on each selected object through SetStatus, passing the
 * change type, the remote affect mode and the context. Remote objects are skipped only when
 * m_applyToRemoteObjects is false. The selected list goes back to the context afterwards.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameDesign
{
    public class GDActionSetStatus : GDAction
    {
        /// <summary>
        /// Keeps values that assets saved under the old field name m_objectToDestroy.
        /// </summary>
        [FormerlySerializedAs("m_objectToDestroy")]
        [Tooltip("The object to change")]
        [SerializeField]
        GDObjectSelectorAny m_object;

        [Tooltip("The type of status change")]
        [SerializeField]
        GDStatusChangeType m_statusChangeType = GDStatusChangeType.Undefined;

        [Tooltip("The status to set the object to")]
        [SerializeField]
        GDObjectStatus m_status = GDObjectStatus.Destroyed;

        [Tooltip("Whether this action will be executed if the affected object is not locally controlled")]
        [SerializeField]
        bool m_applyToRemoteObjects = true;

        [Tooltip("Selects how the state is applied (or not) if the source/target are local/remote")]
        [EnumFlags]
        [SerializeField]
        protected GDRemoteAffectMode m_affectMode = GDConstants.DefaultRemoteAffectMode;

        //////////////////////////////////////////////////
        public override void Execute(ref GDContext context)
        {
            List<GDObject> objectsToSetStatus = context.SelectObjects(m_object);
            for (int i = 0; i < objectsToSetStatus.Count; i++)
            {
                GDObject gdObject = objectsToSetStatus[i];
                // Locally controlled objects always pass this check.
                if(m_applyToRemoteObjects || gdObject.IsLocallyControlled)
                {
                    gdObject.SetStatus(m_status, m_statusChangeType, m_affectMode, ref context);
                }
            }

            context.ReleaseSelectedObjects(objectsToSetStatus);
        }
    }
}
