namespace OnlineServices.Contracts
{
  /// <summary>
  /// The points a division starts at, the points below which a player drops out of it, and the
  /// prize for being promoted into it.
  /// </summary>
  public class DivisionBandEntry
  {
    public long MinPoints { get; set; }
    public long RelegationMinPoints { get; set; }
    public string PromotionPrizeCode { get; set; }
  }
}
