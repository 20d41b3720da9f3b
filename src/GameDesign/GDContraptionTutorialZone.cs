/*
 * A tutorial battle zone that registers with the current LevelFlowTutorialBattle while valid. It
 * reports to the level flow when the local lead entrant's vehicle enters while the zone is active,
 * then sets itself Inactive m_disableDuration seconds later. Visibility tracks Active status
 * through OnStatusChanged. UpdateObject compares the visible and visited flags with cached copies
 * and runs the configured action arrays once per change.
 */
namespace GameDesign
{
    using System;
    using Gameplay;
    using UnityEngine;

    public class GDContraptionTutorialZone : GDContraptionObject
    {
        /// <summary>
        /// Serialized action lists for each transition. Any of them may be null, and a null list is
        /// skipped.
        /// </summary>
        [Serializable]
        private class EventTriggers
        {
            [SerializeField] private GDActionArray m_becomeVisibleActions;
            [SerializeField] private GDActionArray m_becomeInvisibleActions;
            [SerializeField] private GDActionArray m_becomeVisitedActions;

            public GDActionArray BecomeVisibleActions { get { return m_becomeVisibleActions; } }
            public GDActionArray BsecomeInvisibleActions { get { return m_becomeInvisibleActions; } }
            public GDActionArray BecomeVisitedActions { get { return m_becomeVisitedActions; } }
        }

        /// <summary>
        /// Seconds between a visit and the zone setting itself Inactive.
        /// </summary>
        [SerializeField] protected float m_disableDuration = 5;
        [SerializeField] protected int m_spawnOrder = 0;

        [SerializeField] private EventTriggers m_eventTriggers = new EventTriggers();
        /// <summary>
        /// The cached copies hold the state the actions last fired for, so actions run only when a
        /// flag changes.
        /// </summary>
        private bool m_animVisible = false;
        private bool m_animVisited = false;

        private bool m_animVisibleCached = false;
        private bool m_animVisitedCached = false;

        private float m_disableTimer = 0;

        public int SpawnOrder
        {
            get { return m_spawnOrder; }
        }

        public override void OnBecomeValid()
        {
            base.OnBecomeValid();
            LevelFlowTutorialBattle levelFlow = LevelFlowSystem.Instance().LevelFlow as LevelFlowTutorialBattle;
            if (levelFlow != null)
            {
                levelFlow.RegisterContraptionBattleZone(this);
            }
        }

        public override void OnBecomeInvalid()
        {
            LevelFlowTutorialBattle levelFlow = LevelFlowSystem.Instance().LevelFlow as LevelFlowTutorialBattle;
            if (levelFlow != null)
            {
                levelFlow.UnregisterContraptionBattleZone(this);
            }
            base.OnBecomeInvalid();
        }

        public override void OnObjectTriggerEnter(GDObject obj)
        {
            base.OnObjectTriggerEnter(obj);

            // Only an active zone reacts, and only to the local lead entrant's vehicle. A visit is
            // marked only when the level flow is a tutorial battle.
            if (this.Status == GDObjectStatus.Active)
            {
                GDVehicleObject vehicle = obj as GDVehicleObject;
                if (vehicle != null)
                {
                    GDEntrantObject local = EntrantSystem.Instance().LocalLeadEntrant;
                    if (local != null && local.Vehicle == vehicle)
                    {
                        LevelFlowTutorialBattle levelFlow = LevelFlowSystem.Instance().LevelFlow as LevelFlowTutorialBattle;
                        if (levelFlow != null)
                        {
                            levelFlow.OnBattleZoneReached(this);
                            m_animVisited = true;
                        }
                    }
                }
            }
        }

        public override void UpdateObject()
        {
            base.UpdateObject();

            // Example: with the default of 5, the zone goes Inactive about 5 s after the visit.
            // Resetting visited to false fires no actions, because only the change to true has a
            // handler.
            if (m_animVisited)
            {
                m_disableTimer += UnityEngine.Time.deltaTime;
                if (m_disableTimer >= m_disableDuration)
                {
                    m_animVisible = false;
                    m_animVisited = false;
                    m_disableTimer = 0;
                    SetStatus(GDObjectStatus.Inactive, ref m_context);
                }
            }

            // Visibility changes fire before visit changes within the same update.
            if (m_animVisible != m_animVisibleCached)
            {
                m_animVisibleCached = m_animVisible;
                if (m_animVisible)
                {
                    if (m_eventTriggers.BecomeVisibleActions != null)
                    {
                        m_eventTriggers.BecomeVisibleActions.Execute(ref m_context);
                    }
                }
                else
                {
                    if (m_eventTriggers.BsecomeInvisibleActions != null)
                    {
                        m_eventTriggers.BsecomeInvisibleActions.Execute(ref m_context);
                    }
                }
            }

            if (m_animVisited != m_animVisitedCached)
            {
                m_animVisitedCached = m_animVisited;
                if (m_animVisited)
                {
                    if (m_eventTriggers.BecomeVisitedActions != null)
                    {
                        m_eventTriggers.BecomeVisitedActions.Execute(ref m_context);
                    }
                }
            }
        }

        public override GDObjectCategory GetObjectCategory()
        {
            return GDObjectCategory.GameModeFeature;
        }

        protected override void OnStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            // Set before the base call, so visibility follows exactly whether the new status is
            // Active.
            m_animVisible = (newStatus == GDObjectStatus.Active);
            base.OnStatusChanged(previousStatus, newStatus, statusChangeType, ref context);
        }
    }
}
