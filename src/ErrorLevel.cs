/// <summary>
/// Message (1) and Error (2) are bits, and All is 3, both together.
/// </summary>
public enum ErrorLevel : int
{
    ErrorLevel_Message = 1,
    ErrorLevel_Error = 2,
    ErrorLevel_All = 3,
}
