using UnityEngine;

namespace Engine
{
    public static class MatrixUtils
    {
        /// <summary>
        /// The ground-plane (XZ) directions that read as screen up and screen right for a camera
        /// transform, both of unit length. Forward comes from the camera's up vector, so a camera
        /// looking straight down still gives one; a level camera, whose up projects to nothing,
        /// uses its forward instead.
        /// </summary>
        public static void ProjectTransformOnGroundUsingUp(ref GenericTransform transform, out Vector3 forward, out Vector3 right)
        {
            forward = VectorUtils.ProjectVectorOnPlane(transform.Up, Vector3.up);
            if (forward.sqrMagnitude < 1e-6f)
            {
                forward = VectorUtils.ProjectVectorOnPlane(transform.Forward, Vector3.up);
            }
            forward.Normalize();

            right = Vector3.Cross(Vector3.up, forward);
        }
    }
}
