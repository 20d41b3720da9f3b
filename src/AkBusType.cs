/// <summary>
/// Bus kinds start at 1, so a zero-initialized AkBusType matches no named member.
/// </summary>
public enum AkBusType : int
{
    AkBusType_Master = 1,
    AkBusType_Primary = 2,
}
