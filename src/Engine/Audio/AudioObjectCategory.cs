/*
 * Audio object categories numbered 0 to 7, with Ui as the zero default.
 */
namespace Engine.Audio
{
    public enum AudioObjectCategory : int
    {
        Ui = 0,
        Viewport = 1,
        Music = 2,
        Shared = 3,
        Powerups = 4,
        Pickups = 5,
        Track = 6,
        Managed = 7,
    }
}
