// Stand-in for the sound middleware's AkCallbackManager: the delegates and data that carry the
// sound engine's callbacks (an event's end, a bank's load) back to the game.
public class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);

    public delegate void BankCallback(uint in_bankID, System.IntPtr in_pInMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, object in_Cookie);

    public class EventCallbackPackage
    {
        public EventCallback m_Callback;
        public object m_Cookie;
        public bool m_bNotifyEndOfEvent;
    }

    public class AkEventCallbackInfo
    {
        public uint playingID;
    }
}
