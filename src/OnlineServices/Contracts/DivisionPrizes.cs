using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// One prize a division, indexed by division id.
  /// </summary>
  public class DivisionPrizes
  {
    public List<DivisionPrizeEntry> Entries { get; set; }
  }
}
