// Stand-in for the Steamworks Constants that src/ reads: how many controllers the client reports.
namespace Steamworks
{
    public static class Constants
    {
        public const int STEAM_CONTROLLER_MAX_COUNT = 16;
    }
}
