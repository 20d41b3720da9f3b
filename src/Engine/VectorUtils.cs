using UnityEngine;

namespace Engine
{
    public static class VectorUtils
    {
        /// <summary>
        /// Yaw of the vector in degrees about the up axis, measured from +Z towards +X (so +X is
        /// 90), in -180..180; y is ignored. The inverse of CreateUnitVectorInZXPlane.
        /// </summary>
        public static float AngleOfVectorInZXPlane(Vector3 vector)
        {
            return Mathf.Atan2(vector.x, vector.z) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Unit vector on the ground plane at the given yaw in degrees (0 is +Z, 90 is +X).
        /// </summary>
        public static Vector3 CreateUnitVectorInZXPlane(float angle)
        {
            float radians = angle * Mathf.Deg2Rad;
            return new Vector3(Mathf.Sin(radians), 0.0f, Mathf.Cos(radians));
        }

        /// <summary>
        /// The vector with its component along planeNormal removed; planeNormal must be of unit
        /// length.
        /// </summary>
        public static Vector3 ProjectVectorOnPlane(Vector3 vector, Vector3 planeNormal)
        {
            return vector - (planeNormal * Vector3.Dot(vector, planeNormal));
        }

        /// <summary>
        /// Where a projectile fired now from shooterPosition (moving with shooterVelocity, plus
        /// projectileSpeed in its own direction) meets a target moving in a straight line. False,
        /// with the target's current position, when the projectile can never catch it.
        /// </summary>
        public static bool CalculateInterceptionPoint(Vector3 targetPosition, Vector3 targetVelocity, Vector3 shooterPosition, Vector3 shooterVelocity, float projectileSpeed, out Vector3 interceptionPoint)
        {
            Vector3 offset = targetPosition - shooterPosition;
            Vector3 relativeVelocity = targetVelocity - shooterVelocity;

            // |offset + relativeVelocity * t| = projectileSpeed * t, solved for the smallest t > 0.
            float a = Vector3.Dot(relativeVelocity, relativeVelocity) - (projectileSpeed * projectileSpeed);
            float b = 2.0f * Vector3.Dot(offset, relativeVelocity);
            float c = Vector3.Dot(offset, offset);

            float time = -1.0f;
            if (Mathf.Abs(a) < 1e-6f)
            {
                if (Mathf.Abs(b) > 1e-6f)
                {
                    time = -c / b;
                }
            }
            else
            {
                float discriminant = (b * b) - (4.0f * a * c);
                if (discriminant >= 0.0f)
                {
                    float root = Mathf.Sqrt(discriminant);
                    float t0 = (-b - root) / (2.0f * a);
                    float t1 = (-b + root) / (2.0f * a);
                    float tMin = Mathf.Min(t0, t1);
                    float tMax = Mathf.Max(t0, t1);
                    time = (tMin > 0.0f) ? tMin : tMax;
                }
            }

            if (time <= 0.0f)
            {
                interceptionPoint = targetPosition;
                return false;
            }

            interceptionPoint = targetPosition + (relativeVelocity * time);
            return true;
        }
    }
}
