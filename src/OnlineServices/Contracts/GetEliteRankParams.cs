namespace OnlineServices.Contracts
{
  /// <summary>
  /// The request carries only the session token.
  /// </summary>
  public class GetEliteRankParams
  {
    public string SessionToken { get; set; }
  }
}
