/*
 * Runs a contraption asset's event lists for collision, trigger enter, stay and exit, and tick,
 * but only while its own Active state is set. That state follows the object's status through
 * OnStatusChanged. Leaving Active runs Deactivate and then ExitTrigger for each intersecting
 * object; entering Active runs Activate and then EnterTrigger for each. Initialise sets the status
 * to Inactive, and OnBecomeValid switches to Active when m_startActive is set.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDContraptionSimpleObject : GDContraptionObject
    {
	    #region Types
	    
	    /// <summary>
	    /// Internal flag that gates every event list. It is kept in step with the object status so
	    /// that Activate and Deactivate run once per change.
	    /// </summary>
	    public enum EState
	    {
		    Active,
		    Inactive,
	    }
	    
        public GDContraptionSimple Contraption { get { return m_contraptionAsset; } }
        public GDContraptionSimpleObject.EState State { get { return m_state; } }

        #endregion


        #region GDContraptionObject overrides

        public override GDKillMarker KillMarkerAsset
        {
            get
            {
                return m_contraptionAsset.KillMarker;
            }
        }

        public override GDKillScreenGraphic KillScreenGraphicAsset
        {
            get
            {
                return m_contraptionAsset.KillScreenGraphic;
            }
        }

        /// <summary>
        /// Collision and the trigger events run on m_context itself by reference, so any changes
        /// the event lists make to it persist for later events.
        /// </summary>
        public override void OnObjectCollisionEnter(GDObject obj)
        {
            base.OnObjectCollisionEnter(obj);

            if (m_state == EState.Active)
            {
                // Execute collision event
                m_contraptionAsset.Collision.Execute(ref m_context);
            }
        }

        public override void OnObjectTriggerEnter(GDObject obj)
        {
            base.OnObjectTriggerEnter(obj);

            if (m_state == EState.Active)
            {
                // Execute OnTrigger event
                m_contraptionAsset.EnterTrigger.Execute(ref m_context);
            }
        }

        public override void OnObjectTriggerExit(GDObject obj)
        {
            base.OnObjectTriggerExit(obj);

            if (m_state == EState.Active)
            {
                // Execute OnTrigger event
                m_contraptionAsset.ExitTrigger.Execute(ref m_context);
            }
        }

        public override void OnObjectTriggerStay(GDObject obj)
        {
            base.OnObjectTriggerStay(obj);

            if (m_state == EState.Active)
            {
                // Execute OnTrigger event
                m_contraptionAsset.StayTrigger.Execute(ref m_context);
            }
        }

        /// <summary>
        /// Example: leaving Active with two overlapping objects runs Deactivate, then ExitTrigger
        /// twice, then marks the contraption Inactive. Entering Active mirrors this with Activate
        /// and EnterTrigger.
        /// </summary>
        protected override void OnStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            base.OnStatusChanged(previousStatus, newStatus, statusChangeType, ref context);

            // Active → something else?
            switch (previousStatus)
            {
                case GDObjectStatus.Active:
                    if (m_state == EState.Active)
                    {
                        // Call Deactivate
                        GDObject prevAggressor = m_context.CurrentAggressor;
                        // The object that caused the status change is the aggressor only for
                        // Deactivate. The previous aggressor is restored afterwards so that later
                        // events see it unchanged.
                        m_context.CurrentAggressor = context.Self;
                        m_contraptionAsset.Deactivate.Execute(ref m_context);
                        m_context.CurrentAggressor = prevAggressor;

                        // Call ExitTrigger for all current overlaps in order to execute cleanup code
                        for (int i = 0, count = m_context.IntersectingObjects.Count; i < count; i++)
                        {
                            // Each overlapping object gets its own ExitTrigger run with itself as
                            // the aggressor, so cleanup happens even though it never left the
                            // trigger.
                            GDContext exitTriggerContext = m_context;
                            exitTriggerContext.CurrentAggressor = m_context.IntersectingObjects[i];
                            m_contraptionAsset.ExitTrigger.Execute(ref exitTriggerContext);
                        }

                        // Set contraption as inactive
                        m_state = EState.Inactive;
                    }
                    break;
            }

            // something else → Active?
            switch (newStatus)
            {
                case GDObjectStatus.Active:
                    // The m_state check skips Activate when OnBecomeValid has already run it.
                    if (m_state == EState.Inactive)
                    {
                        GDObject prevAggressor = m_context.CurrentAggressor;
                        m_context.CurrentAggressor = context.Self;
                        m_contraptionAsset.Activate.Execute(ref m_context);
                        m_context.CurrentAggressor = prevAggressor;

                        // Call EnterTrigger for all current overlaps
                        for (int i = 0, count = m_context.IntersectingObjects.Count; i < count; i++)
                        {
                            // Same pattern for each overlapping object, so objects already inside
                            // get the enter event when the contraption activates.
                            GDContext enterTriggerContext = m_context;
                            enterTriggerContext.CurrentAggressor = m_context.IntersectingObjects[i];
                            m_contraptionAsset.EnterTrigger.Execute(ref enterTriggerContext);
                        }

                        m_state = EState.Active;
                    }
                    break;
            }
        }
        #endregion


        #region GDObject Interface

        public override GDObjectCategory GetObjectCategory()
        {
            return m_contraptionAsset.Category;
        }

        #endregion


        #region GDContraptionObject Implementation

        /// <summary>
        /// The status starts Inactive, matching the initial value of m_state.
        /// </summary>
        public override void Initialise()
        {
	        base.Initialise();
	        
	        // Start inactive
            SetInitialStatus(GDObjectStatus.Inactive);
        }

        /// <summary>
        /// m_state is set before SetInitialStatus. If that status change reaches OnStatusChanged,
        /// its Inactive-to-Active branch is skipped and Activate does not run a second time.
        /// </summary>
        public override void OnBecomeValid()
        {
            base.OnBecomeValid();

            if (m_startActive)
            {
                // Execute OnActivate
                m_contraptionAsset.Activate.Execute(ref m_context);

                // Change state to Active
                m_state = EState.Active;

                SetInitialStatus(GDObjectStatus.Active);
            }
        }

        /// <summary>
        /// Only the Active state runs the Tick list. GetRequiredUpdates registers updates only when
        /// that list has entries.
        /// </summary>
        public override void Tick()
        {
            switch (m_state)
            {
                case EState.Active:
                    m_contraptionAsset.Tick.Execute(ref m_context);
                    break;
            }
        }

        protected override GDWeaponEntry GetWeaponEntry()
        {
            return m_contraptionAsset.WeaponEntry;
        }

        /// <summary>
        /// Any change to a different status is allowed; a change to the current status is refused,
        /// whatever the change type or context.
        /// </summary>
        public override bool CanChangeStatusTo(GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            return status != Status;
        }

        #endregion

        #region GDObject overrides

        protected override GDUpdateType GetRequiredUpdates()
        {
            GDUpdateType updates = base.GetRequiredUpdates();

            if (m_contraptionAsset.Tick.Length > 0)
            {
                updates = updates | GDUpdateType.Update;
            }

            return updates;
        }

        /// <summary>
        /// Round restart and level flow restart each run their event list without changing m_state.
        /// </summary>
        public override void NotifyLevelFlowRoundRestart()
        {
            base.NotifyLevelFlowRoundRestart();

            GDContext context = m_context;
            m_contraptionAsset.OnRoundRestart.Execute(ref context);
        }

        public override void NotifyRestartLevelFlow()
        {
            base.NotifyRestartLevelFlow();

            GDContext context = m_context;
            m_contraptionAsset.OnReset.Execute(ref context);
        }


        /// <summary>
        /// No entrant is reported as the network owner.
        /// </summary>
        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null;
        }

        #endregion


        #region Private data

        [SerializeField]
        private GDContraptionSimple m_contraptionAsset = null;

        /// <summary>
        /// When false, the contraption stays Inactive after becoming valid until its status is
        /// changed to Active.
        /// </summary>
        [SerializeField]
        private bool m_startActive = true;

        private EState m_state = EState.Inactive;

        #endregion
    }
}
