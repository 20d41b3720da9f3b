// Stand-in for the sound middleware's AkAudioListener: the component that places a listener at
// its GameObject. It keeps its id, whether it is enabled and its attenuation scale; nothing is
// heard.
public class AkAudioListener : UnityEngine.MonoBehaviour
{
    public int listenerId;

    private bool m_isListenerEnabled = true;
    private float m_scaleFactor = 1.0f;

    public void SetEnabled(bool enabled)
    {
        m_isListenerEnabled = enabled;
    }

    public void SetScaleFactor(float scaleFactor)
    {
        m_scaleFactor = scaleFactor;
    }
}
