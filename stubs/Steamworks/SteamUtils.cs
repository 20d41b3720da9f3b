// Stand-in for the Steamworks SteamUtils: images the store client holds. No client runs here, so
// no image can be read.
namespace Steamworks
{
    public static class SteamUtils
    {
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }
    }
}
