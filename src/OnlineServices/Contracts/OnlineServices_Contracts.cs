namespace OnlineServices.Contracts
{
  /// <summary>
  /// Account failure reasons
  /// </summary>
  public enum AccountFailureReason
  {
    /// <summary>
    /// Each value has a fixed number, most likely because these codes are exchanged with the
    /// backend. Keep the existing numbers when adding reasons.
    /// </summary>
    UpgradeRequired = 0,

    //
    // Authentication
    //
    UnsupportedVersion = 1, // server version does not match client
    InvalidAuthenticationToken = 2, // authentication token is 'bad' (not set/etc)
    InvalidPlatformID = 3, // required by all calls beyond Auth
    UnsupportedPlatform = 4, // value passed for platform ID is not in PlatformTypes

    //
    // Login
    //
    InvalidLoginCredentials = 5, // AccessToken is missing or PlatformID doesn't match expected PlatformID for Token
    AccountNotFound = 6,

    //
    // Steam specific
    //
    SteamAuthFailure = 7,
    SteamUserDoesNotOwnApp = 8,

    // 
    // Create
    //
    AccountAlreadyExists = 9,

    // PS Errors
    PS4InvalidAuth = 10,

    // 
    // Xbox Errors
    //
    XboxOneInvalidAuth = 11,
  }

  /// <summary>
  /// Account platform type
  /// </summary>
  public enum AccountPlatformType
  {
    /// <summary>
    /// Unknown is 0, so an uninitialised value does not map to a real platform.
    /// </summary>
    Unknown = 0,
    Dev = 1,
    Steam = 2,
    PS4 = 3,
    XboxOne = 4
  }

  /// <summary>
  /// Sent when requesting a lobby to choose who hosts it.
  /// </summary>
  public enum HostAssignmentType
  {
    // Server decides host for Lobby
    ServerAssigned = 0,
    // Client forces itself as host for Lobby
    ForceMeAsHost = 1
  }

  /// <summary>
  /// The values are sequential rather than flag bits, so only one ban type can be expressed per
  /// value.
  /// </summary>
  public enum BanType
  {
    None = 0,   // No restrictions
    Game = 1,   // No multiplayer games may be played
    Chat = 2    // No chatting
  }

  /// <summary>
  /// Short counts responsive players, while Normal counts non-responsive ones.
  /// </summary>
  public enum TimeoutOverrideType
  {
    Normal = 0, // Based on number of now non-responsive players
    Short  = 1, // Based on number of responsive players
  }

  // Ranking type used in the following arena : Race/Battle/Elimination
  public enum RankingType
  {
    NotRanked = 0, // not going to be rewarded with Gold when success
    Ranked = 1,    // can also gain Gold
  }

  /// <summary>
  /// These match the Race, Battle and Elimination arenas named in the RankingType comment.
  /// </summary>
  public enum GameRuleSet
  {
    Race = 0,
    Battle = 1,
    Elimination = 2
  }
}
