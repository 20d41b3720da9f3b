using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Easing curves for a progress t, each mapping 0 to 0 and 1 to 1 (t is clamped to 0..1), and
    /// frame-rate independent smoothing towards a target.
    /// </summary>
    public static class Tween
    {
        /// <summary>
        /// Moves current towards target by the fraction 1 - e^(-strength * deltaTime), so the
        /// result after one long frame equals that after several short ones of the same total.
        /// </summary>
        public static float FramerateCompensatedTween(float current, float target, float strength, float deltaTime)
        {
            return current + ((target - current) * CompensatedFraction(strength, deltaTime));
        }

        /// <summary>
        /// As FramerateCompensatedTween, turning the rotation towards target spherically.
        /// </summary>
        public static Quaternion FramerateCompensatedTween(Quaternion current, Quaternion target, float strength, float deltaTime)
        {
            return Quaternion.Slerp(current, target, CompensatedFraction(strength, deltaTime));
        }

        /// <summary>
        /// As FramerateCompensatedTween, turning the vector towards target spherically.
        /// </summary>
        public static Vector3 FramerateCompensatedSlerp(Vector3 current, Vector3 target, float strength, float deltaTime)
        {
            return Vector3.Slerp(current, target, CompensatedFraction(strength, deltaTime));
        }

        /// <summary>
        /// Smoothstep: 3t² - 2t³.
        /// </summary>
        public static float Smooth(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3.0f - (2.0f * t));
        }

        /// <summary>
        /// Smootherstep: 6t⁵ - 15t⁴ + 10t³, flat at both ends in slope and curvature.
        /// </summary>
        public static float Smoother(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * t * ((t * ((t * 6.0f) - 15.0f)) + 10.0f);
        }

        public static float QuadEaseIn(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t;
        }

        public static float QuadEaseInOut(float t)
        {
            t = Mathf.Clamp01(t);
            return (t < 0.5f) ? (2.0f * t * t) : (1.0f - (Mathf.Pow((-2.0f * t) + 2.0f, 2.0f) * 0.5f));
        }

        public static float CubicEaseInOut(float t)
        {
            t = Mathf.Clamp01(t);
            return (t < 0.5f) ? (4.0f * t * t * t) : (1.0f - (Mathf.Pow((-2.0f * t) + 2.0f, 3.0f) * 0.5f));
        }

        public static float QuintEaseOut(float t)
        {
            t = Mathf.Clamp01(t);
            return 1.0f - Mathf.Pow(1.0f - t, 5.0f);
        }

        public static float ExpoEaseOut(float t)
        {
            t = Mathf.Clamp01(t);
            return (t >= 1.0f) ? 1.0f : (1.0f - Mathf.Pow(2.0f, -10.0f * t));
        }

        private static float CompensatedFraction(float strength, float deltaTime)
        {
            return 1.0f - Mathf.Exp(-strength * deltaTime);
        }
    }
}
