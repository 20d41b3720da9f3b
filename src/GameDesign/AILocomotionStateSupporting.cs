/*
 * Escorts a vehicle by steering toward a point held at a fixed offset in that vehicle's local
 * frame. Setup computes the offset once, and each Update turns it into a world point, so the
 * destination moves and turns with the escorted vehicle. OnNavigationComplete is empty, so
 * arriving never ends the state. The state only switches to idle when the escorted vehicle is null
 * or destroyed.
 */
using UnityEngine;
namespace GameDesign
{
    public class AILocomotionStateSupporting : AILocomotionStateNavigating
    {
        /// <summary>
        /// A wider arrival radius used only while the dynamic path has exactly two corners.
        /// </summary>
        private const float c_supportFinalWaypointRadius = 10f;
        private float m_radius;
        private GDVehicleObject m_vehicleToSupport;
        private Vector3 m_relativeSupportOffset;

        //-------------------------------------------------------------------------
        public AILocomotionStateSupporting(VehicleAILogicBattle ai) : base(ai)
        {
        }

        //-------------------------------------------------------------------------
        public void Setup(GDVehicleObject vehicleToSupport, float radius, float sitAtDestinationTime = 0f)
        {
            NavigationSetup(sitAtDestinationTime);
            m_vehicleToSupport = vehicleToSupport;
            m_radius = radius;
            // The offset is computed once here and reused every Update. A null vehicleToSupport
            // throws at this line, so the check in Update only covers losing the vehicle later.
            m_relativeSupportOffset = GetSupportPosition(m_vehicleToSupport.transform, m_radius);
        }

        //-------------------------------------------------------------------------
        public override void OnNavigationComplete()
        {
        }

        //-------------------------------------------------------------------------
        public override void Update()
        {
            if (m_dynamicPath.Corners.Count == 2)
            {
                WaypointRadius = c_supportFinalWaypointRadius;
            }
            else
            {
                WaypointRadius = DefaultWaypointRadius;
            }

            // This runs after the radius update, so the radius may change on the frame the state
            // exits.
            if (m_vehicleToSupport == null || m_vehicleToSupport.IsDestroyed)
            {
                m_ai.LocStateIdle.Setup();
                m_ai.ChangeLocomotionState(m_ai.LocStateIdle);
                return;
            }

            SetTarget(m_vehicleToSupport, m_vehicleToSupport.CachedTransformPoint(m_relativeSupportOffset));
            base.Update();
        }
    }
}
