/* Stand-in for the native VoicePlayback library: the voice chat's sound output device. Nothing
   plays here: it keeps the volume it is given and takes each buffer as played at the next update,
   counting the bytes played, which a test reads (voiceplayback_bytesplayed). */

static int s_initialised = 0;
static float s_volume = 1.0f;
static long s_bytesQueued = 0;
static long s_bytesPlayed = 0;

void voiceplayback_initialise(void)
{
    s_initialised = 1;
}

void voiceplayback_shutdown(void)
{
    s_initialised = 0;
    s_bytesQueued = 0;
}

void voiceplayback_update(void)
{
    s_bytesPlayed += s_bytesQueued;
    s_bytesQueued = 0;
}

void voiceplayback_playbuffer(int uid, const unsigned char* buffer, int bufferSize, int sampleRate)
{
    (void)uid;
    (void)buffer;
    (void)sampleRate;
    if (s_initialised && bufferSize > 0)
        s_bytesQueued += bufferSize;
}

void voiceplayback_setvolume(float volume)
{
    s_volume = volume;
}

/* The output rate of the stand-in device. */
int voiceplayback_getsamplerate(void)
{
    return 48000;
}

/* Stand-in only, for tests: the bytes played since the library was loaded. */
long voiceplayback_bytesplayed(void)
{
    return s_bytesPlayed;
}
