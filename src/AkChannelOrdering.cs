/// <summary>
/// Channel ordering choice: standard (0, the default) or run-time (1).
/// </summary>
public enum AkChannelOrdering : int
{
    ChannelOrdering_Standard = 0,
    ChannelOrdering_RunTime = 1,
}
