namespace OnlineServices.Contracts
{
  /// <summary>
  /// Signs a player in with the platform's token: the client's protocol and network versions, the
  /// player's name and title, and the last season whose prize the client has handed out.
  /// </summary>
  public class LoginParams
  {
    public int ProtocolVersion { get; set; }
    public int NetworkVersion { get; set; }
    public AccountPlatformType PlatformType { get; set; }
    public string PlatformToken { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public int LastValidatedSeasonPrizeSeasonID { get; set; }
  }
}
