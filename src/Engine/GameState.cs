/*
 * Base class for a game state that moves through Inactive, Activating, Active and Deactivating.
 * Subclasses override the On, Update and In hooks, and signal that a transition is complete by
 * setting HasFinishedActivating or HasFinishedDeactivating. The public Internal and Trigger
 * methods let an outside driver set the status, clear the completion flags and fire the four After
 * events. None of these methods changes the status on its own, so the status moves only when
 * SetStatusInternal is called.
 */
using System;
using UnityEngine;

namespace Engine
{
    public abstract class GameState
    {
        public enum Status { Inactive, Activating, Active, Deactivating };

        public delegate void Delegate();
        /// <summary>
        /// Explicit accessors over private delegate fields mean only this class's Trigger methods
        /// can invoke the events.
        /// </summary>
        public event Delegate OnAfterStartedActivating { add { m_onAfterStartedActivating += value; } remove { m_onAfterStartedActivating -= value; } }
        public event Delegate OnAfterFinishedActivating { add { m_onAfterFinishedActivating += value; } remove { m_onAfterFinishedActivating -= value; } }
        public event Delegate OnAfterStartedDeactivating { add { m_onAfterStartedDeactivating += value; } remove { m_onAfterStartedDeactivating -= value; } }
        public event Delegate OnAfterFinishedDeactivating { add { m_onAfterFinishedDeactivating += value; } remove { m_onAfterFinishedDeactivating -= value; } }

        private Delegate m_onAfterStartedActivating;
        private Delegate m_onAfterFinishedActivating;

        private Delegate m_onAfterStartedDeactivating;
        private Delegate m_onAfterFinishedDeactivating;

        private Status m_status = Status.Inactive;

        public Status CurrentStatus { get { return m_status; } }
        /// <summary>
        /// Protected setters let subclasses signal completion, while the public Reset methods clear
        /// the flags.
        /// </summary>
        public bool HasFinishedActivating { get; protected set; }
        public bool HasFinishedDeactivating { get; protected set; }
        public bool IsFullyActive { get { return m_status == Status.Active; } }

        public virtual bool InBoot()
        {
            return false;
        }
        public virtual bool InFrontend()
        {
            return false;
        }
        public virtual bool InLoading()
        {
            return false;
        }
        public virtual bool InGame()
        {
            return false;
        }

        public virtual string GetName()
        {
            return "Undefined";
        }

        public virtual string GetUpdateState()
        {
            return "None";
        }

        public virtual bool IsDefaultStartupState()
        {
            return false;
        }

        public virtual void Initialise() { }

        public virtual void OnStartActivating(GameState previousState) { }
        /// <summary>
        /// The default finishes on the first update; a multi-frame override must not call the base
        /// and must set the flag itself when done.
        /// </summary>
        public virtual void UpdateActivating(GameState previousState) { HasFinishedActivating = true; }
        public virtual void OnFinishedActivating(GameState previousState) { }
        public virtual void OnCancelActivating(GameState nextState) { }

        public virtual void UpdateActive() { }

        public virtual void OnStartDeactivating(GameState nextState) { }
        /// <summary>
        /// Same rule as UpdateActivating, applied to the deactivation flag.
        /// </summary>
        public virtual void UpdateDeactivating(GameState nextState) { HasFinishedDeactivating = true; }
        public virtual void OnFinishedDeactivating(GameState nextState) { }
        public virtual void OnNextStateChanged(GameState newNextState) { }
        public virtual void OnCancelDeactivating() { }

        public virtual void UpdateCommon() { }

        /// <summary>
        /// Static so a subclass can request a transition from any hook; it forwards to the
        /// GameStateManager singleton, which must exist.
        /// </summary>
        protected static void TriggerStateChange<T>() where T : GameState
        {
            GameStateManager.Instance().TriggerStateChange<T>();
        }

        /// <summary>
        /// Only stores the status; no hook or event runs, so callers pair it with the matching
        /// Trigger method.
        /// </summary>
        public void SetStatusInternal(Status status)
        {
            m_status = status;
        }

        public void ResetTransitionFlagsInternal()
        {
            HasFinishedActivating = false;
            HasFinishedDeactivating = false;
        }

        /// <summary>
        /// Clears only the activation flag and leaves a finished deactivation still visible.
        /// </summary>
        public void ResetActivationFlagInternal()
        {
            HasFinishedActivating = false;
        }

        public void ResetDeactivationFlagInternal()
        {
            HasFinishedDeactivating = false;
        }

        /// <summary>
        /// Each Trigger method checks for null because a delegate field with no subscribers is
        /// null.
        /// </summary>
        public void TriggerStartedActivatingDelegate()
        {
            if (m_onAfterStartedActivating != null)
            {
                m_onAfterStartedActivating();
            }
        }

        public void TriggerFinishedActivatingDelegate()
        {
            if (m_onAfterFinishedActivating != null)
            {
                m_onAfterFinishedActivating();
            }
        }

        public void TriggerStartedDeactivatingDelegate()
        {
            if (m_onAfterStartedDeactivating != null)
            {
                m_onAfterStartedDeactivating();
            }
        }

        public void TriggerFinishedDeactivatingDelegate()
        {
            if (m_onAfterFinishedDeactivating != null)
            {
                m_onAfterFinishedDeactivating();
            }
        }
    }
}
