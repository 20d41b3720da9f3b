/// <summary>
/// Channel configuration kinds; Anonymous is 0 and therefore the default value.
/// </summary>
public enum AkChannelConfigType : int
{
    AK_ChannelConfigType_Anonymous = 0,
    AK_ChannelConfigType_Standard = 1,
    AK_ChannelConfigType_Ambisonic = 2,
}
