/*
 * Nine audio category kinds numbered 0 to 8, with Core as the zero default.
 */
namespace Engine.Audio
{
    public enum CategoryType : int
    {
        Core = 0,
        Vehicle = 1,
        FrontEnd = 2,
        Hud = 3,
        Music = 4,
        Physics = 5,
        Powerups = 6,
        World = 7,
        Vocalisation = 8,
    }
}
