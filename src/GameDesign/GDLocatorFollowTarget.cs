/*
 * Asset settings for a locator that snaps onto the target chosen by a targetting setup centred on
 * a selected object (the owner by default), and falls back to another locator when there is no
 * target. Target changes are blended over TransitionDuration seconds and fire one of two action
 * arrays; CreateInstance builds a GDLocatorFollowTargetInstance that reads all of these.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorFollowTarget
	// ----------------------------------------------------------------------------
	public class GDLocatorFollowTarget : GDLocator
	{
		// ------------------------------------------------------------------------
		public GDTargetting Targetting { get { return m_targetting; } }
		public GDObjectSelectorSingle TargettingCentre { get { return m_targettingCentre; } }
		public GDLocator FallbackLocator { get { return m_fallbackLocator; } }
		public float TransitionDuration { get { return m_transitionDuration; } }
		public GDActionArray OnAcquireNewTarget { get { return m_onAcquireNewTarget; } }
		public GDActionArray OnTargetLost { get { return m_onTargetLost; } }

		// ------------------------------------------------------------------------
		public override GDLocatorInstance CreateInstance() { return new GDLocatorFollowTargetInstance(this); }

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		[SerializeField] private GDTargetting m_targetting;
		[SerializeField] private GDLocator m_fallbackLocator;
		[SerializeField] private GDObjectSelectorSingle m_targettingCentre = GDObjectSelectorSingle.Owner;
		/// <summary>
		/// Seconds over which the jump to a new target is eased out; with 1, half a second after a
		/// change the offset is at CubicEaseInOut(0.5) of its size.
		/// </summary>
		[SerializeField] private float m_transitionDuration = 1f;
		[SerializeField, ExtendedArrayColour(10214875)] private GDActionArray m_onAcquireNewTarget = new GDActionArray(0);
		[SerializeField, ExtendedArrayColour(10214875)] private GDActionArray m_onTargetLost = new GDActionArray(0);
	}
}
