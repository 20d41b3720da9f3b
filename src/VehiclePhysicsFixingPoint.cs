/*
 * Integer wheel indices matching VehicleEnum.eVehiclePhysicsFixingPoint; eVPFP_Noof is BackLeft +
 * 2, which is 4.
 */
using UnityEngine;

public class VehiclePhysicsFixingPoint
{
    public static readonly int eVPFP_FrontLeft = 0;
    public static readonly int eVPFP_FrontRight = 1;
    public static readonly int eVPFP_BackLeft = 2;
    public static readonly int eVPFP_BackRight = 3;
    public static readonly int eVPFP_Noof = eVPFP_BackLeft + 2;
}
