using System;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// The game configuration the server hands out at login: season dates, the current event, the
  /// playlists, the division bands and prizes, and the server values.
  /// </summary>
  public class ConfigurationResult
  {
    public DateTime NextActiveSeasonDate { get; set; }
    public DateTime NextInactiveSeasonDate { get; set; }
    public GetCurrentEventResult CurrentEvent { get; set; }
    public GetPlaylistsResult Playlists { get; set; }
    public DivisionBands DivisionBands { get; set; }
    public DivisionPrizes DivisionPrizes { get; set; }
    public ServerValues ServerValues { get; set; }
  }
}
