// Stand-in for the engine's UnityEngine.Networking.NetworkAnimator: the component that would send
// an Animator's parameters over the network. src/ only requires it on a GameObject; animation
// playback is plain here, so there is nothing of it to send.
namespace UnityEngine.Networking
{
    public class NetworkAnimator : NetworkBehaviour
    {
    }
}
