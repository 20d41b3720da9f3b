namespace OnlineServices.Contracts
{
  /// <summary>
  /// The player's progression points once the points were added.
  /// </summary>
  public class AddPointsResult
  {
    public int Points { get; set; }
  }
}
