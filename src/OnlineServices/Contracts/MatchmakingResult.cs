using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// A match: the groups in it (one of them hosts), the key of the race and the average waits.
  /// </summary>
  public class MatchmakingResult
  {
    public string RaceKey { get; set; }
    public float AverageWaitTimeRanked { get; set; }
    public float AverageWaitTimeNonRanked { get; set; }
    public List<MatchmakingGroup> Groups { get; set; }
  }
}
