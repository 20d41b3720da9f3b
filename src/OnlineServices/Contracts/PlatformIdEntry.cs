namespace OnlineServices.Contracts
{
  /// <summary>
  /// Holds a single platform ID; null until set.
  /// </summary>
  public class PlatformIdEntry
  {
    public string PlatformId { get; set; }
  }
}
