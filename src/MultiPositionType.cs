/// <summary>
/// Multi-position kinds; single source is 0 and the default.
/// </summary>
public enum MultiPositionType : int
{
    MultiPositionType_SingleSource = 0,
    MultiPositionType_MultiSources = 1,
    MultiPositionType_MultiDirections = 2,
}
