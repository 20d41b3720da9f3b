/// <summary>
/// Declares the entry points of the native VoicePlayback library by explicit name: initialise,
/// shutdown, per-frame update, queueing a decoded buffer for a speaker id with its size and sample
/// rate, setting the volume, and reading the output sample rate. Each call throws at first use if
/// the library cannot be loaded.
/// </summary>
public class VoicePlaybackPINVOKE
{
    [System.Runtime.InteropServices.DllImport("VoicePlayback", EntryPoint="voiceplayback_initialise")]
    public static extern void voiceplayback_initialise();

    [System.Runtime.InteropServices.DllImport("VoicePlayback", EntryPoint="voiceplayback_shutdown")]
    public static extern void voiceplayback_shutdown();

    [System.Runtime.InteropServices.DllImport("VoicePlayback", EntryPoint="voiceplayback_update")]
    public static extern void voiceplayback_update();

    [System.Runtime.InteropServices.DllImport("VoicePlayback", EntryPoint="voiceplayback_playbuffer")]
    public static extern void voiceplayback_playbuffer(int uid, byte[] buffer, int bufferSize, int sampleRate);

    [System.Runtime.InteropServices.DllImport("VoicePlayback", EntryPoint="voiceplayback_setvolume")]
    public static extern void voiceplayback_setvolume(float volume);

    [System.Runtime.InteropServices.DllImport("VoicePlayback", EntryPoint="voiceplayback_getsamplerate")]
    public static extern int voiceplayback_getsamplerate();
}
