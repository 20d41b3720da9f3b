// Stand-in for the Steamworks Callback<T> and CallResult<T>: a handler for a kind of report from
// the store client, and for the result of one asynchronous call. They register with the client
// (StoreClient), whose reports SteamAPI.RunCallbacks delivers to them.
namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_Func;

        private Callback(DispatchDelegate func)
        {
            m_Func = func;
            StoreClient.Register(typeof(T), report => m_Func((T)report));
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private readonly APIDispatchDelegate m_Func;

        private CallResult(APIDispatchDelegate func)
        {
            m_Func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            return new CallResult<T>(func);
        }

        /// <summary>Waits for the result of this call (none comes for a call that could not be made).</summary>
        public void Set(SteamAPICall_t hAPICall)
        {
            StoreClient.Await(hAPICall, (report, ioFailure) => m_Func((T)report, ioFailure));
        }
    }
}
