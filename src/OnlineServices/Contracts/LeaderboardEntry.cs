namespace OnlineServices.Contracts
{
  /// <summary>
  /// One player's row of a leaderboard as the server sends it. The prestige and level come from
  /// the player's own client, so they are not checked by the server.
  /// </summary>
  public class LeaderboardEntry
  {
    public string PlatformID { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public int Points { get; set; }
    public int Division { get; set; }
    public int UntrustedPrestige { get; set; }
    public int UntrustedLevel { get; set; }
  }
}
