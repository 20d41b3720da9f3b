using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// Asks for the leaderboard rows of the players named by their platform ids.
  /// </summary>
  public class GetFriendsParams
  {
    public string SessionToken { get; set; }
    public List<PlatformIdEntry> PlatformIds { get; set; }
    public int MaxEntries { get; set; }
  }
}
