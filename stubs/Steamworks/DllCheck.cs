// Stand-in for the Steamworks DllCheck: the check that the native client library is the version
// the wrapper was built for.
namespace Steamworks
{
    public static class DllCheck
    {
        /// <summary>True: there is no native library here whose version could be wrong.</summary>
        public static bool Test()
        {
            return true;
        }
    }
}
