/*
 * Passes each playback call straight to the native voice playback library. It converts sizes and
 * rates to int and passes the sender's persona ID as the speaker id.
 */
using Player;

namespace VOIP
{
    public class VoicePlayback_Windows : IVoicePlayback
    {
        public void Initialise()
        {
            VoicePlaybackPINVOKE.voiceplayback_initialise();
        }

        public void Shutdown()
        {
            VoicePlaybackPINVOKE.voiceplayback_shutdown();
        }

        public void PlayBuffer(Persona senderPersona, ref AvailableVoiceData data)
        {
            // Only the first DataSize bytes are meaningful; the array, often a shared buffer, may
            // be larger.
            VoicePlaybackPINVOKE.voiceplayback_playbuffer((int)senderPersona.PersonaID, data.Data, (int)data.DataSize, (int)data.SampleRate);
        }

        public void Update()
        {
            VoicePlaybackPINVOKE.voiceplayback_update();
        }

        public void SetVolume(float volume)
        {
            VoicePlaybackPINVOKE.voiceplayback_setvolume(volume);
        }

        public uint GetSampleRate()
        {
            return (uint)VoicePlaybackPINVOKE.voiceplayback_getsamplerate();
        }
    }
}
