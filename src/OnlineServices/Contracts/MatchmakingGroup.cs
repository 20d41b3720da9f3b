namespace OnlineServices.Contracts
{
  /// <summary>
  /// One group of a match: its lobbies, how many players it brings, its team (from 1) and whether
  /// it hosts the game.
  /// </summary>
  public class MatchmakingGroup
  {
    public string GroupLobbyId { get; set; }
    public string GameLobbyId { get; set; }
    public int GroupSize { get; set; }
    public int Team { get; set; }
    public bool IsHost { get; set; }
  }
}
