// Stand-in for the sound middleware's AkCallbackType: the flags of the callbacks asked for when
// an event is posted.
[System.Flags]
public enum AkCallbackType
{
    AK_EndOfEvent = 0x0001,
    AK_Marker = 0x0004
}
