/*
 * Wraps the Steamworks persona and user-stats callbacks and forwards them to the game through
 * three events. Initialise registers the callbacks and must run before any result can be
 * delivered; the callback objects are kept in fields, which keeps them referenced for this
 * object's lifetime. Requests for persona info, achievement data and stat storage go straight to
 * Steamworks, and each answer arrives later through the matching callback, which raises its event
 * only when something is subscribed.
 */
using Multiplayer;
using System.Text;

namespace Steam
{
    public class Persona_Steam
    {
        /// <summary>
        /// Each field holds the Steamworks registration that routes one callback type to a handler
        /// below.
        /// </summary>
        Steamworks.Callback<Steamworks.PersonaStateChange_t> m_onPersonaStateChangedCallback;
        Steamworks.Callback<Steamworks.UserStatsReceived_t> m_onAchievementDataReceivedCallback;
        Steamworks.Callback<Steamworks.UserStatsStored_t> m_onAchievementDataStoredCallback;

        /// <summary>
        /// Delegate shapes for the three events: persona changes carry the user ID and change
        /// flags, achievement data carries the user ID, and a store carries nothing.
        /// </summary>
        public delegate void OnPersonDataRetrieved(ulong steamId, int flags);
        public delegate void OnAchievementDataReceived(ulong steamId);
        public delegate void OnAchievementDataStored();

        /// <summary>
        /// Backing delegates for the public events; they stay null until something subscribes,
        /// which is why each handler checks before invoking.
        /// </summary>
        OnPersonDataRetrieved m_onPersonaDataRetrievedDelegate = null;
        OnAchievementDataReceived m_onAchievementDataReceivedDelegate = null;
        OnAchievementDataStored m_onAchievementDataStoredDelegate = null;

        /// <summary>
        /// Custom add and remove accessors store subscribers in the private delegate so the
        /// Steamworks handlers can invoke it directly.
        /// </summary>
        public event OnPersonDataRetrieved OnPersonDataRetrievedDelegate
        {
            add
            {
                m_onPersonaDataRetrievedDelegate += value;
            }
            remove
            {
                m_onPersonaDataRetrievedDelegate -= value;
            }
        }

        public event OnAchievementDataReceived OnAchievementDataRetrievedDelegate
        {

            add
            {
                m_onAchievementDataReceivedDelegate += value;
            }
            remove
            {
                m_onAchievementDataReceivedDelegate -= value;
            }
        }

        public event OnAchievementDataStored OnAchievementDataStoredDelegate
        {

            add
            {
                m_onAchievementDataStoredDelegate += value;
            }
            remove
            {
                m_onAchievementDataStoredDelegate -= value;
            }
        }

        public void Initialise()
        {
            // Calling Initialise again replaces the stored callback objects with new
            // registrations.
            m_onPersonaStateChangedCallback = Steamworks.Callback<Steamworks.PersonaStateChange_t>.Create(OnPersonaStateChanged);
            m_onAchievementDataReceivedCallback = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnAchievementData);
            m_onAchievementDataStoredCallback = Steamworks.Callback<Steamworks.UserStatsStored_t>.Create(OnAchievementStore);

            // prevent warnings 
            _FlagAsUsed();
        }

        public void Update()
        {
        }

        /// <summary>
        /// Asks Steam for a user's name and status without the avatar; the data itself arrives
        /// later through OnPersonaStateChanged.
        /// </summary>
        public bool RequestPersonaInformation(Steamworks.CSteamID steamId)
        {
            bool getAvatar = false;

            return Steamworks.SteamFriends.RequestUserInformation(steamId, getAvatar);
        }

        /// <summary>
        /// The stats arrive through OnAchievementData, which raises
        /// OnAchievementDataRetrievedDelegate.
        /// </summary>
        public void RequestAchievementData(Steamworks.CSteamID steamId)
        {
            Steamworks.SteamUserStats.RequestUserStats(steamId);
        }

        /// <summary>
        /// Completion is reported through OnAchievementStore, which raises
        /// OnAchievementDataStoredDelegate.
        /// </summary>
        public void RequestAchievementStore()
        {
            Steamworks.SteamUserStats.StoreStats();
        }

        /// <summary>
        /// Passes the user ID and the change flags as an int, so subscribers test the
        /// EPersonaChange bits themselves.
        /// </summary>
        void OnPersonaStateChanged(Steamworks.PersonaStateChange_t details)
        {
            if (m_onPersonaDataRetrievedDelegate != null)
            {
                ulong steamId = details.m_ulSteamID;
                m_onPersonaDataRetrievedDelegate(steamId, (int)details.m_nChangeFlags);
            }
        }

        /// <summary>
        /// Builds a text with the user ID, the change flags in hex, and the name of each
        /// EPersonaChange bit that is set, one per line.
        /// </summary>
        void LogStatusChange(Steamworks.PersonaStateChange_t details)
        {
            StringBuilder sb = new StringBuilder(256);

            sb.AppendFormat("Persona {0} changed details {1:X}", details.m_ulSteamID, details.m_nChangeFlags);

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeName) > 0)
                sb.AppendLine("k_EPersonaChangeName");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeStatus) > 0)
                sb.AppendLine("k_EPersonaChangeStatus");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeComeOnline) > 0)
                sb.AppendLine("k_EPersonaChangeComeOnline");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeGoneOffline) > 0)
                sb.AppendLine("k_EPersonaChangeGoneOffline");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeGamePlayed) > 0)
                sb.AppendLine("k_EPersonaChangeGamePlayed");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeGameServer) > 0)
                sb.AppendLine("k_EPersonaChangeGameServer");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeAvatar) > 0)
                sb.AppendLine("k_EPersonaChangeAvatar");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeJoinedSource) > 0)
                sb.AppendLine("k_EPersonaChangeJoinedSource");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeLeftSource) > 0)
                sb.AppendLine("k_EPersonaChangeLeftSource");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeRelationshipChanged) > 0)
                sb.AppendLine("k_EPersonaChangeRelationshipChanged");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeNameFirstSet) > 0)
                sb.AppendLine("k_EPersonaChangeNameFirstSet");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeFacebookInfo) > 0)
                sb.AppendLine("k_EPersonaChangeFacebookInfo");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeNickname) > 0)
                sb.AppendLine("k_EPersonaChangeNickname");

            if ((details.m_nChangeFlags & Steamworks.EPersonaChange.k_EPersonaChangeSteamLevel) > 0)
                sb.AppendLine("k_EPersonaChangeSteamLevel");
        }

        void OnAchievementData(Steamworks.UserStatsReceived_t details)
        {
            if (m_onAchievementDataReceivedDelegate != null)
            {
                // Only the 64-bit ID of the user whose stats arrived is passed on.
                ulong steamId = details.m_steamIDUser.m_SteamID;
                m_onAchievementDataReceivedDelegate(steamId);
            }
        }

        void OnAchievementStore(Steamworks.UserStatsStored_t details)
        {
            if (m_onAchievementDataStoredDelegate != null)
            {
                // Subscribers learn only that a store completed, with no details.
                m_onAchievementDataStoredDelegate();
            }
        }

        /// <summary>
        /// Reads each callback field without acting on it, so it has no effect at run time.
        /// </summary>
        void _FlagAsUsed()
        {
            if (m_onPersonaStateChangedCallback == null)
            {
            }

            if (m_onAchievementDataReceivedCallback == null)
            {
            }

            if (m_onAchievementDataStoredCallback == null)
            {
            }
        }
    }
}
