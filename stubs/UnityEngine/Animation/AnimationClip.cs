// Stand-in for the engine's AnimationClip: a named clip asset with a length and a wrap mode. Plain:
// a clip holds no curves here (clip assets are not loaded), so sampling it moves nothing.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>The clip's length in seconds.</summary>
        public float length { get; internal set; }

        public bool legacy { get; set; }

        /// <summary>Poses the object as the clip has it at the given time; a clip without curves leaves it as it is.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }
}
