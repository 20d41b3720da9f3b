using System;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// The event running now (an EventID of 0 when none is) and when the next one starts.
  /// </summary>
  public class GetCurrentEventResult
  {
    public Event CurrentEvent { get; set; }
    public DateTime NextEvent { get; set; }
  }
}
