namespace OnlineServices.Contracts
{
  /// <summary>
  /// What the server answers a GetEliteRank call with; the game reads nothing from it.
  /// </summary>
  public class UserRank
  {
  }
}
