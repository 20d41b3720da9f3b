namespace OnlineServices.Contracts
{
  /// <summary>
  /// Takes a group back out of the matchmaking it entered.
  /// </summary>
  public class CancelMatchmakingParams
  {
    public string SessionToken { get; set; }
    public string GroupLobbyId { get; set; }
    public int NetworkVersion { get; set; }
    public string GameType { get; set; }
    public GameRuleSet RuleSet { get; set; }
    public RankingType Ranking { get; set; }
  }
}
