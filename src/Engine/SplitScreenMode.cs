/*
 * Four split-screen layouts, with single player as the default 0.
 */
namespace Engine
{
    public enum SplitScreenMode : int
    {
        SinglePlayer = 0,
        HorizontalSplit = 1,
        VerticalSplit = 2,
        QuadSplit = 3,
    }
}
