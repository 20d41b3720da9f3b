namespace OnlineServices.Contracts
{
  /// <summary>
  /// Puts a group into matchmaking for a game type, rule set and ranking.
  /// </summary>
  public class EnterMatchmaking2Params
  {
    public string SessionToken { get; set; }
    public string GroupLobbyId { get; set; }
    public string GameLobbyId { get; set; }
    public int NetworkVersion { get; set; }
    public string GameType { get; set; }
    public int GroupSize { get; set; }
    public int SkillLevel { get; set; }
    public GameRuleSet RuleSet { get; set; }
    public RankingType Ranking { get; set; }
    public bool IgnoreMinimumMatchRequirements { get; set; }
  }
}
