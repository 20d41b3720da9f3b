/*
 * Collects vehicle physics debug values and formats them as text. Every method except the two text
 * getters carries Conditional, so calls to it are dropped at compile time unless
 * ENABLE_DEBUG_DRAW, or ENABLE_DEBUG_LOG for WARN, is defined where it is called. Stat hooks write
 * into static arrays shared by all callers. VEHICLE_PHYSICS_DEBUG_RENDER_NEW_FRAME must run first
 * to allocate the per-wheel rows; wheel and body stats stored afterwards are read back by
 * GetWheelDebugText and GetBodyDebugText through one reused StringBuilder. VehicleEnum defines the
 * wheel, stat, state and render-type enumerations whose trailing Noof members size these arrays.
 */
using UnityEngine;
using System.Text;
using System.Diagnostics;
using Engine;
using GameDesign;

class VehicleDebug
{
    //-------------------

    static float HUDScreenScale = 0.04f;
    /// <summary>
    /// Static initialisers run in textual order, so HUDScreenScale is already 0.04 here and this
    /// value is 0.12.
    /// </summary>
    static float HUDGripScale = HUDScreenScale * 3f;
    static Vector3 HUDScreenPos = new Vector3(0.4f, 0f, 0.1f);
    /// <summary>
    /// A single builder reused by the HUD and both text getters; each clears it by setting Length
    /// to 0, and the getters return a separate string from ToString.
    /// </summary>
    static StringBuilder sb = new StringBuilder(string.Empty, 2048);

    /// <summary>
    /// Jagged array: the outer index is a wheel (eVehiclePhysicsFixingPoint) and the inner index a
    /// WheelDebugStat. Inner rows stay null until NEW_FRAME allocates them for the first
    /// k_eVPFP_Noof wheels.
    /// </summary>
    static Vector4[][] WheelDebugStats = new Vector4[VehicleEnum.k_eWDS_Noof][];
    /// <summary>
    /// One Vector4 per BodyDebugStat, indexed by the enum's integer value.
    /// </summary>
    static Vector4[] BodyDebugStats = new Vector4[VehicleEnum.k_eBDS_Noof];
    //-------------------

   [Conditional("ENABLE_DEBUG_DRAW")]
   public static void VALIDATE_VECTOR3(Vector3 vec)
    {
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VALIDATE_VECTOR4(Vector4 vec)
    {
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VALIDATE_MATRIX4(Matrix4x4 mat)
    {
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VALIDATE_MATRIX3(Matrix4x4 mat)
    {
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VALIDATE_FLOAT(float val)
    {
    }

    //------------

    [Conditional("ENABLE_DEBUG_LOG")]
    public static void WARN(bool condition, string message)
    {
        // When the condition is false, Debug.Break pauses the editor.
        if (condition == false)
        {
            UnityEngine.Debug.Break();
        }
    }

    //------------

	[Conditional("ENABLE_DEBUG_DRAW")]
	public static void DrawVehicleHUD(VehicleSimulator vehicleSimulator, MeshCollider meshCollider, GDVehiclePhysicsComponent physicsComponent)
	{

		Vector3 HUDBarSize = new Vector3(2f, 0f, 4f);
		// (2,0,4) × 0.5 × 0.04 gives (0.04, 0, 0.08).
		Vector3 vHUDOffsetT = HUDBarSize * 0.5f * HUDScreenScale;

		Vector3 throttleSizeT = HUDScreenScale * new Vector3(0, 0, vehicleSimulator.Context.m_controlInput.m_throttle);
		// Along x this is 0.4 + 0.04 + 0.05 = 0.49.
		Vector3 ThrottleOffsetT = HUDScreenPos + new Vector3(vHUDOffsetT.x + 0.05f, 0, 0);

		// Brake is negated, so its bar extends along -z, opposite to throttle.
		Vector3 brakeSizeT = HUDScreenScale * new Vector3(0, 0, -vehicleSimulator.Context.m_controlInput.m_brake);

		Vector3 steeringSizeT = HUDScreenScale * new Vector3(-vehicleSimulator.Context.m_controlInput.m_steering, 0, 0);
		// vHUDOffsetT.y is 0, so this point sits at z = 0.1 + 0.05 = 0.15.
		Vector3 steeringOffsetT = HUDScreenPos + new Vector3(0, 0, vHUDOffsetT.y + 0.05f);

		// Setting Length to 0 empties the shared builder before each line is formatted.
		sb.Length = 0;
		sb.AppendFormat("{0}: {1:F}", "Speed", vehicleSimulator.getBodyState().m_currentHorizontalSpeed.ToString());

		Vector3 hudPosText = HUDScreenPos + new Vector3(-vHUDOffsetT.x, 0, 0);

		sb.Length = 0;
		sb.AppendFormat("{0}: {1}", "State", vehicleSimulator.getDrivingState().ToString());
		// Each following text line moves 0.02 further along z.
		hudPosText.z += 0.02f;

		sb.Length = 0;
		sb.AppendFormat("{0}: {1}", "RPM", vehicleSimulator.getRPM());
		hudPosText.z += 0.02f;

		sb.Length = 0;
		sb.AppendFormat("{0}: {1}", "Traction Force", vehicleSimulator.m_engine.TotalTractionForce);
		hudPosText.z += 0.02f;

		sb.Length = 0;
		sb.AppendFormat("{0}: {1}", "Torque Ratio", vehicleSimulator.m_engine.TorqueRatio);
		hudPosText.z += 0.02f;

		sb.Length = 0;
		sb.AppendFormat("{0}: {1}", "Slip", vehicleSimulator.m_engine.SlipRatio);
		hudPosText.z += 0.02f;

		sb.Length = 0;
		sb.AppendFormat("{0}: {1}, ({2}:{3})", "Latency", physicsComponent.GetVehicleDataLatency(), physicsComponent.m_emergencySendCount, physicsComponent.m_normalSendCount);
		hudPosText.z += 0.02f;


	}

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void DrawGrip(VehiclePhysicsWheel thisWheel, Vector3 combinedTyreImpulse, float maxGrip)
    {
        // Returns early unless debugging is enabled on this wheel.
        if (thisWheel.getDebugEnabled() == false)
        {
            return;
        }

        Vector3 HUDBarSize = new Vector3(1f, 0f, 3f);
        // The wheel's local position is scaled into HUD units and offset to the HUD origin.
        Vector3 vHUDOffsetT = HUDScreenScale * MatrixHelper.GetPosition(ref thisWheel.m_localTransform);
        vHUDOffsetT += HUDScreenPos;

        Vector3 vLoad = thisWheel.getTyreSpaceLoad();

        // The steering angle is in radians, and AngleAxis takes degrees.
        Quaternion rot = Quaternion.AngleAxis(thisWheel.m_steeringAngle * Mathf.Rad2Deg, Vector3.up);
        Vector3 gripVectorAxisT = HUDGripScale * (rot * Vector3.forward);
        Vector3 gripVectorAxisB = HUDGripScale * (rot * Vector3.right);
        // MultiplyVector ignores translation, so the impulse is only rotated into the wheel's
        // frame.
        Vector3 forceT = thisWheel.m_worldTransform.inverse.MultiplyVector(combinedTyreImpulse);

    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_NEW_FRAME(VehicleSimulationState simulationState, Matrix4x4 matrix)
    {
       // When the debug flag is off, the whole method is skipped, and the wheel rows may stay
       // unallocated.
       if (simulationState.m_debugEnabled == false)
       {
           return;
       }

        for (int i = 0; i < VehicleEnum.k_eVPFP_Noof; i++)
        {
            // Each row is allocated once and reused on later frames.
            if (WheelDebugStats[i] == null)
            {
                WheelDebugStats[i] = new Vector4[VehicleEnum.k_eWDS_Noof];
            }
        }
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_BOX(VehicleSimulationState simulationState, VehicleEnum.eVehicleDebugRenderType debugRenderType, Transform transform, Vector3 extents)
    {
        if (simulationState.m_debugEnabled == false)
        {
            return;
        }

        // GetName returns the enum member's name as text.
        string debugType = System.Enum.GetName(typeof(VehicleEnum.eVehicleDebugRenderType), (int)debugRenderType);
    }


    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_LINE(VehicleSimulationState simulationState, VehicleEnum.eVehicleDebugRenderType debugRenderType, Vector3 position, Vector3 vector)
    {
        if (simulationState.m_debugEnabled == false)
        {
            return;
        }

        string debugType = System.Enum.GetName(typeof(VehicleEnum.eVehicleDebugRenderType), (int)debugRenderType);
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_LINE(VehicleSimulationState simulationState, VehicleEnum.eVehicleDebugRenderType debugRenderType, Vector4 position, Vector3 vector)
    {
        if (simulationState.m_debugEnabled == false)
        {
            return;
        }

        string debugType = System.Enum.GetName(typeof(VehicleEnum.eVehicleDebugRenderType), (int)debugRenderType);
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_MATRIX(VehicleSimulationState simulationState, VehicleEnum.eVehicleDebugRenderType debugRenderType, Vector3 position, Quaternion orientation)
    {
        if (simulationState.m_debugEnabled == false)
        {
            return;
        }

        // TRS with unit scale builds a pure position and rotation matrix.
        Matrix4x4 debugRender = Matrix4x4.TRS(position, orientation, Vector3.one);
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_MATRIX(VehicleSimulationState simulationState, VehicleEnum.eVehicleDebugRenderType debugRenderType, Matrix4x4 matrix)
    {
        if (simulationState.m_debugEnabled == false)
        {
            return;
        }

        string debugType = System.Enum.GetName(typeof(VehicleEnum.eVehicleDebugRenderType), (int)debugRenderType);
        // Column 3 of a TRS matrix holds its translation.
        Vector3 vec = matrix.GetColumn(3);
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_WHEEL_STAT(VehicleSimulationState simulationState, VehicleEnum.eVehiclePhysicsFixingPoint whichWheel, VehicleEnum.WheelDebugStat wheelDebugStat, float value)
    {
        if (simulationState.m_debugEnabled == false)
        {
            return;
        }

        // Writes only x. The wheel's row must exist, so NEW_FRAME must have run with debug enabled
        // first; otherwise this throws NullReferenceException.
        WheelDebugStats[(int)whichWheel][(int)wheelDebugStat].x = value;
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_BODY_STAT(VehicleSimulationState simulationState, VehicleEnum.BodyDebugStat bodyDebugStat, float value)
    {
        if (simulationState.m_debugEnabled == false)
        {
            return;
        }
        // Only x is set; y, z and w keep their earlier values.
        BodyDebugStats[(int)bodyDebugStat].x = value;
    }

    //------------

    [Conditional("ENABLE_DEBUG_DRAW")]
    public static void VEHICLE_PHYSICS_DEBUG_RENDER_BODY_STAT(VehicleSimulationState simulationState, VehicleEnum.BodyDebugStat bodyDebugStat, Vector3 value)
    {
        if (simulationState.m_debugEnabled == false)
        {
            return;
        }

        // The implicit Vector3-to-Vector4 conversion sets w to 0.
        BodyDebugStats[(int)bodyDebugStat] = value;
    }

    //------------

    public static string GetBodyDebugText()
    {
        sb.Length = 0;

        // Labels are matched to BodyDebugStat by position, so reorder both together; the trailing
        // "eBDS_Noof" label is never printed, because the loop stops at k_eBDS_Noof.
        string[] labels = new string[]
        {
            "eBDS_Position", "eBDS_DrivingState", "eBDS_Speed", "eBDS_BodyActive_ColEnabled",
            "eBDS_NetControlState", "eBDS_AngularVelocity", "eBDS_NumContacts", "eBDS_ContactHit",
            "eBDS_GroundAlignmentRequiredRotation", "eBDS_GroundAlignmentDamping", "eBDS_VehicleCollisionAntiSpin", "eBDS_VehicleCollisionTerrain",
            "eBDS_VehicleCollisionTerrainNormal", "eBDS_ResetCounter", "eBDS_NetStateChangeCounter", "eBDS_SubStepCounter",
            "eBDS_Noof"
        };

        for (int i = 0; i < VehicleEnum.k_eBDS_Noof; i++)
        {
            // The F specifier prints each component in fixed-point notation.
            sb.AppendFormat("{0}: ({1:F},{2:F},{3:F},{4:F})", labels[i], BodyDebugStats[i].x, BodyDebugStats[i].y, BodyDebugStats[i].z, BodyDebugStats[i].w);
            sb.AppendLine();
        }

        return sb.ToString();
    }

    //------------

	public static string GetWheelDebugText(int whichWheel)
	{
		// whichWheel must be a wheel index 0..3 whose row NEW_FRAME has allocated; a null row
		// throws.
		sb.Length = 0;

		// Matched to WheelDebugStat by position, so reorder both together.
		string[] labels = new string[]
		{
			"eWDS_SteeringAngle", "eWDS_SlipTween", "eWDS_GripGenerated", "eWDS_DriveGenerated",
			"eWDS_AppliedWheelImpulse", "eWDS_OnGround", "eWDS_SuspensionImpulse", "eWDS_BumpTween"
		};

		for (int i = 0; i < VehicleEnum.k_eWDS_Noof; i++)
		{
			sb.AppendFormat("{0}: ({1:F},{2:F},{3:F},{4:F})", labels[i], WheelDebugStats[whichWheel][i].x, WheelDebugStats[whichWheel][i].y, WheelDebugStats[whichWheel][i].z, WheelDebugStats[whichWheel][i].w);
			sb.AppendLine();
		}

		return sb.ToString();
	}

	//------------

}

public class VehicleEnum
{
    /// <summary>
    /// These values index the WheelDebugStats rows; eVPFP_Noof counts the wheels and equals 4.
    /// </summary>
    public enum eVehiclePhysicsFixingPoint
    {
        eVPFP_FrontLeft,
        eVPFP_FrontRight,
        eVPFP_BackLeft,
        eVPFP_BackRight,

        eVPFP_Noof
    };
    public const int k_eVPFP_Noof = (int)eVehiclePhysicsFixingPoint.eVPFP_Noof;

    public enum eVehicleNetControlState
    {
        /// <summary>
        /// Its only member, valued 16.
        /// </summary>
        eVehicleMaxNetControlState = 16
    };

    public enum WheelDebugStat
    {
        eWDS_SteeringAngle,
        eWDS_SlipTween,
        eWDS_GripGenerated,
        eWDS_DriveGenerated,
        eWDS_AppliedWheelImpulse,
        eWDS_OnGround,
        eWDS_SuspensionImpulse,
        eWDS_BumpTween,

        /// <summary>
        /// Count of wheel stats, 8; sizes each wheel row.
        /// </summary>
        eWDS_Noof
    };
    /// <summary>
    /// static readonly rather than const, so the count is read at run time.
    /// </summary>
    public static readonly int k_eWDS_Noof = (int)WheelDebugStat.eWDS_Noof;

    public enum BodyDebugStat
    {
        eBDS_Position,
        eBDS_DrivingState,
        eBDS_Speed,
        eBDS_BodyActive_ColEnabled,
        eBDS_NetControlState,
        eBDS_AngularVelocity,
        eBDS_NumContacts,
        eBDS_ContactHit,
        eBDS_GroundAlignmentRequiredRotation,
        eBDS_GroundAlignmentDamping,
        eBDS_VehicleCollisionAntiSpin,
        eBDS_VehicleCollisionTerrain,
        eBDS_VehicleCollisionTerrainNormal,
        eBDS_ResetCounter,
        eBDS_NetStateChangeCounter,
        eBDS_SubStepCounter,

        /// <summary>
        /// Count of body stats, 16; it must match the label list in GetBodyDebugText.
        /// </summary>
        eBDS_Noof
    };
    public static readonly int k_eBDS_Noof = (int)BodyDebugStat.eBDS_Noof;

    public enum VehicleDrivingState
    {
        eVDS_DISABLED,
        eVDS_DRIVING,
        eVDS_CRASHED,
        eVDS_LOW_JUMP,
        eVDS_HIGH_JUMP,
        eVDS_CRASHED_JUMP,

        eVDS_Noof
    };

    public enum VehicleCollisionType
    {
        eVCT_Ground,
        eVCT_Obstacle,
        eVCT_Fluff,
        eVCT_Vehicle,
        eVCT_Other,

        eVCT_Noof
    };

    public enum eVehicleDebugRenderType
    {
        eVDRT_Suspension,
        eVDRT_BumpStop,
        eVDRT_Grip,
        eVDRT_SelfRighting,
        eVDRT_FixingPoint,
        eVDRT_ContactPoint,
        eVDRT_SuspensionSpring,
        eVDRT_ExternalImpulse,
        eVDRT_Platform,
        eVDRT_ExtraGravity,
        eVDRT_Velocity,
        eVDRT_DerivedVelocity,
        eVDRT_PositionDelta,
        eVDRT_AngularVelocity,
        eVDRT_GFXWheelRayHit,
        eVDRT_GFXWheelRayMiss,
        eVDRT_RayCastOnGround,
        eVDRT_RayCastsNearGround,
        eVDRT_RayCastMissGround,
        eVDRT_CollisionFeedback,
        eVDRT_CollisionContact,
        eVDRT_AntiSnagSlideDir,
        eVDRT_AntiSnagSlideImpulse,
        eVDRT_AntiSnagVelDir,
        eVDRT_AntiSnagPreviousVel,
        eVDRT_AntiSnagContactNormal,
        eVDRT_GroundOrientation,
        eVDRT_CentreOfMass,
        eVDRT_NetworkT0,
        eVDRT_NetworkT1,
        eVDRT_NetworkT2,
        eVDRT_NetworkTarget,
        eVDRT_NetworkPositionImpulse,
        eVDRT_SteeringDirection,

        eVDRT_Noof
    };
}
