namespace OnlineServices.Contracts
{
  /// <summary>
  /// Both parts are null until set.
  /// </summary>
  public class GameInfo
  {
    public SeasonInfo SeasonInfo { get; set; }
    public ScoreInfo ScoreInfo { get; set; }
  }
}
