namespace OnlineServices.Contracts
{
  /// <summary>
  /// Holds a single prize code; null until set.
  /// </summary>
  public class DivisionPrizeEntry
  {
    public string PrizeCode { get; set; }
  }
}
