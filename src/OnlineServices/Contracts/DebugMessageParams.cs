namespace OnlineServices.Contracts
{
  /// <summary>
  /// Request parameters: the session token and the message text.
  /// </summary>
  public class DebugMessageParams
  {
    public string SessionToken { get; set; }
    public string Message { get; set; }
  }
}
