//! The objective indicator when placed on a contraption gives you the ability to display uiworldcomponents on these
//! gameobjects for free given the provided state machine.
using System;
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDObjectiveIndicatorStandardObject : GDObjectiveIndicatorComponent
	{
		[Serializable]
		public class ObjectiveStateSprites : EnumeratedProperties<GDContraptionObjectiveObject.EState, Sprite>
		{
		}

		[SerializeField, Tooltip("The sprites to display for each state")] private ObjectiveStateSprites m_stateSprites = new ObjectiveStateSprites();
		/// <summary>
		/// Both offsets are exposed unchanged for the display to place the indicator.
		/// </summary>
		[SerializeField, Tooltip("The sprites to display for each state")] private float m_customOffset = 0f;
		[SerializeField, Tooltip("The sprites to display for each state")] private float m_secondaryOffset = 0f;

		private Vector3 m_initialPosition = new Vector3();

		public ObjectiveStateSprites StateSprites
		{
			get { return m_stateSprites; }
		}

		public float CustomOffset
		{
			get { return m_customOffset; }
		}

		public float SecondaryOffset
		{
			get { return m_secondaryOffset; }
		}

		public Vector3 BasePosition
		{
			get { return m_initialPosition; }
		}

		public override void OnBecomeValid()
		{
			// Taken before the base call so the position is set by the time anything runs on
			// becoming valid. It is kept as the base position and not updated later.
			m_initialPosition = m_self.CachedPosition;

			base.OnBecomeValid();
		}
	}
}
