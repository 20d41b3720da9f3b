namespace OnlineServices.Contracts
{
  /// <summary>
  /// Offers a game hosted by a group to the server browser.
  /// </summary>
  public class RegisterServerParams
  {
    public string SessionToken { get; set; }
    public int NetworkVersion { get; set; }
    public string GroupId { get; set; }
    public string GameType { get; set; }
    public string Description { get; set; }
  }
}
