namespace OnlineServices.Contracts
{
  /// <summary>
  /// A mutator by its type name, with its value when it has one.
  /// </summary>
  public class PlaylistMutator
  {
    public string Name { get; set; }
    public float? Parameter1 { get; set; }
  }
}
