/// <summary>
/// Build and CDN version strings held as constants; being const, their values are copied into each
/// referencing assembly at compile time.
/// </summary>
public static class Versioning
{
    public const string Version = "135923.5";
    public const string CDNVersion = "steam_submission3";
}
