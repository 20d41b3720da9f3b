/*
 * Kinds of vehicle customisation, from Emote = 0 to KillScreenGraphic.
 */
namespace Gameplay.Progression
{
    public enum EVehicleCustomisationType
    {
        Emote = 0,
        KillMarker,
        VehicleSkin,
        KillScreenGraphic
    }
}
