/// <summary>
/// Node kind: default (0) or bus (1).
/// </summary>
public enum AkNodeType : int
{
    AkNodeType_Default = 0,
    AkNodeType_Bus = 1,
}
