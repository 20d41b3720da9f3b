/*
 * Interpolates camera state directly from the raw progress value with no easing curve, so field of
 * view and both clip planes move by equal amounts for equal steps in tween.
 */
using System;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// This kind of camera transition moves the camera between locations to location physically. 
	/// </summary>
	[Serializable]
	public class LinearCameraTransition : TimedCameraTransition
	{
	    [SerializeField] 
        private string m_name;

        public LinearCameraTransition(string name)
	    {
	        m_name = name;
	    }

	    public override string GetName()
	    {
	        return m_name;
	    }

        public override void GetTransitionData(CameraLogicData from, CameraLogicData to, ref CameraLogicData final, float tween)
		{
			// Mathf.Lerp clamps tween to 0..1; for example FieldOfView 60 to 80 at tween 0.25
			// gives 65, and tween 1.5 gives 80.
			final.FieldOfView = Mathf.Lerp(from.FieldOfView, to.FieldOfView, tween);
			final.Transform = GenericTransform.Lerp(from.Transform, to.Transform, tween);
			final.AudioTransform = GenericTransform.Lerp(from.AudioTransform, to.AudioTransform, tween);
			final.NearClip = Mathf.Lerp(from.NearClip, to.NearClip, tween);
		    final.FarClip = Mathf.Lerp(from.FarClip, to.FarClip, tween);
		}
	}
}
