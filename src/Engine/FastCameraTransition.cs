/*
 * Blends two camera states into a caller-supplied result, reshaping the progress value with
 * Engine.Tween.QuintEaseOut before interpolating; the name passed to the constructor is serialized
 * and returned by GetName.
 */
using System;
using UnityEngine;

namespace Engine
{
	[Serializable]
	public class FastCameraTransition : TimedCameraTransition
	{
	    [SerializeField] 
        private string m_name;

        public FastCameraTransition(string name)
	    {
	        m_name = name;
	    }

	    public override string GetName()
	    {
	        return m_name;
	    }

        public override void GetTransitionData(CameraLogicData from, CameraLogicData to, ref CameraLogicData final, float tween)
		{
            // The eased value, not the raw one, feeds every Lerp below, so all five fields follow
            // the same curve.
            tween = Engine.Tween.QuintEaseOut(tween);

			final.FieldOfView = Mathf.Lerp(from.FieldOfView, to.FieldOfView, tween);
			final.Transform = GenericTransform.Lerp(from.Transform, to.Transform, tween);
			final.AudioTransform = GenericTransform.Lerp(from.AudioTransform, to.AudioTransform, tween);
		    final.NearClip = Mathf.Lerp(from.NearClip, to.NearClip, tween);
		    final.FarClip = Mathf.Lerp(from.FarClip, to.FarClip, tween);
		}
	}
}
