/*
 * Target side of a linked pair. It records the aggressor that applied it as its master, runs the
 * asset's Tick actions with that master as aggressor, and removes itself once the master is
 * missing or invalid. When a refresh names a different master, or on deactivation not carried by
 * the master, it removes the master state from the master.
 */
using UnityEngine;

using Engine;


namespace GameDesign
{
    public class GDStateLinkedSlaveInstance : GDStateInstance
    {
        private GDStateLinkedSlave m_stateAsset;
        private GDObject m_master = null;

        public GDStateLinkedSlaveInstance(GDState state, GDObject owner)
            : base(state, owner)
        {
            m_stateAsset = state as GDStateLinkedSlave;
        }

        /// <summary>
        /// Checked by the master side right after activation to confirm that the link points back
        /// to it.
        /// </summary>
        public GDObject Master
        {
            get { return m_master; }
        }

        // ========= GDStateInstance =========
        protected override void OnActivate(ref GDContext context)
        {
            base.OnActivate(ref context);

            m_master = context.CurrentAggressor;

            if (m_master == null || m_master.IsValid == false)
            {
                GDContext removeContext = m_owner.Context;
                m_owner.DeactivateState(m_state, GDRemoveStateMode.Clear, GDRemoteAffectMode.LocalAffectsLocal, ref removeContext);
            }
        }

        protected override void OnRefresh(ref GDContext context)
        {
            base.OnRefresh(ref context);

            GDObject newMaster = context.CurrentAggressor;
            // Only LocalAffectsLocal and RemoteAffectsLocal are passed here, unlike the master
            // side, which uses all four modes.
            if (newMaster != null && newMaster != m_master)
            {
                if (m_master != null)
                {
                    m_master.DeactivateState(m_stateAsset.MasterState, GDRemoveStateMode.Gameplay, GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal, ref context);
                }

                m_master = newMaster;
            }
        }

        protected override void OnTick()
        {
            if (m_master == null || m_master.IsValid == false)
            {
                GDContext removeContext = m_owner.Context;
                m_owner.DeactivateState(m_state, GDRemoveStateMode.Clear, GDRemoteAffectMode.LocalAffectsLocal, ref removeContext);
            }
            else
            {
                GDContext tickContext = m_owner.Context;
                tickContext.CurrentAggressor = m_master;
                m_state.Tick.Execute(ref tickContext);
            }
        }

        protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
        {
            // Skipped when the removal's context already names the master as aggressor, so a
            // removal carried by the master does not deactivate the master again.
            if (m_master != null && context.CurrentAggressor != m_master)
            {
                m_master.DeactivateState(m_stateAsset.MasterState, GDRemoveStateMode.Gameplay, GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal, ref context);
            }

            base.OnDeactivate(removeMode, ref context);
        }
    }
}
