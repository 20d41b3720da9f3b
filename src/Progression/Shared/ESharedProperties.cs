/*
 * Groups a listener port value, 8383, with two command codes following it.
 */
namespace Progression.Shared
{
    public enum ESharedProperties
    {
        ListenerPort = 8383,
        Command_GetProperties = 8384,
        Command_SetProperties = 8385,
    }
}
