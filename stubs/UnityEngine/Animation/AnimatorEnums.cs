// Stand-in for the engine's Animator settings enums.
namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        UnscaledTime = 2
    }
}
