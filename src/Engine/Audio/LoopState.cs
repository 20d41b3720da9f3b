/*
 * Loop states; Active is 0, so a default LoopState reads as active.
 */
namespace Engine.Audio
{
    public enum LoopState : int
    {
        eLoopState_Active = 0,
        eLoopState_RequestActive = 1,
        eLoopState_Inactive = 2,
    }
}
