namespace OnlineServices.Contracts
{
  /// <summary>
  /// Holds only the current season ID; 0 until set.
  /// </summary>
  public class ScoreInfo
  {
    public int CurrentSeasonID { get; set; }
  }
}
