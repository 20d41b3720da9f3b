using UnityEngine;
namespace GameDesign
{
    public class GDLaserParticleComponent : MonoBehaviour
    {
    }
}
