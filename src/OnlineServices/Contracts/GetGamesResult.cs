using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// Games is null until set, not an empty list.
  /// </summary>
  public class GetGamesResult
  {
    public List<AvailableGame> Games { get; set; }
  }
}
