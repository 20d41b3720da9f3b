// Stand-in for the Steamworks SteamController: the store's controller support. No client runs
// here, so it cannot be set up.
namespace Steamworks
{
    public static class SteamController
    {
        public static bool Init()
        {
            return false;
        }

        public static bool Shutdown()
        {
            return false;
        }
    }
}
