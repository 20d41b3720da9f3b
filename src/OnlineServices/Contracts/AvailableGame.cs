namespace OnlineServices.Contracts
{
  /// <summary>
  /// A registered game: the group that hosts it and its description.
  /// </summary>
  public class AvailableGame
  {
    public string GroupId { get; set; }
    public string Description { get; set; }
  }
}
