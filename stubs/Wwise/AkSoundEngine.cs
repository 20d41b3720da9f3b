// Stand-in for the sound middleware's AkSoundEngine: plain, nothing plays. It keeps what the game
// gives it (registered game objects and their positions, RTPC values, switches, loaded banks, the
// language, and every posted event with its callback), hands out ids (names hash to the same id
// on every call; each post gets a new playing id), loads a bank at once, and, as a silent event
// has nothing to play, ends each posted event at the next frame, calling its end-of-event
// callback then.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;

    /// <summary>An event posted and not yet ended.</summary>
    private sealed class PostedEvent
    {
        public int m_frame;
        public uint m_playingID;
        public uint m_flags;
        public AkCallbackManager.EventCallbackPackage m_callbackPackage;
    }

    private static readonly Dictionary<GameObject, string> s_registeredObjects = new Dictionary<GameObject, string>();
    private static readonly Dictionary<GameObject, Vector3> s_positions = new Dictionary<GameObject, Vector3>();
    private static readonly Dictionary<uint, float> s_globalRtpcValues = new Dictionary<uint, float>();
    private static readonly Dictionary<KeyValuePair<uint, GameObject>, float> s_rtpcValues = new Dictionary<KeyValuePair<uint, GameObject>, float>();
    private static readonly Dictionary<KeyValuePair<uint, GameObject>, uint> s_switches = new Dictionary<KeyValuePair<uint, GameObject>, uint>();
    private static readonly HashSet<uint> s_loadedBanks = new HashSet<uint>();
    private static readonly List<PostedEvent> s_postedEvents = new List<PostedEvent>();
    private static uint s_nextPlayingId = 1;
    private static string s_currentLanguage = string.Empty;

    /// <summary>The sound engine stand-in is always up.</summary>
    public static bool IsInitialized()
    {
        return true;
    }

    /// <summary>The id of a name: the 32-bit FNV-1 hash of its lower-case UTF-8 bytes.</summary>
    public static uint GetIDFromString(string in_pszString)
    {
        uint hash = 2166136261;
        foreach (byte b in System.Text.Encoding.UTF8.GetBytes(in_pszString.ToLowerInvariant()))
        {
            hash *= 16777619;
            hash ^= b;
        }
        return hash;
    }

    public static AKRESULT RegisterGameObj(GameObject gameObject, string name, uint listenerMask)
    {
        if (gameObject == null)
            return AKRESULT.AK_Fail;
        s_registeredObjects[gameObject] = name;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnregisterGameObj(GameObject gameObject)
    {
        if (!s_registeredObjects.Remove(gameObject))
            return AKRESULT.AK_Fail;
        s_positions.Remove(gameObject);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetObjectPosition(GameObject gameObject, float posX, float posY, float posZ, float frontX, float frontY, float frontZ, float topX, float topY, float topZ)
    {
        if (gameObject == null || !s_registeredObjects.ContainsKey(gameObject))
            return AKRESULT.AK_Fail;
        s_positions[gameObject] = new Vector3(posX, posY, posZ);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
    {
        s_globalRtpcValues[GetIDFromString(in_pszRtpcName)] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(uint in_rtpcID, float in_value, GameObject in_gameObjectID)
    {
        s_rtpcValues[new KeyValuePair<uint, GameObject>(in_rtpcID, in_gameObjectID)] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT ResetRTPCValue(uint in_rtpcID, GameObject in_gameObjectID)
    {
        s_rtpcValues.Remove(new KeyValuePair<uint, GameObject>(in_rtpcID, in_gameObjectID));
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
    {
        s_switches[new KeyValuePair<uint, GameObject>(GetIDFromString(in_pszSwitchGroup), in_gameObjectID)] = GetIDFromString(in_pszSwitchState);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetCurrentLanguage(string in_pszLanguageName)
    {
        s_currentLanguage = in_pszLanguageName;
        return AKRESULT.AK_Success;
    }

    /// <summary>Loads the bank at once; the callback hears whether it was loaded before.</summary>
    public static AKRESULT LoadBank(string in_pszString, AkCallbackManager.BankCallback in_pfnBankCallback, object in_pCookie, int in_memPoolId, out uint out_bankID)
    {
        out_bankID = GetIDFromString(in_pszString);
        AKRESULT loadResult = s_loadedBanks.Add(out_bankID) ? AKRESULT.AK_Success : AKRESULT.AK_BankAlreadyLoaded;
        if (in_pfnBankCallback != null)
            in_pfnBankCallback(out_bankID, IntPtr.Zero, loadResult, (uint)in_memPoolId, in_pCookie);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnloadBank(string in_pszString, IntPtr in_pInMemoryBankPtr, AkCallbackManager.BankCallback in_pfnBankCallback, object in_pCookie)
    {
        uint bankID = GetIDFromString(in_pszString);
        AKRESULT unloadResult = s_loadedBanks.Remove(bankID) ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
        if (in_pfnBankCallback != null)
            in_pfnBankCallback(bankID, in_pInMemoryBankPtr, unloadResult, 0, in_pCookie);
        return AKRESULT.AK_Success;
    }

    /// <summary>Keeps the event and hands out its playing id; it ends at the next frame.</summary>
    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallbackPackage in_pCallbackPackage, int in_cookieID)
    {
        PostedEvent posted = new PostedEvent();
        posted.m_frame = Time.frameCount;
        posted.m_playingID = s_nextPlayingId++;
        posted.m_flags = in_uFlags;
        posted.m_callbackPackage = in_pCallbackPackage;
        s_postedEvents.Add(posted);
        AkEventPump.Ensure();
        return posted.m_playingID;
    }

    /// <summary>Ends the events posted before this frame, calling the end-of-event callbacks asked for.</summary>
    internal static void EndPostedEvents(int frame)
    {
        foreach (PostedEvent posted in s_postedEvents.ToArray())
        {
            if (posted.m_frame >= frame)
                continue;
            s_postedEvents.Remove(posted);
            AkCallbackManager.EventCallbackPackage package = posted.m_callbackPackage;
            if (package == null || package.m_Callback == null)
                continue;
            if ((posted.m_flags & (uint)AkCallbackType.AK_EndOfEvent) == 0 && !package.m_bNotifyEndOfEvent)
                continue;
            AkCallbackManager.AkEventCallbackInfo info = new AkCallbackManager.AkEventCallbackInfo();
            info.playingID = posted.m_playingID;
            package.m_Callback(package.m_Cookie, AkCallbackType.AK_EndOfEvent, info);
        }
    }
}
