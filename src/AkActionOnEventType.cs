/// <summary>
/// Actions that can be applied to a playing event, stored as int values 0 to 4; Stop is 0 and is
/// the default.
/// </summary>
public enum AkActionOnEventType : int
{
    AkActionOnEventType_Stop = 0,
    AkActionOnEventType_Pause = 1,
    AkActionOnEventType_Resume = 2,
    AkActionOnEventType_Break = 3,
    AkActionOnEventType_ReleaseEnvelope = 4,
}
