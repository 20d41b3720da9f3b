// Stand-in for the engine's MeshRenderer: draws the mesh of the object's MeshFilter.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        internal override bool GetLocalBounds(out Bounds bounds)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            bounds = mesh != null ? mesh.bounds : new Bounds();
            return mesh != null;
        }
    }
}
