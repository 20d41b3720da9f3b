/*
 * Level layers: the shared art and design layers are 0 and 1, followed by one layer per game mode
 * from 2 to 10.
 */
namespace Engine
{
    public enum LevelLayer : int
    {
        MainArt = 0,
        MainDesign = 1,
        Race = 2,
        TeamDeathmatch = 3,
        Elimination = 4,
        Bounty = 5,
        CaptureTheFlag = 6,
        BombDelivery = 7,
        Territories = 8,
        LocalDeathmatch = 9,
        TutorialBattle = 10,
    }
}
