/*
 * Runs a pressure pad that fills a 0 to 1 activation value while vehicles stand on it and fires
 * its triggered actions when the value reaches 1. UpdateObject steps a six-state machine based on
 * how many vehicles intersect the pad. When vehicles leave, filling pauses for a set time and then
 * drains back to zero. The object statuses Active, Inactive and Triggered map to the states Idle,
 * Inactive and Triggered. Each SetState call runs the matching action array from the pad asset.
 * The value is also written to a progress bar animation behaviour when one is found.
 */
using Engine;
using System;
using UnityEngine;
namespace GameDesign {
	public class GDContraptionObjectPressurePad : GDContraptionObject {
		public enum EState {
			Inactive,
			Idle,
			PlayTimer,
			Triggered,
			TimerPaused,
			RewindTimer
		}
		[SerializeField]
		private GDContraptionPressurePad m_pressurePadContraptionAsset;
		[ExtendedArrayColour(10214875)]
		[SerializeField]
		private GDActionArray m_onTriggered = new GDActionArray(0);
		[SerializeField]
		private GDContraptionObjectPressurePad.EState m_state = GDContraptionObjectPressurePad.EState.Idle;
		private float m_pauseCountdownTimer;
		/// <summary>
		/// Activation progress, kept between 0 and 1. It fills at 1 / TimerPlayDuration per second
		/// and drains at 1 / TimerRewindDuration per second.
		/// </summary>
		private float m_activationTween;
		private GDAnimationBehaviourProgressBar m_progressBarAnimationBehaviour;
		public GDContraptionObjectPressurePad.EState ContraptionState {
			get {
				return this.m_state;
			}
		}
		public GDContraptionPressurePad PressurePadContraption {
			get {
				return this.m_pressurePadContraptionAsset;
			}
		}
		public GDActionArray OnTriggered {
			get {
				return this.m_onTriggered;
			}
		}
		public override GDObjectCategory GetObjectCategory() {
			return GDObjectCategory.TrackFeature;
		}
		public override void Initialise() {
			base.Initialise();
			if (this.m_state == GDContraptionObjectPressurePad.EState.Inactive) {
				this.SetInitialStatus(GDObjectStatus.Inactive);
			} else if (this.m_state == GDContraptionObjectPressurePad.EState.Triggered) {
				this.SetInitialStatus(GDObjectStatus.Triggered);
			} else {
				this.SetInitialStatus(GDObjectStatus.Active);
			}
			// Uses the first GDAnimationFX whose animator has a progress bar behaviour. If there
			// is none, progress is not displayed.
			for (int count = this.m_FXComponents.Length, i = 0; i < count; i++) {
				GDAnimationFX animationFX = this.m_FXComponents[i] as GDAnimationFX;
				if (animationFX != null) {
					this.m_progressBarAnimationBehaviour = animationFX.Animator.GetBehaviour<GDAnimationBehaviourProgressBar>();
					if (this.m_progressBarAnimationBehaviour != null) {
						break;
					}
				}
			}
		}
		protected override void OnStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context) {
			base.OnStatusChanged(previousStatus, newStatus, statusChangeType, ref context);
			// Statuses other than these three leave the pad state unchanged.
			switch (newStatus) {
			case GDObjectStatus.Active:
				this.SetState(GDContraptionObjectPressurePad.EState.Idle);
				break;
			case GDObjectStatus.Inactive:
				this.SetState(GDContraptionObjectPressurePad.EState.Inactive);
				break;
			case GDObjectStatus.Triggered:
				this.SetState(GDContraptionObjectPressurePad.EState.Triggered);
				break;
			}
		}
		public override void UpdateObject() {
			base.UpdateObject();
			if (this.IsValid) {
				switch (this.m_state) {
				case GDContraptionObjectPressurePad.EState.Inactive:
					break;
				case GDContraptionObjectPressurePad.EState.Idle:
				{
					int vehicleCount = this.m_context.IntersectingObjects.GetVehicleCount();
					if (vehicleCount > 0) {
						// A fresh press from Idle restarts from zero. Resuming from TimerPaused or
						// RewindTimer goes straight to PlayTimer and keeps the progress already
						// built up.
						this.m_activationTween = 0f;
						this.SetState(GDContraptionObjectPressurePad.EState.PlayTimer);
					} else {
						float rewindRate = 1f / this.m_pressurePadContraptionAsset.TimerRewindDuration;
						this.m_activationTween -= rewindRate * Time.deltaTime;
						if (this.m_activationTween <= 0f) {
							this.m_activationTween = 0f;
						}
					}
					break;
				}
				case GDContraptionObjectPressurePad.EState.PlayTimer:
				{
					int vehicleCount = this.m_context.IntersectingObjects.GetVehicleCount();
					if (vehicleCount == 0) {
						this.m_pauseCountdownTimer = this.m_pressurePadContraptionAsset.TimerPauseDuration;
						this.SetState(GDContraptionObjectPressurePad.EState.TimerPaused);
					} else {
						float playRate = 1f / this.m_pressurePadContraptionAsset.TimerPlayDuration;
						// With TimerPlayDuration 2, each second on the pad adds 0.5, so two
						// seconds of continuous contact reach 1.
						this.m_activationTween += playRate * Time.deltaTime;
						if (this.m_activationTween >= 1f) {
							this.m_activationTween = 1f;
							// The pad reaches Triggered through the status system: OnStatusChanged
							// calls SetState(Triggered), and both triggered action arrays run
							// there.
							this.SetStatus(GDObjectStatus.Triggered, GDStatusChangeType.Undefined, ref this.m_context);
						}
					}
					break;
				}
				case GDContraptionObjectPressurePad.EState.Triggered:
				{
					float playRate = 1f / this.m_pressurePadContraptionAsset.TimerPlayDuration;
					// A pad that starts in Triggered begins at 0 and fills up here.
					this.m_activationTween += playRate * Time.deltaTime;
					if (this.m_activationTween >= 1f) {
						this.m_activationTween = 1f;
					}
					break;
				}
				case GDContraptionObjectPressurePad.EState.TimerPaused:
				{
					int vehicleCount = this.m_context.IntersectingObjects.GetVehicleCount();
					if (vehicleCount > 0) {
						this.SetState(GDContraptionObjectPressurePad.EState.PlayTimer);
					} else {
						this.m_pauseCountdownTimer -= Time.deltaTime;
						// With TimerPauseDuration 1.5, the vehicle count must stay zero for 1.5 s
						// before draining starts. A vehicle returning earlier resumes filling.
						if (this.m_pauseCountdownTimer <= 0f) {
							this.SetState(GDContraptionObjectPressurePad.EState.RewindTimer);
						}
					}
					break;
				}
				case GDContraptionObjectPressurePad.EState.RewindTimer:
				{
					int vehicleCount = this.m_context.IntersectingObjects.GetVehicleCount();
					if (vehicleCount > 0) {
						this.SetState(GDContraptionObjectPressurePad.EState.PlayTimer);
					} else {
						float rewindRate = 1f / this.m_pressurePadContraptionAsset.TimerRewindDuration;
						this.m_activationTween -= rewindRate * Time.deltaTime;
						// With TimerRewindDuration 4, a value of 0.6 drains in 2.4 s, and then the
						// pad returns to Idle.
						if (this.m_activationTween <= 0f) {
							this.m_activationTween = 0f;
							this.SetState(GDContraptionObjectPressurePad.EState.Idle);
						}
					}
					break;
				}
				}
				if (this.m_progressBarAnimationBehaviour != null) {
					this.m_progressBarAnimationBehaviour.Progress = this.m_activationTween;
				}
			}
		}
		protected override GDUpdateType GetRequiredUpdates() {
			GDUpdateType updateType = base.GetRequiredUpdates();
			updateType |= GDUpdateType.Update;
			return updateType;
		}
		protected override GDEntrantObject GetNetworkOwnerEntrant() {
			return null;
		}
		/// <summary>
		/// Runs the entry actions for the new state; the previous state only matters when entering
		/// Idle.
		/// </summary>
		private void SetState(GDContraptionObjectPressurePad.EState state) {
			GDContraptionObjectPressurePad.EState previousState = this.m_state;
			this.m_state = state;
			switch (state) {
			case GDContraptionObjectPressurePad.EState.Inactive:
				this.m_pressurePadContraptionAsset.OnDeactivate.Execute(ref this.m_context);
				this.m_activationTween = 0f;
				break;
			case GDContraptionObjectPressurePad.EState.Idle:
				// Returning to Idle after a rewind runs only OnFinishRewindTimer. Any other
				// arrival at Idle, such as reactivation through status Active, zeroes progress and
				// runs OnActivate.
				if (previousState == GDContraptionObjectPressurePad.EState.RewindTimer) {
					this.m_pressurePadContraptionAsset.OnFinishRewindTimer.Execute(ref this.m_context);
				} else {
					this.m_activationTween = 0f;
					this.m_pressurePadContraptionAsset.OnActivate.Execute(ref this.m_context);
				}
				break;
			case GDContraptionObjectPressurePad.EState.PlayTimer:
				this.m_pressurePadContraptionAsset.OnStartTimer.Execute(ref this.m_context);
				break;
			case GDContraptionObjectPressurePad.EState.Triggered:
				this.m_pressurePadContraptionAsset.OnTriggered.Execute(ref this.m_context);
				// The asset's OnTriggered actions run before this instance's own m_onTriggered
				// list.
				this.m_onTriggered.Execute(ref this.m_context);
				break;
			case GDContraptionObjectPressurePad.EState.TimerPaused:
				this.m_pressurePadContraptionAsset.OnPauseTimer.Execute(ref this.m_context);
				break;
			case GDContraptionObjectPressurePad.EState.RewindTimer:
				this.m_pressurePadContraptionAsset.OnStartRewindTimer.Execute(ref this.m_context);
				break;
			}
		}
	}
}
