/*
 * Base class that turns elapsed time into a 0–1 tween and passes it to each subclass's
 * GetTransitionData. Start must run before Update to reset the timer, tween and duration.
 */
using UnityEngine;
using Engine;

namespace Engine
{
	public abstract class TimedCameraTransition : CameraTransition
	{
		private float m_timer;

		public abstract void GetTransitionData(CameraLogicData from, CameraLogicData to, ref CameraLogicData final, float tween);
		
		public override void Start(CameraLogicData from, CameraLogicData to, float desiredDuration)
		{
			m_data		= from;
			m_tween		= 0.0f;
			m_timer		= 0.0f;
			m_duration	= desiredDuration;
		}
		
		public override void Update(CameraLogicData from, CameraLogicData to)
		{
			// The timer is clamped to the duration, so the tween stops at exactly 1; with a
			// duration of 2 and a deltaTime of 0.5, the first Update gives a tween of 0.25.
			m_timer		=  Mathf.Min(m_duration, m_timer + Time.deltaTime);
			m_tween		= m_timer / m_duration;

			GetTransitionData(from, to, ref m_data, m_tween);
		}
		
		public override bool IsComplete()
		{
			// The zero-duration check lets a zero-length transition finish even though its tween
			// is 0/0.
			return (m_tween >= 1.0f) || (m_duration == 0.0f);
		}
		
		// EDITOR ONLY
		public override bool CanBeEditorControlled()
		{
			return true;
		}

		public override void EditorSetTransition(CameraLogicData from, CameraLogicData to, float currentTime, float duration)
		{
			m_timer		= currentTime;
			m_duration	= duration;
			// The clamp keeps scrubbing before the start or past the end at the first or final
			// blended state.
			m_tween		= Mathf.Clamp(m_timer / m_duration, 0.0f, 1.0f);
			
			GetTransitionData(from, to, ref m_data, m_tween);
		}
		// END - EDITOR ONLY
	}
}
