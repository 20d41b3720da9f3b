/*
 * Captures the local player's voice through Steam and decompresses received voice. It keeps one
 * capture buffer and one decompression buffer, hands them out to callers, and replaces each with a
 * larger array when Steam reports it too small. Initialise must run before any capture or
 * decompression, since it allocates both buffers.
 */
using Player;
using Steamworks;
using UnityEngine;

namespace VOIP
{
    /// <summary>
    /// Steam implementation of IGameChat
    /// </summary>
    public class SteamChat : IGameChat
    {
        private byte[] m_localVoiceDataBuffer;
        private byte[] m_decompressionBuffer;
        /// <summary>
        /// Set by StartLocalVoiceRecording; GetLocalVoiceData clears it once Steam reports that
        /// recording has stopped.
        /// </summary>
        private bool m_isRecordingVoice;
        private uint m_localVoiceDataBufferSize = 16384;
        private uint m_decompressionBufferSize = 65536;

        public void Initialise()
        {
            m_localVoiceDataBuffer = new byte[m_localVoiceDataBufferSize];
            m_decompressionBuffer = new byte[m_decompressionBufferSize];
            m_isRecordingVoice = false;
        }

        public void StartLocalVoiceRecording()
        {
            // Guard so repeated starts make no extra Steam calls.
            if (!m_isRecordingVoice)
            {
                SteamUser.StartVoiceRecording();
                SteamFriends.SetInGameVoiceSpeaking(SteamUser.GetSteamID(), true);
                m_isRecordingVoice = true;
            }
        }

        public void StopLocalVoiceRecording()
        {
            // The recording flag is left set here; GetLocalVoiceData clears it once Steam returns
            // NotRecording.
            SteamUser.StopVoiceRecording();
            SteamFriends.SetInGameVoiceSpeaking(SteamUser.GetSteamID(), false);
        }

        public bool IsRecording()
        {
            return m_isRecordingVoice;
        }

        public bool GetLocalVoiceData(ref AvailableVoiceData voiceData)
        {
            if (m_isRecordingVoice)
            {
                uint outBytesWritten;
                const bool useOptimalSampleRate = false;
                uint optimalSampleRate;
                // Requests compressed data only; the null buffer and zero size turn off
                // uncompressed output.
                EVoiceResult voiceResult = SteamUser.GetVoice(true, m_localVoiceDataBuffer, m_localVoiceDataBufferSize, out outBytesWritten, useOptimalSampleRate, null, 0, out optimalSampleRate, 0);
                if (voiceResult == EVoiceResult.k_EVoiceResultOK)
                {
                    // Data points at the internal buffer and is valid until the next call.
                    // SampleRate stays 0 because compressed data has no rate until it is
                    // decompressed.
                    voiceData.Data = m_localVoiceDataBuffer;
                    voiceData.DataSize = outBytesWritten;
                    voiceData.SampleBits = 16;
                    voiceData.SampleRate = 0;
                    voiceData.Compressed = true;
                    return true;
                }
                else if (voiceResult == EVoiceResult.k_EVoiceResultBufferTooSmall)
                {
                    uint uncompressedBytesAvailable;
                    uint compressedBytesAvailable;
                    const uint compressedSampleRate = 0;
                    if (SteamUser.GetAvailableVoice(out compressedBytesAvailable, out uncompressedBytesAvailable, compressedSampleRate) == EVoiceResult.k_EVoiceResultOK)
                    {
                        // Reallocates to exactly the reported compressed size and retries through
                        // recursion; if the size query fails, false is returned and the buffer is
                        // unchanged.
                        m_localVoiceDataBufferSize = compressedBytesAvailable;
                        m_localVoiceDataBuffer = new byte[m_localVoiceDataBufferSize];
                        return GetLocalVoiceData(ref voiceData);
                    }
                }
                else if (voiceResult == EVoiceResult.k_EVoiceResultNotRecording)
                {
                    m_isRecordingVoice = false;
                }
            }
            return false;
        }

        public bool DecompressVoiceData(ref AvailableVoiceData voiceData, uint outputSampleRate)
        {
            if (!voiceData.Compressed) return false;

            // maximum sample rate allowed by Steam is 48000
            uint constrainedSampleRate = (outputSampleRate > 48000) ? 48000 : outputSampleRate;

            uint outBytesWritten;
            // Rates above 48000 are clamped; for example, a playback rate of 96000 decodes at
            // 48000, and 0 passes through unchanged.
            EVoiceResult voiceResult = SteamUser.DecompressVoice(voiceData.Data, voiceData.DataSize, m_decompressionBuffer, m_decompressionBufferSize, out outBytesWritten, constrainedSampleRate);
            if (voiceResult == EVoiceResult.k_EVoiceResultOK)
            {
                // Rewrites the caller's struct to point at the shared decompression buffer, marked
                // uncompressed with the rate that was used.
                voiceData.Data = m_decompressionBuffer;
                voiceData.DataSize = outBytesWritten;
                voiceData.SampleBits = 16;
                voiceData.SampleRate = constrainedSampleRate;
                voiceData.Compressed = false;
                return true;
            }
            else if (voiceResult == EVoiceResult.k_EVoiceResultBufferTooSmall)
            {
                // outBytesWritten is taken as the needed size here; the buffer grows to it and the
                // call is repeated with the already clamped rate.
                m_decompressionBufferSize = outBytesWritten;
                m_decompressionBuffer = new byte[m_decompressionBufferSize];
                return DecompressVoiceData(ref voiceData, constrainedSampleRate);
            }
            return false;
        }
    }
}
