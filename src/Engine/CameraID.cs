/*
 * Camera identifiers 0 to 2; GameCamera0 is the default.
 */
namespace Engine
{
    public enum CameraID : int
    {
        GameCamera0 = 0,
        UiCamera0 = 1,
        DebugCamera = 2,
    }
}
