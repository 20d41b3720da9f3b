using UnityEngine;

namespace Engine
{
    public static class QuaternionHelper
    {
        /// <summary>
        /// Unit length; a zero quaternion gives the identity.
        /// </summary>
        public static Quaternion Normalise(Quaternion q)
        {
            float length = Mathf.Sqrt((q.x * q.x) + (q.y * q.y) + (q.z * q.z) + (q.w * q.w));
            if (length < 1e-8f)
            {
                return Quaternion.identity;
            }
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        public static Matrix4x4 ToMatrix4x4(Vector3 translation, Quaternion q)
        {
            return Matrix4x4.TRS(translation, q, Vector3.one);
        }

        /// <summary>
        /// The rotation from 'from' to 'to' in from's own frame: from * result == to.
        /// </summary>
        public static void calculateOrientationBetweenQuaternions(Quaternion from, Quaternion to, out Quaternion result)
        {
            result = Quaternion.Inverse(from) * to;
        }

        /// <summary>
        /// Unit axis and angle in radians of the shorter way round (0 to pi); no rotation gives a
        /// zero axis and angle.
        /// </summary>
        public static void convertQuaternionToAxisAndAngle(Quaternion q, out Vector3 axis, out float angle)
        {
            q = Normalise(q);
            if (q.w < 0.0f)
            {
                q = new Quaternion(-q.x, -q.y, -q.z, -q.w);
            }

            float sinHalfAngle = Mathf.Sqrt((q.x * q.x) + (q.y * q.y) + (q.z * q.z));
            if (sinHalfAngle < 1e-6f)
            {
                axis = Vector3.zero;
                angle = 0.0f;
                return;
            }

            axis = new Vector3(q.x, q.y, q.z) / sinHalfAngle;
            angle = 2.0f * Mathf.Atan2(sinHalfAngle, q.w);
        }
    }
}
