/// <summary>
/// Seventeen subsystem groups numbered 0 to 16 without gaps: level groups first, then racing and
/// battle, then individual modes and tutorials.
/// </summary>
public enum GameSubsystemGroup : int
{
    LevelIncludingLoading = 0,
    Level = 1,
    NetworkedLevel = 2,
    VehicleSpawning = 3,
    Racing = 4,
    Battle = 5,
    Race = 6,
    Elimination = 7,
    TeamDeathmatch = 8,
    CaptureTheFlag = 9,
    KingOfTheHill = 10,
    Bounty = 11,
    BombDelivery = 12,
    Territory = 13,
    LocalDeathmatch = 14,
    TutorialRace = 15,
    TutorialBattle = 16,
}
