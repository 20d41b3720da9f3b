namespace OnlineServices.Contracts
{
  /// <summary>
  /// Asks for the rows of the elite leaderboard from a rank on.
  /// </summary>
  public class GetEliteParams
  {
    public string SessionToken { get; set; }
    public int StartRank { get; set; }
    public int NumResults { get; set; }
  }
}
