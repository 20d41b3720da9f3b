// Part of the sound middleware stand-in: the sound engine's callbacks come back to the game
// once a frame; this hidden object does it in the engine stand-in's player loop.
using UnityEngine;

internal sealed class AkEventPump : MonoBehaviour
{
    private const string c_name = "AkSoundEngineCallbacks";
    private static AkEventPump s_instance;

    internal static void Ensure()
    {
        if (s_instance != null && GameObject.Find(c_name) == s_instance.gameObject)
            return;
        GameObject pump = new GameObject(c_name);
        pump.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(pump);
        s_instance = pump.AddComponent<AkEventPump>();
    }

    private void LateUpdate()
    {
        AkSoundEngine.EndPostedEvents(Time.frameCount);
    }
}
