/*
 * Keeps a one-to-one link from this owner to a target. On activation, or when a refresh brings a
 * new target, it puts the paired slave state on that target. It then checks that the slave
 * recorded this owner as its master, and removes itself if not. Each tick runs the asset's Tick
 * actions against the slave, and the state removes itself once the slave is gone or invalid.
 * Deactivation also removes the slave state from the slave.
 */
using UnityEngine;

using Engine;


namespace GameDesign
{
    public class GDStateLinkedMasterInstance : GDStateInstance
    {
        private GDStateLinkedMaster m_stateAsset;
        private GDObject m_slave;

        public GDStateLinkedMasterInstance(GDState state, GDObject owner)
            : base(state, owner)
        {
            m_stateAsset = state as GDStateLinkedMaster;
        }

        // ========= GDStateInstance =========
        protected override void OnActivate(ref GDContext context)
        {
            base.OnActivate(ref context);

            // The slave is the context's current target; a null or invalid target ends this state
            // at once with Clear.
            m_slave = context.CurrentTarget;

            if (m_slave == null || m_slave.IsValid == false)
            {
                GDContext removeContext = m_owner.Context;
                m_owner.DeactivateState(m_state, GDRemoveStateMode.Clear, GDRemoteAffectMode.LocalAffectsLocal, ref removeContext);
            }
            else
            {
                ApplySlaveState(ref context);
            }
        }

        protected override void OnRefresh(ref GDContext context)
        {
            base.OnRefresh(ref context);

            GDObject newSlave = context.CurrentTarget;
            // A null target or the same target leaves the link as it is; otherwise the old slave's
            // state is removed before the new one is linked.
            if (newSlave != null && newSlave != m_slave)
            {
                if (m_slave != null)
                {
                    m_slave.DeactivateState(m_stateAsset.SlaveState, GDRemoveStateMode.Gameplay, GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal | GDRemoteAffectMode.LocalAffectsRemote | GDRemoteAffectMode.RemoteAffectsRemote, ref context);
                }

                m_slave = newSlave;
                ApplySlaveState(ref context);
            }
        }

        protected override void OnTick()
        {
            if (m_slave == null || m_slave.IsValid == false)
            {
                GDContext removeContext = m_owner.Context;
                m_owner.DeactivateState(m_state, GDRemoveStateMode.Clear, GDRemoteAffectMode.LocalAffectsLocal, ref removeContext);
            }
            else
            {
                GDContext tickContext = m_owner.Context;
                // Tick actions get a context built from the owner's own context, with the slave as
                // target and the last aggressor as aggressor.
                tickContext.CurrentAggressor = LastAggressor;
                tickContext.CurrentTarget = m_slave;
                m_state.Tick.Execute(ref tickContext);
            }
        }

        protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
        {
            // Removes the slave state, in all four remote affect modes, before the base
            // deactivation runs.
            if (m_slave != null)
            {
                m_slave.DeactivateState(m_stateAsset.SlaveState, GDRemoveStateMode.Gameplay, GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal | GDRemoteAffectMode.LocalAffectsRemote | GDRemoteAffectMode.RemoteAffectsRemote, ref context);
            }

            base.OnDeactivate(removeMode, ref context);
        }

        private void ApplySlaveState(ref GDContext context)
        {
            GDRemoteAffectMode remoteMode = GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal | GDRemoteAffectMode.LocalAffectsRemote | GDRemoteAffectMode.RemoteAffectsRemote;
            // The slave instance's OnActivate takes its master from context.CurrentAggressor, so
            // this context must name this owner as aggressor for the check below to pass.
            m_slave.ActivateState(m_stateAsset.SlaveState, remoteMode, ref context, null, null);

            bool success = false;
            GDStatesComponent statesComponent = m_slave.GetGameplayComponent<GDStatesComponent>();
            if (statesComponent != null)
            {
                GDStateLinkedSlaveInstance slaveInstance = statesComponent.GetStateInstance(m_stateAsset.SlaveState) as GDStateLinkedSlaveInstance;
                // Success needs a slave instance on the target that points back to this owner. A
                // different master, or a target without a GDStatesComponent, ends this state with
                // Clear.
                if (slaveInstance != null && slaveInstance.Master == m_owner)
                {
                    success = true;
                }
            }

            if (!success)
            {
                GDContext removeContext = m_owner.Context;
                m_owner.DeactivateState(m_state, GDRemoveStateMode.Clear, GDRemoteAffectMode.LocalAffectsLocal, ref removeContext);
            }
        }
    }
}
