namespace OnlineServices.Contracts
{
  /// <summary>
  /// A special event: its id (0 for none), its localisation tags, the image shown for it and the
  /// prize code of its reward.
  /// </summary>
  public class Event
  {
    public long EventID { get; set; }
    public string TitleLocString { get; set; }
    public string DescriptionLocString { get; set; }
    public string BackgroundImageURL { get; set; }
    public string PrizeCode { get; set; }
  }
}
