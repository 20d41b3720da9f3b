/*
 * Track zone kinds; NoReset is 0 and so the default.
 */
namespace Engine
{
    public enum TrackSpaceZoneType : int
    {
        NoReset = 0,
        ResetBackwards = 1,
    }
}
