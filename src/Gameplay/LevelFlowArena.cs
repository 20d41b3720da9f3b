namespace Gameplay
{
    /// <summary>
    /// Base of the arena game modes (bomb delivery, bounty, capture the flag, local deathmatch,
    /// team deathmatch and territory).
    /// </summary>
    public abstract class LevelFlowArena : LevelFlow
    {
        public LevelFlowArena(LevelFlowSystem system) : base(system)
        {
        }
    }
}
