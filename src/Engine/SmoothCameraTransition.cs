/*
 * Blends camera state after easing the progress value with Engine.Tween.Smooth, then writes field
 * of view, transform, audio transform and both clip planes into final; members of final not set
 * here keep their values.
 */
using System;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// This kind of camera transition moves the camera between locations to location physically. 
	/// </summary>
	[Serializable]
	public class SmoothCameraTransition : TimedCameraTransition
	{
	    [SerializeField] 
        private string m_name;

	    public SmoothCameraTransition(string name)
	    {
	        m_name = name;
	    }

	    public override string GetName()
	    {
	        return m_name;
	    }
        
        public override void GetTransitionData(CameraLogicData from, CameraLogicData to, ref CameraLogicData final, float tween)
		{
            // Easing is applied once here, so the five interpolations that follow stay in step
            // with each other.
            tween = Engine.Tween.Smooth(tween);

			final.FieldOfView = Mathf.Lerp(from.FieldOfView, to.FieldOfView, tween);
			final.Transform = GenericTransform.Lerp(from.Transform, to.Transform, tween);
			final.AudioTransform = GenericTransform.Lerp(from.AudioTransform, to.AudioTransform, tween);
            final.NearClip = Mathf.Lerp(from.NearClip, to.NearClip, tween);
            final.FarClip = Mathf.Lerp(from.FarClip, to.FarClip, tween);
		}
	}
}
