namespace OnlineServices.Contracts
{
  /// <summary>
  /// A named integer; Value is 0 until set.
  /// </summary>
  public class ServerValue
  {
    public string Name { get; set; }
    public int Value { get; set; }
  }
}
