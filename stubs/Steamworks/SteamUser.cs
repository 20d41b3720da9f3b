// Stand-in for the Steamworks SteamUser: the signed-in account of the in-process client
// (StoreClient), logged on or not as the test that started it says. Logged on, it issues tickets
// that hold the account's id (they pass no licence check of their own). There is no microphone
// here, so recording captures no voice; the voice this stand-in reads is its own plain encoding,
// the 16-bit samples as they are, at the rate asked for, so decompressing copies them. With no
// client running, nobody is signed in, no ticket is issued and no voice is recorded.
namespace Steamworks
{
    public static class SteamUser
    {
        private static uint s_lastTicket;

        public static CSteamID GetSteamID()
        {
            return StoreClient.IsRunning ? StoreClient.User.Id : CSteamID.Nil;
        }

        public static bool BLoggedOn()
        {
            return StoreClient.IsLoggedOn;
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            if (!StoreClient.IsLoggedOn || !WriteTicket(pTicket, cbMaxTicket, out pcbTicket))
            {
                return HAuthTicket.Invalid;
            }
            return new HAuthTicket(++s_lastTicket);
        }

        public static SteamAPICall_t RequestEncryptedAppTicket(byte[] pDataToInclude, int cbDataToInclude)
        {
            if (!StoreClient.IsRunning)
            {
                return SteamAPICall_t.Invalid;
            }
            SteamAPICall_t call = StoreClient.NewCall();
            EncryptedAppTicketResponse_t response = new EncryptedAppTicketResponse_t();
            response.m_eResult = StoreClient.IsLoggedOn ? EResult.k_EResultOK : EResult.k_EResultNoConnection;
            StoreClient.Post(response, call);
            return call;
        }

        public static bool GetEncryptedAppTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            return StoreClient.IsLoggedOn && WriteTicket(pTicket, cbMaxTicket, out pcbTicket);
        }

        private static bool WriteTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            byte[] ticket = System.BitConverter.GetBytes(StoreClient.User.Id.m_SteamID);
            pcbTicket = 0;
            if (ticket.Length > cbMaxTicket)
            {
                return false;
            }
            System.Array.Copy(ticket, pTicket, ticket.Length);
            pcbTicket = (uint)ticket.Length;
            return true;
        }

        public static void StartVoiceRecording()
        {
            StoreClient.RecordingVoice = StoreClient.IsRunning;
        }

        public static void StopVoiceRecording()
        {
            StoreClient.RecordingVoice = false;
        }

        public static EVoiceResult GetAvailableVoice(out uint pcbCompressed, out uint pcbUncompressed_Deprecated, uint nUncompressedVoiceDesiredSampleRate_Deprecated)
        {
            pcbCompressed = 0;
            pcbUncompressed_Deprecated = 0;
            return CaptureResult();
        }

        public static EVoiceResult GetVoice(bool bWantCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten, bool bWantUncompressed_Deprecated, byte[] pUncompressedDestBuffer_Deprecated, uint cbUncompressedDestBufferSize_Deprecated, out uint nUncompressBytesWritten_Deprecated, uint nUncompressedVoiceDesiredSampleRate_Deprecated)
        {
            nBytesWritten = 0;
            nUncompressBytesWritten_Deprecated = 0;
            return CaptureResult();
        }

        private static EVoiceResult CaptureResult()
        {
            if (!StoreClient.IsRunning)
            {
                return EVoiceResult.k_EVoiceResultNotInitialized;
            }
            return StoreClient.RecordingVoice ? EVoiceResult.k_EVoiceResultNoData : EVoiceResult.k_EVoiceResultNotRecording;
        }

        /// <summary>Copies the plain samples; a buffer too small gets none and the size it needs.</summary>
        public static EVoiceResult DecompressVoice(byte[] pCompressed, uint cbCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten, uint nDesiredSampleRate)
        {
            nBytesWritten = 0;
            if (!StoreClient.IsRunning)
            {
                return EVoiceResult.k_EVoiceResultNotInitialized;
            }
            nBytesWritten = cbCompressed;
            if (cbCompressed > cbDestBufferSize)
            {
                return EVoiceResult.k_EVoiceResultBufferTooSmall;
            }
            System.Array.Copy(pCompressed, pDestBuffer, cbCompressed);
            return EVoiceResult.k_EVoiceResultOK;
        }
    }
}
