namespace OnlineServices.Contracts
{
  /// <summary>
  /// What the server answers a login with: the session token the later calls carry, the season
  /// state, the game configuration and the server's clock, as UTC text in the form
  /// yyyy-MM-ddTHH:mm:ssZ.
  /// </summary>
  public class LoginDetails
  {
    public string SessionToken { get; set; }
    public GameInfo GameInfo { get; set; }
    public ConfigurationResult GameConfigurationData { get; set; }
    public string ServerTime { get; set; }
  }
}
