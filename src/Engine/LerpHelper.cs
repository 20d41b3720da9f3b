using UnityEngine;

namespace Engine
{
    public static class LerpHelper
    {
        /// <summary>
        /// Moves from towards to as 'fraction' 60 Hz frames each closing 'gain' (0 to 1) of the
        /// gap would: by 1 - (1 - gain)^fraction of it. fraction is the step's length in 60 Hz
        /// frames (timeStep * 60).
        /// </summary>
        public static void lerpFrameRateCompensated(out float result, float from, float to, float gain, float fraction)
        {
            float t = 1.0f - Mathf.Pow(1.0f - Mathf.Clamp01(gain), fraction);
            result = from + ((to - from) * t);
        }
    }
}
