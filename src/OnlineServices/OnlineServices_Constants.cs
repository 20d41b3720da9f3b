namespace OnlineServices
{
  /// <summary>
  /// Pritarel backend service server ip addresses
  /// </summary>
  public enum ServerType
  {
    /// <summary>
    /// Invalid is 0 so that a default or unset value never selects a server.
    /// </summary>
    Invalid = 0,

    CDN = 1,

    //
    // Development servers
    //
    MikesPC = 2,
    Localhost = 3,
    SIT = 4,
    BiC = 5, // Cloud Server Live Urls
    BiC_IP = 6, // Cloud Server Direct Ips
    DevQA = 7,
    QA = 8,

    //
    // Production servers
    //
    Staging = 9,
    Live = 10,

    Demo = 11,
  }

  /// <summary>
  /// Pritarel backend service type
  /// </summary>
  public enum ServiceType
  {
    Account = 0,
    Leaderboard = 1,
    GameProgression = 2,
    Matchmaking = 3,
    ServerStatus = 4
  }

  /// <summary>
  /// HTTP post method
  /// </summary>
  public enum PostMethod
  {
    GET = 0,
    POST = 1
  }

  /// <summary>
  /// This is separate from ServerType and only distinguishes between Dev and Live.
  /// </summary>
  public enum PritarelServerType
  {
    Invalid = 0,
    Dev = 1,
    Live = 2
  }
}
