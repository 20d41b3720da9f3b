/*
 * Whenever the gate's object enters the Triggered status, passes the objects intersecting the gate
 * to each linked kill component. Those components can then act on the vehicles involved.
 */
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Component that tracks which objects are touching a laser gate for any interactions via other script components.
    /// </summary>
    [DisallowMultipleComponent]
    public class GDLaserGateTrackingComponent : GDComponent
    {
        [SerializeField]
        private GDLaserGateKillComponentArray m_killComponent = new GDLaserGateKillComponentArray(1);

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);
            self.OnObjectStatusChanged += this.OnObjectStatusChanged;
        }

        public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            // Other status changes are ignored. Every listed kill component receives the same
            // intersecting-object list.
            if (newStatus == GDObjectStatus.Triggered)
            {
                var count = m_killComponent.Length;
                for (int Idx = 0; Idx < count; ++Idx)
                {
                    m_killComponent[Idx].AddCollidingObjects(context.IntersectingObjects);
                }
            }
        }
    }
}
