using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// Named numbers the server sets for the game (matchmaking timeouts, what is on offer...).
  /// </summary>
  public class ServerValues
  {
    public List<ServerValue> Entries { get; set; }
  }
}
