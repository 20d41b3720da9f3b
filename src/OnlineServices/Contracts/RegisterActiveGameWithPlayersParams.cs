namespace OnlineServices.Contracts
{
  /// <summary>
  /// Tells the server that a matched game started, with whom, and how long matching took. The
  /// platform ids are comma separated.
  /// </summary>
  public class RegisterActiveGameWithPlayersParams
  {
    public string SessionToken { get; set; }
    public string RaceKey { get; set; }
    public string HostPlatformID { get; set; }
    public string GameLobbyId { get; set; }
    public int NetworkVersion { get; set; }
    public string GameType { get; set; }
    public GameRuleSet RuleSet { get; set; }
    public RankingType Ranking { get; set; }
    public int Team1Size { get; set; }
    public int Team2Size { get; set; }
    public int SecondsItTookToMatchmake { get; set; }
    public string PlatformIDs { get; set; }
  }
}
