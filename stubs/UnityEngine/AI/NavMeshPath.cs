// Stand-in for the engine's NavMeshPath: the corners of a path that NavMesh.CalculatePath found, and
// whether it reaches its target.
namespace UnityEngine
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_corners = new Vector3[0];
        internal NavMeshPathStatus m_status = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners
        {
            get { return (Vector3[])m_corners.Clone(); }
        }

        public NavMeshPathStatus status
        {
            get { return m_status; }
        }

        public void ClearCorners()
        {
            m_corners = new Vector3[0];
            m_status = NavMeshPathStatus.PathInvalid;
        }
    }
}
