/*
 * Blends camera state between two CameraLogicData values with a single AnimationCurve that
 * reshapes the tween for every property at once. GenericTransform.Lerp blends whole transforms,
 * while field of view and clip planes use Mathf.Lerp.
 */
using UnityEngine;
using System;
using Engine;

namespace Engine
{
	[Serializable]
	public class SimpleCurveCameraTransition : TimedCameraTransition
	{
		[SerializeField]
		private string				m_name;
		[SerializeField]
		private AnimationCurve		m_curve;
		
		public SimpleCurveCameraTransition(string name)
		{
			// Default AnimationCurves are identity linear lerps from 0->1.
			m_name	= name;
			// A new curve instance per transition, so editing it does not affect other
			// transitions.
			m_curve	= new AnimationCurve();
			
			m_curve.AddKey(0, 0);
			m_curve.AddKey(1, 1);
		}
		
		public SimpleCurveCameraTransition(string name, AnimationCurve curve)
		{
			m_name = name;
			m_curve = curve;
		}
		
		public AnimationCurve Curve
		{
			set { m_curve = value; }
			
			get { return m_curve; }
		}
		
		public override string GetName()
		{
			return m_name;
		}
		
		public override void GetTransitionData(CameraLogicData from, CameraLogicData to, ref CameraLogicData final, float tween)
		{
			// Replaces the linear tween with the curve value, e.g. a curve returning 0.8 at 0.5
			// moves every property 80% of the way.
			tween = Curve.Evaluate(tween);
			
			final.FieldOfView		= Mathf.Lerp					(from.FieldOfView,					to.FieldOfView,				tween);
			final.Transform			= GenericTransform.Lerp			(from.Transform,					to.Transform,				tween);
			final.AudioTransform	= GenericTransform.Lerp			(from.AudioTransform,				to.AudioTransform,			tween);
			final.NearClip			= Mathf.Lerp					(from.NearClip,						to.NearClip,				tween);
			final.FarClip			= Mathf.Lerp					(from.FarClip,						to.FarClip,					tween);
		}
	}
}
