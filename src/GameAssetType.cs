/// <summary>
/// Nineteen asset kinds numbered 0 to 18 without gaps, so every int in that range maps to a name;
/// GameProperty is the default.
/// </summary>
public enum GameAssetType : int
{
    GameProperty = 0,
    LevelProperty = 1,
    LevelSetup = 2,
    Config = 3,
    GraphicsPostProcess = 4,
    GraphicsQuality = 5,
    UI = 6,
    Vehicle = 7,
    GameDesignAsset = 8,
    HandlingAsset = 9,
    ProgressionAsset = 10,
    ProgressionUnlocks = 11,
    CameraShake = 12,
    PadRumble = 13,
    GameDesignSurfaceAsset = 14,
    GameDesignSurfaceMappings = 15,
    Achievements = 16,
    PostProcessEffect = 17,
    LapToolProperties = 18,
}
