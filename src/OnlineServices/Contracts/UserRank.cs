namespace OnlineServices.Contracts
{
  /// <summary>
  /// The asking player's place on the elite leaderboard.
  /// </summary>
  public class UserRank
  {
    public long Rank { get; set; }
  }
}
