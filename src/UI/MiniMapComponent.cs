using UnityEngine;
namespace UI
{
    public class MiniMapComponent : MonoBehaviour
    {
    }
}
