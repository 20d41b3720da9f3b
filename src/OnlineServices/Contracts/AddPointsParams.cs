namespace OnlineServices.Contracts
{
  /// <summary>
  /// Points to add to the player's progression.
  /// </summary>
  public class AddPointsParams
  {
    public string SessionToken { get; set; }
    public int Points { get; set; }
  }
}
