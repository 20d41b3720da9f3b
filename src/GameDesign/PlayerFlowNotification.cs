namespace GameDesign
{
    /// <summary>
    /// The player flow events: an overtake, and the end of a vehicle's death.
    /// </summary>
    public enum PlayerFlowNotification
    {
        Overtake,
        DeathFinished
    }
}
