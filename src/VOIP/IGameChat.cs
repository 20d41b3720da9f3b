/*
 * Records local voice, fills a struct by ref with captured data, and can decompress it to an
 * output rate.
 */
using System;

namespace VOIP
{
    public interface IGameChat
    {
        void Initialise();
        void StartLocalVoiceRecording();
        void StopLocalVoiceRecording();
        bool IsRecording();
        bool GetLocalVoiceData(ref AvailableVoiceData voiceData);
        bool DecompressVoiceData(ref AvailableVoiceData voiceData, UInt32 outputSampleRate);
    }
}
