namespace Engine
{
    /// <summary>
    /// Debug log groups of the game design assets; each value is the 0xRRGGBB colour the group's
    /// entries are shown in.
    /// </summary>
    public enum DebugFilterType
    {
        Direction = 0x7ec8e3,
        Deployable = 0xe3a857,
        Mutator = 0x9b7fd4,
    }
}
