namespace OnlineServices.Contracts
{
  /// <summary>
  /// DisplayOffset is added to the season id before the season number shown to players is worked
  /// out from it.
  /// </summary>
  public class SeasonInfo
  {
    public bool IsSeasonActive { get; set; }
    public int DisplayOffset { get; set; }
  }
}
