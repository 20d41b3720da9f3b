using UnityEngine;
namespace GameDesign
{
    public class GDVehicleFXController : MonoBehaviour
    {
    }
}
