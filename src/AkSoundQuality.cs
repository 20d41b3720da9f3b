/// <summary>
/// Sound quality setting where High is 0, so a zero default means high quality.
/// </summary>
public enum AkSoundQuality : int
{
    AkSoundQuality_High = 0,
    AkSoundQuality_Low = 1,
}
