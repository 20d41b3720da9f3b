/*
 * Selects objects through the configured selector and gives each one the destroyed status with the
 * configured change type, skipping remotely controlled objects unless remote objects are allowed;
 * the selection is handed back to the context at the end.
 */
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Instantly destroys an object (applies the destroyed status).
    /// </summary>
	public class GDActionDestroyObject : GDAction
	{
        [Tooltip("The object to instantly destroy")]
        [SerializeField]
        private GDObjectSelectorAny m_objectToDestroy;

        [SerializeField]
        [Tooltip("The type of destruction. Different types react differently to immunities, and can trigger different VFX.")]
        private GDStatusChangeType m_statusChangeType = GDStatusChangeType.InstantKill;

        /// <summary>
        /// When false, only objects whose IsLocallyControlled is true are destroyed, and remote
        /// ones are left untouched.
        /// </summary>
        [SerializeField]
        private bool m_applyToRemoteObjects = true;

		public override void Execute(ref GDContext context)
        {
            var objects = context.SelectObjects(m_objectToDestroy);
            for (int i = 0; i < objects.Count; ++i)
            {
                // Entries that are not GDObject instances give null here and are skipped.
                GDObject destroyObject = objects[i] as GDObject;
                if (destroyObject != null)
                {
                    if (m_applyToRemoteObjects || destroyObject.IsLocallyControlled)
                        objects[i].SetStatus(GDObjectStatus.Destroyed, m_statusChangeType, ref context);
                }
            }

            // Pairs with the SelectObjects call at the top of Execute.
            context.ReleaseSelectedObjects(objects);
		}
	}
}
