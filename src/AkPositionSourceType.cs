/// <summary>
/// Position source: user-defined (0, the default) or game-defined (1).
/// </summary>
public enum AkPositionSourceType : int
{
    AkUserDef = 0,
    AkGameDef = 1,
}
