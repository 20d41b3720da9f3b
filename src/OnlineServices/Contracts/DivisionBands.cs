using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// One band a division, indexed by division id.
  /// </summary>
  public class DivisionBands
  {
    public List<DivisionBandEntry> Entries { get; set; }
  }
}
