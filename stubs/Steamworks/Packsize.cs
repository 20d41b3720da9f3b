// Stand-in for the Steamworks Packsize: the check that the structures have the layout the native
// client expects.
namespace Steamworks
{
    public static class Packsize
    {
        /// <summary>True: the stand-in's structures have the layout its callers expect.</summary>
        public static bool Test()
        {
            return true;
        }
    }
}
