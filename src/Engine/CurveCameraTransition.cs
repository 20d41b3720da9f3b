/*
 * Blends camera state between two CameraLogicData values using four separate AnimationCurves, so
 * position, rotation, scale and field of view can each progress at their own rate.
 * TimedCameraTransition supplies the linear 0–1 tween and calls GetTransitionData, which reshapes
 * it through each curve and writes the blended state into the caller's final data. Near and far
 * clip follow the position curve, and the audio listener transform uses the same three transform
 * curves as the camera.
 */
using UnityEngine;
using System;
using Engine;

namespace Engine
{
	/// <summary>
	/// Serializable with SerializeField members, so Unity can store and edit the name and curves.
	/// </summary>
	[Serializable]
	public class CurveCameraTransition : TimedCameraTransition
	{
		[SerializeField]
		private string				m_name;
		
		[SerializeField]
		private AnimationCurve		m_positionCurve;
		[SerializeField]
		private AnimationCurve		m_rotationCurve;
		[SerializeField]
		private AnimationCurve		m_scaleCurve;
		
		[SerializeField]
		private AnimationCurve		m_fieldOfViewCurve;
		
		public CurveCameraTransition(string name)
		{
			// Default AnimationCurves are identity linear lerps from 0->1.
			m_name				= name;
			
			// Each curve is its own instance, so editing one curve does not change the others.
			m_positionCurve		= new AnimationCurve();
			m_positionCurve.AddKey(0, 0);
			m_positionCurve.AddKey(1, 1);
			
			m_rotationCurve		= new AnimationCurve();
			m_rotationCurve.AddKey(0, 0);
			m_rotationCurve.AddKey(1, 1);
			
			m_scaleCurve		= new AnimationCurve();
			m_scaleCurve.AddKey(0, 0);
			m_scaleCurve.AddKey(1, 1);
			
			m_fieldOfViewCurve	= new AnimationCurve();
			m_fieldOfViewCurve.AddKey(0, 0);
			m_fieldOfViewCurve.AddKey(1, 1);
		}
		
		/// <summary>
		/// The curve references are stored as given, with no copy or null check; two transitions
		/// built from the same curve object change together.
		/// </summary>
		public CurveCameraTransition(string name, AnimationCurve positionCurve, AnimationCurve rotationCurve, AnimationCurve scaleCurve, AnimationCurve fieldOfViewCurve)
		{
			m_name				= name;
			
			m_positionCurve		= positionCurve;
			m_rotationCurve		= rotationCurve;
			m_scaleCurve		= scaleCurve;
			
			m_fieldOfViewCurve	= fieldOfViewCurve;
		}
		
		public AnimationCurve PositionCurve
		{
			set { m_positionCurve = value; }
			
			get { return m_positionCurve; }
		}
		
		public AnimationCurve RotationCurve
		{
			set { m_rotationCurve = value; }
			
			get { return m_rotationCurve; }
		}
		
		public AnimationCurve ScaleCurve
		{
			set { m_scaleCurve = value; }
			
			get { return m_scaleCurve; }
		}
		
		public AnimationCurve FieldOfViewCurve
		{
			set { m_fieldOfViewCurve = value; }
			
			get { return m_fieldOfViewCurve; }
		}
		
		public override string GetName()
		{
			return m_name;
		}
		
		/// <summary>
		/// A tween of 0.5 with a position curve that returns 0.25 places the camera a quarter of
		/// the way along, while the other curves evaluate independently.
		/// </summary>
		public override void GetTransitionData(CameraLogicData from, CameraLogicData to, ref CameraLogicData final, float tween)
		{
			// These vary independently however.
			float positionTween		= m_positionCurve.Evaluate(tween);
			float rotationTween		= m_rotationCurve.Evaluate(tween);
			float scaleTween		= m_scaleCurve.Evaluate(tween);

			float fieldOfViewTween	= m_fieldOfViewCurve.Evaluate(tween);
			
			// Vector3.Lerp, Quaternion.Slerp and Mathf.Lerp clamp their factor to 0–1, so curve
			// values that overshoot are held at the end points.
			Vector3 position		= Vector3.Lerp		(from.Transform.Position,	to.Transform.Position,	positionTween);
			Quaternion rotation		= Quaternion.Slerp	(from.Transform.Rotation,	to.Transform.Rotation,	rotationTween);
			Vector3 scale			= Vector3.Lerp		(from.Transform.Scale,		to.Transform.Scale,		scaleTween   );
			
			final.FieldOfView		= Mathf.Lerp		(from.FieldOfView,			to.FieldOfView,			fieldOfViewTween);
			final.Transform			= new GenericTransform(position, rotation, scale);
			// The clip planes are driven by positionTween, because they have no curve of their
			// own.
			final.NearClip			= Mathf.Lerp(from.NearClip, to.NearClip, positionTween);
			final.FarClip			= Mathf.Lerp(from.FarClip, to.FarClip, positionTween);

			// The listener transform blends with the same tweens as the camera transform, so audio
			// and view move in step.
			Vector3 audioListenerPosition		= Vector3.Lerp		(from.AudioTransform.Position,	to.AudioTransform.Position,	positionTween);
			Quaternion audioListenerRotation	= Quaternion.Slerp	(from.AudioTransform.Rotation,	to.AudioTransform.Rotation,	rotationTween);
			Vector3 audioListenerScale			= Vector3.Lerp		(from.AudioTransform.Scale,		to.AudioTransform.Scale,	scaleTween   );

			final.AudioTransform = new GenericTransform(audioListenerPosition, audioListenerRotation, audioListenerScale);
		}
	}
}
