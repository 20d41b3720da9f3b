/// <summary>
/// Panner kind: 2D is 0 and the default, 3D is 1.
/// </summary>
public enum AkPannerType : int
{
    Ak2D = 0,
    Ak3D = 1,
}
