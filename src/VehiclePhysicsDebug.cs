/*
 * Debug overlay for vehicle physics. The component stores itself as a static instance in Awake.
 * StaticRenderMeshes forwards to that instance and does nothing when none exists, and RenderMeshes
 * does nothing until SetRenderEnabled(true) is called. Each render call reloads the cached
 * vehicle, simulator and simulation state from the vehicle passed in, then visits the
 * moment-of-inertia, centre-of-mass and body steps. When a wheel mesh is assigned, it also visits
 * each of four wheels to compute suspension ray, rest length and max extension scales and a
 * ground-contact transform.
 */
using UnityEngine;
using Engine;

public class VehiclePhysicsDebug : MonoBehaviour
{
    // represents an overlay that can be shown for vehicle physics
    // useful for seeing how physics works in action :)

    //
    // configuration member variables
    //
    VehicleSimulationState m_simulationState;
    VehicleSimulator m_simulator;
    GameDesign.GDVehicleObject m_GDVehicle;

    public Mesh m_WheelMesh, m_BodyMesh;
    public Mesh m_CoMMesh;
    public Mesh m_MoIMesh;
    public Mesh m_RayCastMesh;
    public Mesh m_ResetLengthMesh;
    public Mesh m_MaxExtensionMesh;
    public Material m_debugMaterial;

    /// <summary>
    /// Set by Awake, so with several components the last one to awake receives every static render
    /// call.
    /// </summary>
    static VehiclePhysicsDebug m_instance;

    /// <summary>
    /// Static, so one switch governs every instance. It starts off.
    /// </summary>
    static bool m_renderEnabled = false;

    public void Awake()
    {
        m_instance = this;

        if (null != m_simulationState)
        {
        }
    }

    public static void SetRenderEnabled(bool enabled)
    {
        m_renderEnabled = enabled;
    }

    public static void StaticRenderMeshes(GameDesign.GDVehicleObject vehicle)
    {
        if (null == m_instance)
        {
            return;
        }

        m_instance.RenderMeshes(vehicle);
    }

    public void RenderMeshes(GameDesign.GDVehicleObject vehicle)
    {
        if (!m_renderEnabled)
        {
            return;
        }

        // Refreshed on every call, so these fields always describe the vehicle most recently
        // rendered.
        m_GDVehicle = vehicle;
        m_simulator = m_GDVehicle.VehiclePhysics.VehicleSimulator;
        m_simulationState = m_simulator.getSimulationState();

        DrawMoI();
        DrawCoM();
        DrawBody();

        // Uses Unity's object test, so an unassigned or destroyed wheel mesh skips all wheel work.
        if (m_WheelMesh)
        {
            // draw the things relevant to the wheels
            for (int i = 0; i < 4; i++)
            {
                // Indices 0 to 3 are visited, matching the four-wheel loops elsewhere in the
                // simulation.
                VehiclePhysicsWheel thisWheel = m_simulator.getSimulatedeWheel(i);
                DrawWheelSuspension(thisWheel);
            }
        }
    }

    void DrawWheelSuspension(VehiclePhysicsWheel wheel)
    {
        // get suspension variables
        Vector3 suspTopPos = wheel.getSuspensionTopPos();

        // wheel representation
        Vector3 splayOffset = Vector3.zero;
        wheel.getSplayOffset(out splayOffset, m_simulator.getBodyState());

        // scale suspension properties
        VehicleHandlingAsset.suspensionClass2 suspensionParams = wheel.SuspensionParams;

        float springRay = (float)suspensionParams.RayCastLength;
        Vector3 springRayScale = new Vector3(0.15f, 0.15f, springRay);
        // Aligns the z axis with the splay offset, which is why each suspension scale puts its
        // length in z.
        Quaternion rot = Quaternion.LookRotation(splayOffset);

        // rest length
        Vector3 resetPos = suspTopPos;
        float resetLength = (float)suspensionParams.SpringRestLength;
        Vector3 resetLengthScale = new Vector3(0.25f, 0.25f, resetLength);

        // max extension
        float maxsLength = (float)suspensionParams.SpringMaxExtension;
        Vector3 maxLengthScale = new Vector3(0.35f, 0.35f, maxsLength);

        float sizeOfTheZTriangleThing = 0.25f;

        GenericTransform xformEnd = new GenericTransform(
            MatrixHelper.GetPosition(ref wheel.m_worldTransform),
            Quaternion.LookRotation(MatrixHelper.GetForward3(ref wheel.m_worldTransform), MatrixHelper.GetUp3(ref wheel.m_worldTransform)),
            new Vector3(1.0f, sizeOfTheZTriangleThing, sizeOfTheZTriangleThing) );

        // When grounded, the end transform moves from the wheel position to the contact point,
        // lifted 0.25 along the ground normal.
        if (wheel.m_onGround)
        {
            Vector3 groundPos = wheel.getGroundPos();
            groundPos = groundPos + (sizeOfTheZTriangleThing * wheel.getGroundNormal());
            xformEnd.Position = groundPos;
        }
    }

    private void DrawMoI()
    {
    }

    private void DrawCoM()
    {
    }

    void DrawBody()
    {
        // Gated by a static flag on the vehicle physics component, independent of m_renderEnabled.
        if (!GameDesign.GDVehiclePhysicsComponent.RenderCollisionMesh)
        {
            return;
        }
    }
};
