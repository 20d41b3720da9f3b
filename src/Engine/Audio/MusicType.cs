/*
 * Music kinds numbered 0 to 5, with Boot as the default.
 */
namespace Engine.Audio
{
    public enum MusicType : int
    {
        Boot = 0,
        FrontEnd = 1,
        LoadingToRace = 2,
        LoadingToFE = 3,
        Race = 4,
        PostRace = 5,
    }
}
