/*
 * Numbers the reward kinds from zero to five, with Duplicates last.
 */
namespace Progression.Shared
{
    public enum ERewardType
    {
        Emote = 0,
        KillMarker = 1,
        PlayerTitle = 2,
        VehicleSkin = 3,
        KillScreenGraphic = 4,
        Duplicates = 5
    }
}
