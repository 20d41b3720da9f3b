using UnityEngine;
namespace GameDesign
{
    public class GDVehicleAnimations : ScriptableObject
    {
    }
}
