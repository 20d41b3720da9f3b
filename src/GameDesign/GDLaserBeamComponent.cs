using UnityEngine;
namespace GameDesign
{
    public class GDLaserBeamComponent : MonoBehaviour
    {
    }
}
