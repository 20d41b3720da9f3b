/*
 * Plays voice buffers tied to a sender persona, exposing volume, Update and its sample rate.
 */
using Player;
using System;

namespace VOIP
{
    public interface IVoicePlayback
    {
        void Initialise();
        void Shutdown();
        void PlayBuffer(Persona senderPersona, ref AvailableVoiceData data);
        void Update();
        void SetVolume(float volume);
        UInt32 GetSampleRate();
    }
}
