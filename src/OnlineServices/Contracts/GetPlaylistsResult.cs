using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// Playlists is null until set, not an empty list.
  /// </summary>
  public class GetPlaylistsResult
  {
    public List<Playlist> Playlists { get; set; }
  }
}
