namespace OnlineServices.Contracts
{
  /// <summary>
  /// What the server answers an AddPoints call with; the game reads nothing from it.
  /// </summary>
  public class AddPointsResult
  {
  }
}
