namespace Engine
{
    /// <summary>
    /// A debug log entry's colour for DebugLogOptions, given as its 0xRRGGBB number.
    /// </summary>
    public enum DebugLogType
    {
    }
}
