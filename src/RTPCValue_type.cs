/// <summary>
/// Value scopes 0 to 4, with Default as the zero value.
/// </summary>
public enum RTPCValue_type : int
{
    RTPCValue_Default = 0,
    RTPCValue_Global = 1,
    RTPCValue_GameObject = 2,
    RTPCValue_PlayingID = 3,
    RTPCValue_Unavailable = 4,
}
