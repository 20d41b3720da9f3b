using System.Collections.Generic;

namespace OnlineServices.Contracts
{
  /// <summary>
  /// What a lobby type plays: its type and sub type (lower case lobby and playlist type names),
  /// the game modes, levels and vehicles to draw from and the mutators it runs with.
  /// </summary>
  public class Playlist
  {
    public string Type { get; set; }
    public string SubType { get; set; }
    public List<string> GameModes { get; set; }
    public List<string> Levels { get; set; }
    public List<string> Vehicles { get; set; }
    public List<PlaylistMutator> Mutators { get; set; }
  }
}
