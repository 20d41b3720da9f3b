/*
 * Runs the shared lifecycle of an active state on one object, with virtual hooks for subclasses.
 * Activate either activates the state, enabling its modifications and running its Activate
 * actions, or refreshes it. It also runs the enable callback and stores one disable callback.
 * Update ticks every GDConstants.TickInterval and calls OnUpdate. Deactivate disables the
 * modifications, runs the Deactivate actions and runs the stored callback. A deactivation
 * requested during Update waits until OnUpdate has returned.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDStateInstance
	{
		protected GDState m_state;
		protected bool m_isActive;
		protected bool m_isPaused;
		protected GDObject m_owner;
		protected float m_tickCountdownTimer;
		protected GDObject m_initialAggressor;
		protected float m_activatedTimestamp;

		/// <summary>
		/// True only while Update ticks and calls OnUpdate. Deactivate checks it to decide whether
		/// to defer.
		/// </summary>
		bool m_isUpdating;
		bool m_hasDelayedDeactivation;
		GDContext m_delayedDeactivateContext;
		GDRemoveStateMode m_delayedDeactivationRemoveMode;
		/// <summary>
		/// Aggressors ordered by their latest activation or refresh, with no duplicates.
		/// CurrentAggressor is recorded, or Self when there is none.
		/// </summary>
		protected List<GDObject> m_aggressorList;

		struct ActionCallbackInfo
		{
			public GDAction Action;
			public GDObject Object;
		}
		ActionCallbackInfo m_onDisableCallback;

		public GDStateInstance(GDState state, GDObject owner)
		{
			m_state = state;
			m_isActive = false;
			m_isPaused = false;
			m_owner = owner;
			m_aggressorList = new List<GDObject>(4);
		}

		public GDState State { get { return m_state; } }
		public bool IsActive { get { return m_isActive; } }
		public bool IsPaused { get { return m_isPaused; } }
		public GDObject Owner { get { return m_owner; } }
		public GDObject InitialAggressor { get { return m_initialAggressor; } }
		public List<GDObject> AggressorList { get { return m_aggressorList; } }
		public GDObject LastAggressor { get { return (m_aggressorList.Count > 0) ? m_aggressorList[m_aggressorList.Count - 1] : null; } }		// Returns the last agressor that activated or refreshed this state.
		public virtual float DurationTween { get { return m_isActive ? 1.0f : 0.0f; } }
		/// <summary>
		/// After deactivation the timestamp is 0, so this returns the whole game time.
		/// </summary>
		public float DurationSinceActivation { get { return (float)GameTime.Time - m_activatedTimestamp; } }

		protected virtual void OnInitialise()
		{
		}

		protected virtual void OnActivate(ref GDContext context)
		{
			// Activation starts a fresh list that holds only this aggressor, or Self.
			m_aggressorList.Clear();
			if (context.CurrentAggressor != null)
			{
				m_aggressorList.Add(context.CurrentAggressor);
				m_initialAggressor = context.CurrentAggressor;
			}
			else
			{
				m_aggressorList.Add(context.Self);
				m_initialAggressor = context.Self;
			}

			// Add any modifications.
			if (m_owner.Modifications != null)
			{
				var length = m_state.Modifications.Length;

				if (length > 0)
				{
					var modifications = m_owner.Modifications;

					for (int i = 0; i < length; i++)
					{
						var modification = m_state.Modifications[i];
						// Each modification is enabled with the state as its source, the same key
						// that OnDeactivate uses to disable it.
						modifications.EnableModification(modification.Modification, modification.Value, m_state, modification.ZeroIsFalse);
					}
				}
			}

			m_activatedTimestamp = (float)GameTime.Time;
		}

		protected virtual void OnRefresh(ref GDContext context)
		{
			var aggressor = context.CurrentAggressor;

			if (context.CurrentAggressor == null)
				aggressor = context.Self;

			// A repeat aggressor moves to the end, so LastAggressor reports the most recent one.
			if (m_aggressorList.Contains(aggressor))
			{
				m_aggressorList.Remove(aggressor);
				m_aggressorList.Add(aggressor);
			}
			else
			{
				m_aggressorList.Add(aggressor);
			}

			m_state.OnRefresh.Execute(ref context);
		}

		protected virtual void OnUpdate()
		{
		}

		protected virtual void OnTick()
		{
			var context = m_owner.Context;
			// Tick actions see the most recent aggressor rather than the initial one.
			context.CurrentAggressor = LastAggressor;
			m_state.Tick.Execute(ref context);
		}

		protected virtual void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
		{
			// Remove any mods.
			if (m_owner.Modifications != null)
			{
				var length = m_state.Modifications.Length;

				if (length > 0)
				{
					var modifications = m_owner.Modifications;

					for (int i = 0; i < length; i++)
					{
						var modification = m_state.Modifications[i];
						modifications.DisableModification(modification.Modification, m_state);
					}
				}
			}

			m_activatedTimestamp = 0f;
		}

		public virtual void OnObjectCollisionEnter(ref GDContext context)
		{
		}

		public virtual void OnCollisionEnterLocal(Collision collision, ref GDContext context)
		{
		}

		public void Initialise()
		{
			OnInitialise();
		}

		/// <summary>
		/// Activates state or refreshes if already active. Also stores the callback to run when the state is disabled.
		/// </summary>
		/// <param name="context">Context of state activation action.</param>
		/// <param name="onEnableCallback">Action executed when state is activated/refreshed.</param>
		/// <param name="onDisableCallback">Action executed when state is deactivated.</param>
		public void Activate(ref GDContext context, GDAction onEnableCallback, GDAction onDisableCallback)
		{
			if (!m_isActive)
			{
				// Set before OnActivate, so a nested Activate on this instance is treated as a
				// refresh.
				m_isActive = true;
				OnActivate(ref context);
				m_state.Activate.Execute(ref context);
				m_isPaused = false;

				// With TickOnActivate the first Update ticks at once. Otherwise the first tick
				// waits one interval.
				if (m_state.TickOnActivate)
				{
					m_tickCountdownTimer = 0;
				}
				else
				{
					m_tickCountdownTimer = GDConstants.TickInterval;
				}
			}
			else
			{
				OnRefresh(ref context);
			}

			if (onEnableCallback != null)
			{
				var aggressor = context.CurrentAggressor;

				if (context.CurrentAggressor == null)
					aggressor = context.Self;

				RunCallback(onEnableCallback, aggressor, ref context);
			}

			if (onDisableCallback != null)
			{
				// Any previously stored disable callback runs now, before it is replaced, so a
				// replaced callback is not lost.
				AddOnDisableCallbackData(ref context, onDisableCallback);
			}
		}

		/// <summary>
		/// Deactivates state if active and executes the stored onDisableCallback if one has been registered.
		/// </summary>
		public void Deactivate(GDRemoveStateMode removeMode, ref GDContext context)
		{
			if (m_isActive)
			{
				if (m_isUpdating)
				{
					// Only the latest deferred request is kept. ProcessDelayedDeactivation replays
					// it after OnUpdate, so code in OnUpdate still sees the state as active.
					DelayDeactivation(removeMode, ref context);
				}
				else
				{
					// Cleared before OnDeactivate, so nested Deactivate calls do nothing.
					m_isActive = false;
					OnDeactivate(removeMode, ref context);
					m_state.Deactivate.Execute(ref context);
					RunOnDisableCallback(ref context);
					ClearCallbackData();
				}
			}
		}

		public void Update()
		{
			if (m_isActive && !m_isPaused)
			{
				m_isUpdating = true;

				// Tick
				if (m_tickCountdownTimer <= 0f)
				{
					Tick();
					m_tickCountdownTimer += GDConstants.TickInterval;
				}
				m_tickCountdownTimer -= Time.deltaTime;

				OnUpdate();

				m_isUpdating = false;

				ProcessDelayedDeactivation();
			}
		}

		public void Tick()
		{
			OnTick();
		}

		public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			if (m_isActive)
			{
				// The behaviour is looked up by the new status's numeric value.
				var action = m_state.OnObjectStatusChanges[(int)newStatus];

				switch (action)
				{
					case GDState.EStatusBehaviour.Unpause:
					{
						// The pause and unpause actions only run when the flag actually changes.
						if (m_isPaused)
						{
							m_isPaused = false;
							var ctxt = m_owner.Context;
							m_state.OnUnpause.Execute(ref ctxt);
						}
						break;
					}

					case GDState.EStatusBehaviour.Pause:
					{
						if (!m_isPaused)
						{
							m_isPaused = true;
							var ctxt = m_owner.Context;
							m_state.OnPause.Execute(ref ctxt);
						}
						break;
					}

					case GDState.EStatusBehaviour.Remove:
					{
						var ctxt = m_owner.Context;
						// Goes through Deactivate, so a status change that arrives during Update
						// is deferred as well.
						Deactivate(GDRemoveStateMode.StatusChange, ref ctxt);
						break;
					}
					
					default:
					{
						break;
					}
				}
			}
		}

		private void DelayDeactivation(GDRemoveStateMode removeMode, ref GDContext context)
		{
			m_hasDelayedDeactivation = true;
			m_delayedDeactivateContext = context;
			m_delayedDeactivationRemoveMode = removeMode;
		}

		private void ProcessDelayedDeactivation()
		{
			if (m_hasDelayedDeactivation)
			{
				// By now m_isUpdating is false, so this call deactivates immediately.
				Deactivate(m_delayedDeactivationRemoveMode, ref m_delayedDeactivateContext);
				m_hasDelayedDeactivation = false;
			}
		}

		private void ClearCallbackData()
		{
			m_onDisableCallback.Action = null;
			m_onDisableCallback.Object = null;
		}

		private void AddOnDisableCallbackData(ref GDContext context, GDAction action)
		{
			RunOnDisableCallback(ref context);
			m_onDisableCallback.Action = action;
			// The callback later runs on the context of the activating aggressor, or of Self when
			// there is no aggressor.
			m_onDisableCallback.Object = (context.CurrentAggressor != null) ? context.CurrentAggressor : context.Self;
		}

		private void RunOnDisableCallback(ref GDContext context)
		{
			if (m_onDisableCallback.Action != null)
			{
				RunCallback(m_onDisableCallback.Action, m_onDisableCallback.Object, ref context);
			}
		}

		private void RunCallback(GDAction action, GDObject obj, ref GDContext context)
		{
			if (obj != null)
			{
				// Uses the stored object's context, with the owner as target and the aggressor
				// taken from the passed context, which may be null.
				var c = obj.Context;
				c.CurrentTarget = m_owner;
				c.CurrentAggressor = context.CurrentAggressor;
				action.Execute(ref c);
			}
		}
	}
}
