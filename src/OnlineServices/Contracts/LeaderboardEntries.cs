using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// A leaderboard read: the rows asked for, and the asking player's own rank and score, which
  /// hold even when the player is not among the rows.
  /// </summary>
  public class LeaderboardEntries
  {
    public List<LeaderboardEntry> Entries { get; set; }
    public long PlayerRank { get; set; }
    public long PlayerScore { get; set; }
  }
}
