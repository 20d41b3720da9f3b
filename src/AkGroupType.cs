/// <summary>
/// Group kind: switch (0, the default) or state (1).
/// </summary>
public enum AkGroupType : int
{
    AkGroupType_Switch = 0,
    AkGroupType_State = 1,
}
