/*
 * Places the locator on the current target's position, or on the fallback locator's transform when
 * there is no target, and hides the jump on a target change by adding a fading offset. Update
 * drives everything: it advances the fallback and the targetting, detects a changed target, fires
 * the asset's acquire or lost actions, stores the new transform and counts the transition timer
 * down. GetTransform only reads that stored state, so it reflects the latest Update. Initialise
 * must run first, since it builds the targetting and fallback instances that the other methods
 * use.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorFollowTargetInstance
	// ----------------------------------------------------------------------------
	public class GDLocatorFollowTargetInstance : GDLocatorInstance
	{
		// ------------------------------------------------------------------------
		public GDLocatorFollowTargetInstance(GDLocatorFollowTarget locatorAsset)
		{
			m_locatorAsset = locatorAsset;
		}

		// ------------------------------------------------------------------------
		public override void Initialise(GDObject self)
		{
			base.Initialise(self);
			GDObject targettingCentre = m_self.Context.SelectObject(m_locatorAsset.TargettingCentre);
			// The targetting is centred on the selected object's transform, taken once here.
			m_targettingInstance = new GDTargettingInstance(m_locatorAsset.Targetting, null, m_self, targettingCentre.Transform);

			if (m_locatorAsset.FallbackLocator != null)
			{
				m_fallbackLocator = m_locatorAsset.FallbackLocator.CreateInstance();
				GDContext context = m_self.Context;
				// Seeds m_transform and its validity from the fallback so the first Update starts
				// from a valid transform; without a fallback the flag stays false.
				m_transform = m_fallbackLocator.GetTransform(ref context, out m_isTransformValid);
			}
		}

		// ------------------------------------------------------------------------
		public override void Reset()
		{
			if (m_fallbackLocator != null)
			{
				m_fallbackLocator.Reset();
				GDContext context = m_self.Context;
				m_transform = m_fallbackLocator.GetTransform(ref context, out m_isTransformValid);
			}

			// Clearing the target means the next Update that finds one counts it as a change,
			// fires OnAcquireNewTarget and eases in from the stored transform.
			m_currentTarget = null;
			m_transitionCountdownTimer = 0f;
			m_positionOffset = Vector3.zero;
		}

		// ------------------------------------------------------------------------
		public override bool Update()
		{
			base.Update();
			if (m_fallbackLocator != null)
			{
				m_fallbackLocator.Update();
			}

			bool isActive = m_self.Status == GDObjectStatus.Active;
			// Targetting is only advanced while active and while the stored transform is valid;
			// otherwise the else branch below takes the fallback's transform and leaves the target
			// and timer untouched.
			if (isActive && m_isTransformValid)
			{
				m_targettingInstance.Update();
				m_targettingInstance.CalculateTarget(0f);

				// Instant target handling - we want to calculate the target immediately rather than waiting until
				// the same frame that this component actually moves the transform.
				// Otherwise, there will be a frame of difference between the position of the target and the transform
				// of this locator. Such a frame doesn't seem like much, but this causes particle fx to appear to be
				// always trailing behind the actual object.
				bool targetChanged = false;
				if (m_currentTarget != m_targettingInstance.CurrentTarget)
				{
					targetChanged = true;
					m_currentTarget = m_targettingInstance.CurrentTarget;
				}

				// Run the locator logic
				Engine.GenericTransform newTransform = default(Engine.GenericTransform);
				bool newTransformValid = false;

				if (m_currentTarget == null)
				{
					GDContext context = m_self.Context;
					newTransform = m_fallbackLocator.GetTransform(ref context, out newTransformValid);
				}
				else
				{
					// Following a target keeps the previous rotation and scale and replaces only
					// the position.
					newTransform = m_transform;
					newTransform.Position = m_currentTarget.CachedPosition;
					newTransformValid = true;
				}

				if (targetChanged)
				{
					// Must run before m_transform is overwritten below, since it measures from the
					// position currently shown.
					OnChangeTargetPosition(newTransform.Position);

					if (isActive)
					{
						if (m_currentTarget != null)
						{
							GDContext context = m_self.Context;
							m_locatorAsset.OnAcquireNewTarget.Execute(ref context);
						}
						else
						{
							GDContext context = m_self.Context;
							m_locatorAsset.OnTargetLost.Execute(ref context);
						}
					}
				}

				m_transform = newTransform;
				m_isTransformValid = newTransformValid;
				// Counts down by frame time and stops at zero; on a change frame this already
				// takes one frame off the fresh duration.
				m_transitionCountdownTimer = Math.Max(0f, m_transitionCountdownTimer - Time.deltaTime);
			}
			else
			{
				GDContext context = m_self.Context;
				m_transform = m_fallbackLocator.GetTransform(ref context, out m_isTransformValid);
			}

			return true;
		}

		// ------------------------------------------------------------------------
		public override Engine.GenericTransform GetTransform(ref GDContext context, out bool isTransformValid)
		{
			isTransformValid = m_isTransformValid;
			if (m_isTransformValid)
			{
				Engine.GenericTransform t = m_transform;
				// Example: shown at (0,0,0) with a new target at (10,0,0) gives offset (-10,0,0);
				// with the timer full, alpha is 1 and the result is the old position, which slides
				// to the target as the timer reaches 0.
				if (m_transitionCountdownTimer > 0f)
				{
					float alpha = Engine.Tween.CubicEaseInOut(m_transitionCountdownTimer / m_locatorAsset.TransitionDuration);
					t.Position += Vector3.Lerp(Vector3.zero, m_positionOffset, alpha);
				}

				return t;
			}

			return default(Engine.GenericTransform);
		}

		// ------------------------------------------------------------------------
		public override Vector3 GetVelocity(ref GDContext context, out bool isVelocityValid)
		{
			// Reads the targetting's target directly rather than m_currentTarget, so until the
			// next Update it can differ from the followed target.
			if (m_targettingInstance.CurrentTarget != null)
			{
				isVelocityValid = true;
				return m_targettingInstance.CurrentTarget.GetVelocity();
			}

			isVelocityValid = false;
			return Vector3.zero;
		}

		// ------------------------------------------------------------------------
		public override void OnNetworkSerialize(NetworkUtils.Writer writer)
		{
			base.OnNetworkSerialize(writer);
			// Deserialize reads in this same order: base, targetting, fallback.
			m_targettingInstance.OnNetworkSerialize(writer);
			m_fallbackLocator.OnNetworkSerialize(writer);
		}

		// ------------------------------------------------------------------------
		public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
		{
			base.OnNetworkDeserialize(reader);
			m_targettingInstance.OnNetworkDeserialize(reader);
			m_fallbackLocator.OnNetworkDeserialize(reader);
		}

		// ------------------------------------------------------------------------
		public override void DebugDraw()
		{
			base.DebugDraw();
			m_targettingInstance.DebugDraw();
		}

		// ------------------------------------------------------------------------
		//
		// Private Methods
		//
		// ------------------------------------------------------------------------
		private void OnChangeTargetPosition(Vector3 newPosition)
		{
			// Rebuilds the position currently shown, including any unfinished offset, so a change
			// during a transition continues from where it is instead of jumping.
			float alphaPrev = Engine.Tween.CubicEaseInOut(m_transitionCountdownTimer / m_locatorAsset.TransitionDuration);
			Vector3 position = m_transform.Position + Vector3.Lerp(Vector3.zero, m_positionOffset, alphaPrev);
			// Offset from the new position back to the shown one; GetTransform adds it scaled by
			// the eased timer, starting at full size.
			m_positionOffset = position - newPosition;
			m_transitionCountdownTimer = m_locatorAsset.TransitionDuration;
		}

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		private GDLocatorFollowTarget m_locatorAsset;
		private GDTargettingInstance m_targettingInstance;
		private GDLocatorInstance m_fallbackLocator;
		private Engine.GenericTransform m_transform;
		private Vector3 m_positionOffset;
		private float m_transitionCountdownTimer;
		private GDObject m_currentTarget;
		private bool m_isTransformValid;
	}
}
