// Stand-in for the Steamworks SteamUser: the signed-in account. No store client runs here, so
// nobody is signed in: the id is Nil, no ticket is issued and no voice is recorded.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return CSteamID.Nil;
        }

        public static bool BLoggedOn()
        {
            return false;
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            return HAuthTicket.Invalid;
        }

        public static SteamAPICall_t RequestEncryptedAppTicket(byte[] pDataToInclude, int cbDataToInclude)
        {
            return SteamAPICall_t.Invalid;
        }

        public static bool GetEncryptedAppTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            return false;
        }

        public static void StartVoiceRecording()
        {
        }

        public static void StopVoiceRecording()
        {
        }

        public static EVoiceResult GetAvailableVoice(out uint pcbCompressed, out uint pcbUncompressed_Deprecated, uint nUncompressedVoiceDesiredSampleRate_Deprecated)
        {
            pcbCompressed = 0;
            pcbUncompressed_Deprecated = 0;
            return EVoiceResult.k_EVoiceResultNotInitialized;
        }

        public static EVoiceResult GetVoice(bool bWantCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten, bool bWantUncompressed_Deprecated, byte[] pUncompressedDestBuffer_Deprecated, uint cbUncompressedDestBufferSize_Deprecated, out uint nUncompressBytesWritten_Deprecated, uint nUncompressedVoiceDesiredSampleRate_Deprecated)
        {
            nBytesWritten = 0;
            nUncompressBytesWritten_Deprecated = 0;
            return EVoiceResult.k_EVoiceResultNotInitialized;
        }

        public static EVoiceResult DecompressVoice(byte[] pCompressed, uint cbCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten, uint nDesiredSampleRate)
        {
            nBytesWritten = 0;
            return EVoiceResult.k_EVoiceResultNotInitialized;
        }
    }
}
