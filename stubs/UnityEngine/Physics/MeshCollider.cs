// Stand-in for the engine's MeshCollider: rays meet its mesh's triangles; other queries use the
// mesh's bounds as an oriented box.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override PhysicsShape GetShape()
        {
            Mesh mesh = sharedMesh;
            if (mesh == null)
                return null;
            Vector3 min;
            Vector3 max;
            mesh.GetVertexBounds(out min, out max);
            Vector3 scale = transform.lossyScale;
            PhysicsShape shape = PhysicsShape.Box(transform.TransformPoint((min + max) * 0.5f), transform.rotation, Vector3.Scale(AbsScale(scale), (max - min) * 0.5f));
            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;
            if (triangles.Length >= 3)
            {
                shape.m_triangles = new Vector3[triangles.Length];
                for (int i = 0; i < triangles.Length; i++)
                    shape.m_triangles[i] = transform.TransformPoint(vertices[triangles[i]]);
            }
            return shape;
        }
    }
}
