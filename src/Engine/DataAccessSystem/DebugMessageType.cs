namespace Engine.DataAccessSystem
{
    /// <summary>
    /// The kinds of the data access system's log entries, each a 0xRRGGBB colour on its own
    /// channel, so that kinds combined with | mix their colours.
    /// </summary>
    [System.Flags]
    public enum DebugMessageType
    {
        Data = 0x0000ff,
        Online = 0x00ff00,
    }
}
