/*
 * Same blend as the other timed transitions, except that the progress value is first passed
 * through Engine.Tween.ExpoEaseOut, so only the easing curve differs.
 */
using System;
using UnityEngine;

namespace Engine
{
	[Serializable]
	public class FasterCameraTransition : TimedCameraTransition
	{
	    /// <summary>
	    /// The attribute makes Unity serialize this private field, so the name set in the
	    /// constructor is stored with the object.
	    /// </summary>
	    [SerializeField] 
        private string m_name;

        public FasterCameraTransition(string name)
	    {
	        m_name = name;
	    }

	    public override string GetName()
	    {
	        return m_name;
	    }

        public override void GetTransitionData(CameraLogicData from, CameraLogicData to, ref CameraLogicData final, float tween)
		{
            // Reassigning the parameter changes only this local copy; the caller's tween value is
            // untouched.
            tween = Engine.Tween.ExpoEaseOut(tween);

			final.FieldOfView = Mathf.Lerp(from.FieldOfView, to.FieldOfView, tween);
			final.Transform = GenericTransform.Lerp(from.Transform, to.Transform, tween);
			final.AudioTransform = GenericTransform.Lerp(from.AudioTransform, to.AudioTransform, tween);
		    final.NearClip = Mathf.Lerp(from.NearClip, to.NearClip, tween);
		    final.FarClip = Mathf.Lerp(from.FarClip, to.FarClip, tween);
		}
	}
}
