using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Reads and writes the parts of a rigid transform matrix: the columns are the right, up and
    /// forward axes and the position.
    /// </summary>
    public static class MatrixHelper
    {
        public static Vector3 GetRight3(ref Matrix4x4 matrix)
        {
            return new Vector3(matrix.m00, matrix.m10, matrix.m20);
        }

        public static Vector3 GetUp3(ref Matrix4x4 matrix)
        {
            return new Vector3(matrix.m01, matrix.m11, matrix.m21);
        }

        public static Vector3 GetForward3(ref Matrix4x4 matrix)
        {
            return new Vector3(matrix.m02, matrix.m12, matrix.m22);
        }

        public static Vector3 GetPosition(ref Matrix4x4 matrix)
        {
            return new Vector3(matrix.m03, matrix.m13, matrix.m23);
        }

        public static void SetPosition(ref Matrix4x4 matrix, Vector3 position)
        {
            matrix.m03 = position.x;
            matrix.m13 = position.y;
            matrix.m23 = position.z;
        }

        /// <summary>
        /// The rotation of the matrix's forward and up axes.
        /// </summary>
        public static Quaternion QuaternionFromMatrix(ref Matrix4x4 matrix)
        {
            return Quaternion.LookRotation(GetForward3(ref matrix), GetUp3(ref matrix));
        }

        /// <summary>
        /// The point at local offset (x, y, z), scaled, rotated and moved by the matrix.
        /// </summary>
        public static void GetPositionWithScaledLocalOffset(ref Vector3 position, float x, float y, float z, ref Matrix4x4 matrix)
        {
            position = matrix.MultiplyPoint3x4(new Vector3(x, y, z));
        }

        /// <summary>
        /// The local offset (x, y, z) turned by the matrix's rotation (and scale), without its
        /// position.
        /// </summary>
        public static void GetRotatedPositionOffset(ref Vector3 offset, float x, float y, float z, ref Matrix4x4 matrix)
        {
            offset = matrix.MultiplyVector(new Vector3(x, y, z));
        }
    }
}
