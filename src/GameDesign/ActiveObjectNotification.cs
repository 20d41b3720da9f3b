namespace GameDesign
{
    /// <summary>
    /// Members take their numeric values from their order, so inserting one renumbers those after
    /// it.
    /// </summary>
    public enum ActiveObjectNotification
    {
        BombSpawned,
        BombTaken,
        BombDropped,
        BombScored,

        FlagScored,
        FlagTaken,
        FlagDropped,
        FlagReturned,

        TerritoryActivating,
        TerritoryActive,
        TerritoryTimeRemaining
    }
}
