namespace Engine
{
    /// <summary>
    /// Debug log entries of the data access objects.
    /// </summary>
    public static class DebugManager_Log
    {
        /// <summary>
        /// Each value is the 0xRRGGBB colour the entry's log lines are shown in.
        /// </summary>
        public enum EEntry
        {
            Data_Stats = 0x5fb8a6,
            Data_Season = 0xb58fd6,
            Data_Progression = 0xd6c26b,
        }
    }
}
