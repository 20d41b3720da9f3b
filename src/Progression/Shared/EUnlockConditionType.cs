namespace Progression.Shared
{
    public enum EUnlockConditionType
    {
        /// <summary>
        /// Each reward has exactly one unlock route.
        /// </summary>
        Default = 0,        // the reward is unlocked from the start without any conditions
        Box = 1,            // unlocking the reward by opening a box
        Achievement = 2,    // unlocking the reward by unlocking the achievement
        DLC = 3,            // unlocking the reward by owning the dlc
        Prize = 4,          // unlocked it by winning it from a promotion
    }

}
