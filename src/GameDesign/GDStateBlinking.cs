/*
 * Makes the owning vehicle blink for a limited time, after which the locally controlled owner is
 * either released or destroyed. GDStateBlinking holds the tuning values. Each instance counts down
 * from MaxDuration and switches the HideVehicle modification on the owner on and off. A refresh
 * restarts the countdown, and deactivation leaves the vehicle visible.
 */
using Engine;

namespace GameDesign
{
	public class GDStateBlinking : GDState
	{
		[UnityEngine.SerializeField]
		private float m_minDuration = 3;

		[UnityEngine.SerializeField]
		private float m_maxDuration = 10;

		[UnityEngine.SerializeField, UnityEngine.Range(0.5f, 30f)]
		private float m_blinkingRate = 5; // Hz

		[UnityEngine.SerializeField, UnityEngine.Range(0f, 1f)]
		private float m_percentOn = 0.5f; // Percentage of the blinking duration that the model is visible

		[UnityEngine.SerializeField]
		private float m_fastBlinkingDuration = 3;

		[UnityEngine.SerializeField, UnityEngine.Range(0.5f, 30f)]
		private float m_fastBlinkingRate = 8; // Hz
		
		public float MinDuration		{ get { return m_minDuration; } }
		public float MaxDuration		{ get { return m_maxDuration; } }
		public float BlinkingRate		{ get { return m_blinkingRate; } }
		public float PercentOn			{ get { return m_percentOn; } }
		public float FastBlinkingDuration	{ get { return m_fastBlinkingDuration; } }
		public float FastBlinkingRate	{ get { return m_fastBlinkingRate; } }

		public override GDStateInstance CreateInstance(GDObject owner)
		{
			return new GDStateBlinkingInstance(this, owner);
		}
	}

	public class GDStateBlinkingInstance : GDStateInstance
	{
		private GDStateBlinking m_stateAsset;
		private bool m_visible;
		private float m_blinkCountdownTimer;
		/// <summary>
		/// Remaining state time in seconds. It only decreases while the state has not finished, and
		/// it can go negative on objects that are not locally controlled, because the end checks
		/// are skipped for them.
		/// </summary>
		protected float m_coundownTimer;

		public GDStateBlinkingInstance(GDState state, GDObject owner) : base(state, owner)
		{
			m_stateAsset = state as GDStateBlinking;
		}

		protected override void OnActivate(ref GDContext context)
		{
			base.OnActivate(ref context);
			m_coundownTimer = m_stateAsset.MaxDuration;
			// The blink timer starts at one full period. With 5 Hz and PercentOn 0.5 the period is
			// 0.2 s, so the vehicle stays hidden for the first 0.1 s.
			m_blinkCountdownTimer = 1 / m_stateAsset.BlinkingRate;
			m_visible = false; // So OnUpdate will automatically switch it back on. This way no code is duplicated.

			// Hidden from the start, which matches m_visible being false. The same m_stateAsset
			// key must be used when this is disabled.
			m_owner.Modifications.EnableModification(GDModification.HideVehicle, m_stateAsset);
		}

		protected override void OnRefresh(ref GDContext context)
		{
			base.OnRefresh(ref context);
			m_coundownTimer = m_stateAsset.MaxDuration;
		}

		protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
		{
			// Always make sure the object displays
			if (!m_visible)
			{
				m_visible = true;
				m_owner.Modifications.DisableModification(GDModification.HideVehicle, m_stateAsset);
			}
			base.OnDeactivate(removeMode, ref context);
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			var isFinished = false;

			// Countdown state duration
			if (m_coundownTimer < (m_stateAsset.MaxDuration - m_stateAsset.MinDuration) && m_owner.IsLocallyControlled)
			{
				// If nothing overlaps the vehicle, it is released early. Otherwise it keeps
				// blinking until the countdown reaches zero, and then it is destroyed.
				if (m_owner.Context.IntersectingObjects.Count == 0)
				{
					var context = m_owner.Context;
					m_owner.DeactivateState(m_state, GDRemoveStateMode.Expired, GDRemoteAffectMode.LocalAffectsLocal, ref context);
					isFinished = true;
				}
				else if (m_coundownTimer <= 0)
				{
					// Player explodes
					var context = m_owner.Context;
					m_owner.SetStatus(GDObjectStatus.Destroyed, GDStatusChangeType.OutOfBounds, GDRemoteAffectMode.LocalAffectsLocal, ref context);
					isFinished = true;
				}
			}

			// Update blinking
			if (!isFinished)
			{
				float refreshRate;

				// Uses the fast period in the last FastBlinkingDuration seconds. A timer left over
				// from the slower period is not clipped, so the vehicle can stay hidden until the
				// timer drops into the new visible window.
				if (m_coundownTimer < m_stateAsset.FastBlinkingDuration)
				{
					refreshRate = 1 / m_stateAsset.FastBlinkingRate;
				}
				else
				{
					refreshRate = 1 / m_stateAsset.BlinkingRate;
				}

				m_blinkCountdownTimer -= GameTime.DeltaTime;
				if (m_blinkCountdownTimer <= 0)
				{
					// Resets to the full period without carrying over any overshoot, so each cycle
					// lasts at least one period.
					m_blinkCountdownTimer = refreshRate;
				}

				// The vehicle is visible during the last PercentOn share of each period. The
				// modification is only touched when visibility actually changes.
				var visible = m_blinkCountdownTimer <= (refreshRate * m_stateAsset.PercentOn);
				if (m_visible != visible)
				{
					m_visible = visible;
					if (visible)
						m_owner.Modifications.DisableModification(GDModification.HideVehicle, m_stateAsset);
					else
						m_owner.Modifications.EnableModification(GDModification.HideVehicle, m_stateAsset);
				}

				m_coundownTimer -= GameTime.DeltaTime;
			}
		}
	}
}
