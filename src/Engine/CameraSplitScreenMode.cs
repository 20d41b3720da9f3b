/*
 * Split-screen layouts; None (0) and Disabled (1) are separate values, halves use 3 to 6 and
 * quadrants use 7 to 10.
 */
namespace Engine
{
    public enum CameraSplitScreenMode : int
    {
        None = 0,
        Disabled = 1,
        FullScreen = 2,
        TopHalf = 3,
        BottomHalf = 4,
        LeftHalf = 5,
        RightHalf = 6,
        TopLeft = 7,
        TopRight = 8,
        BottomLeft = 9,
        BottomRight = 10,
    }
}
