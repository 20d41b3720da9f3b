/// <summary>
/// Preparation kinds; Load is 0 and the default.
/// </summary>
public enum PreparationType : int
{
    Preparation_Load = 0,
    Preparation_Unload = 1,
    Preparation_LoadAndDecode = 2,
}
