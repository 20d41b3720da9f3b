namespace OnlineServices.Contracts
{
  /// <summary>
  /// Sets the title (a localisation tag) shown with the player's name.
  /// </summary>
  public class UpdateAccountTitleParams
  {
    public string SessionToken { get; set; }
    public string Title { get; set; }
  }
}
