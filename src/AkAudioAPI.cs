/// <summary>
/// Audio output APIs held as bits; AkAPI_Default is 7, which is all three bits (1 | 2 | 4) set at
/// once.
/// </summary>
public enum AkAudioAPI : int
{
    AkAPI_Wasapi = 1,
    AkAPI_XAudio2 = 2,
    AkAPI_DirectSound = 4,
    AkAPI_Default = 7,
}
