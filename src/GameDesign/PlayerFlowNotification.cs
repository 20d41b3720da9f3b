namespace GameDesign
{
    /// <summary>
    /// Overtake is the only player flow event so far.
    /// </summary>
    public enum PlayerFlowNotification
    {
        Overtake
    }
}
