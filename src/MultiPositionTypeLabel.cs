/// <summary>
/// Mode labels 0 to 2, with Simple_Mode as the default.
/// </summary>
public enum MultiPositionTypeLabel : int
{
    Simple_Mode = 0,
    Large_Mode = 1,
    MultiPosition_Mode = 2,
}
