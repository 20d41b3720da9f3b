using UnityEngine;
namespace GameDesign
{
    public class GDFX : MonoBehaviour
    {
    }
}
