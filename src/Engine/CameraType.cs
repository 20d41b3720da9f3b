/*
 * Camera kinds returned by IRenderCamera.GetCameraType; Core is 0 and the default.
 */
namespace Engine
{
    public enum CameraType : int
    {
        Core = 0,
        Preloaded = 1,
        Scene = 2,
    }
}
