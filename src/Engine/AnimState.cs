/*
 * Four display states of an animated element; eHidden (0) is the default.
 */
namespace Engine
{
    public enum AnimState : int
    {
        eHidden = 0,
        eAnimatingOn = 1,
        eAnimatingOff = 2,
        eVisible = 3,
    }
}
