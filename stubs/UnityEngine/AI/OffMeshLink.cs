// Stand-in for the engine's OffMeshLink: a hand-placed link between two points of the navigation
// mesh. NavMesh.CalculatePath may route through an activated link.
namespace UnityEngine
{
    public sealed class OffMeshLink : Behaviour
    {
        public Transform startTransform { get; set; }

        public Transform endTransform { get; set; }

        public bool biDirectional { get; set; } = true;

        public bool activated { get; set; } = true;

        public float costOverride { get; set; }

        /// <summary>True while the link can be used: enabled, activated, and with both ends set.</summary>
        internal bool IsUsable
        {
            get { return isActiveAndEnabled && activated && startTransform != null && endTransform != null; }
        }
    }
}
