/*
 * Network message ids; Highest is 49, one above TimeSyncMessage.
 */
namespace Engine
{
    public enum NetworkMessageType : int
    {
        TimeSyncMessage = 48,
        Highest = 49,
    }
}
