// Stand-in for the store client itself: the process on the user's machine that the Steamworks API
// talks to. None runs here unless a test's own call starts it (SteamAPI.StandInClient). Running,
// it keeps in memory what the client keeps: the accounts (the one this process is signed in with,
// and any other that a test adds as another user's client would, StandInAccount), the lobbies with
// their owner, members and data, the peer-to-peer packets waiting for each account by channel,
// the achievements given, and the reports for the game (callbacks and call results) until its next
// SteamAPI.RunCallbacks. Reports go to this process's own account only: the game is its client.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    internal static class StoreClient
    {
        internal sealed class Account
        {
            public CSteamID Id;
            public string Name;
            public readonly HashSet<string> Achieved = new HashSet<string>();
            public readonly Dictionary<int, Queue<Packet>> Packets = new Dictionary<int, Queue<Packet>>();
        }

        internal sealed class Packet
        {
            public CSteamID Sender;
            public byte[] Data;
        }

        internal sealed class Lobby
        {
            public CSteamID Id;
            public int MaxMembers;
            public CSteamID Owner;
            public readonly List<CSteamID> Members = new List<CSteamID>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        private sealed class Report
        {
            public object Data;
            public ulong Call;
        }

        // Ids of the store's formats: an individual account, and a lobby (a chat room).
        private const ulong c_accountIdBase = 0x0110000100000000ul;
        private const ulong c_lobbyIdBase = 0x0186000000000000ul;

        private static bool s_running;
        private static bool s_loggedOn;
        private static bool s_recordingVoice;
        private static Account s_user;
        private static ulong s_lastCall;
        private static ulong s_lastLobby;
        private static readonly Dictionary<ulong, Account> s_accounts = new Dictionary<ulong, Account>();
        private static readonly Dictionary<ulong, Lobby> s_lobbies = new Dictionary<ulong, Lobby>();
        private static readonly List<string> s_achievementNames = new List<string>();
        private static readonly List<Report> s_reports = new List<Report>();
        private static readonly List<KeyValuePair<Type, Action<object>>> s_callbacks = new List<KeyValuePair<Type, Action<object>>>();
        private static readonly Dictionary<ulong, Action<object, bool>> s_callResults = new Dictionary<ulong, Action<object, bool>>();

        public static bool IsRunning { get { return s_running; } }
        public static bool IsLoggedOn { get { return s_running && s_loggedOn; } }
        public static Account User { get { return s_user; } }
        public static bool RecordingVoice { get { return s_recordingVoice; } set { s_recordingVoice = value; } }

        /// <summary>Starts the client (or stops it) with nothing kept from an earlier run.</summary>
        public static void Set(bool running, bool loggedOn)
        {
            s_accounts.Clear();
            s_lobbies.Clear();
            s_achievementNames.Clear();
            s_reports.Clear();
            s_callbacks.Clear();
            s_callResults.Clear();
            s_recordingVoice = false;
            s_lastCall = 0;
            s_lastLobby = 0;
            s_running = running;
            s_loggedOn = loggedOn;
            s_user = running ? NewAccount(Environment.UserName) : null;
        }

        public static Account NewAccount(string name)
        {
            Account account = new Account();
            account.Id = new CSteamID(c_accountIdBase + (ulong)s_accounts.Count + 1);
            account.Name = name;
            s_accounts.Add(account.Id.m_SteamID, account);
            return account;
        }

        public static Account GetAccount(CSteamID id)
        {
            Account account;
            return s_accounts.TryGetValue(id.m_SteamID, out account) ? account : null;
        }

        public static Lobby GetLobby(CSteamID id)
        {
            Lobby lobby;
            return s_lobbies.TryGetValue(id.m_SteamID, out lobby) ? lobby : null;
        }

        /// <summary>The game's link to the client ends: what it registered and had not received goes.</summary>
        public static void Disconnect()
        {
            s_reports.Clear();
            s_callbacks.Clear();
            s_callResults.Clear();
        }

        #region Reports
        public static SteamAPICall_t NewCall()
        {
            return new SteamAPICall_t(++s_lastCall);
        }

        /// <summary>A report for the game, delivered at its next RunCallbacks.</summary>
        public static void Post(object data, SteamAPICall_t call)
        {
            Report report = new Report();
            report.Data = data;
            report.Call = call.m_SteamAPICall;
            s_reports.Add(report);
        }

        public static void Post(object data)
        {
            Post(data, SteamAPICall_t.Invalid);
        }

        public static void Register(Type type, Action<object> callback)
        {
            s_callbacks.Add(new KeyValuePair<Type, Action<object>>(type, callback));
        }

        public static void Await(SteamAPICall_t call, Action<object, bool> callResult)
        {
            s_callResults[call.m_SteamAPICall] = callResult;
        }

        /// <summary>
        /// Hands each waiting report to the call result waiting for its call and to every callback
        /// of its kind. What the handlers post in turn waits for the next run.
        /// </summary>
        public static void Dispatch()
        {
            Report[] reports = s_reports.ToArray();
            s_reports.Clear();
            foreach (Report report in reports)
            {
                Action<object, bool> callResult;
                if (report.Call != 0 && s_callResults.TryGetValue(report.Call, out callResult))
                {
                    s_callResults.Remove(report.Call);
                    callResult(report.Data, false);
                }
                foreach (KeyValuePair<Type, Action<object>> callback in s_callbacks.ToArray())
                {
                    if (callback.Key == report.Data.GetType())
                    {
                        callback.Value(report.Data);
                    }
                }
            }
        }
        #endregion

        #region Lobbies
        public static SteamAPICall_t CreateLobby(Account creator, int maxMembers)
        {
            Lobby lobby = new Lobby();
            lobby.Id = new CSteamID(c_lobbyIdBase + ++s_lastLobby);
            lobby.MaxMembers = maxMembers;
            lobby.Owner = creator.Id;
            lobby.Members.Add(creator.Id);
            s_lobbies.Add(lobby.Id.m_SteamID, lobby);

            SteamAPICall_t call = NewCall();
            LobbyCreated_t created = new LobbyCreated_t();
            created.m_eResult = EResult.k_EResultOK;
            created.m_ulSteamIDLobby = lobby.Id.m_SteamID;
            PostTo(creator, created, call);
            PostTo(creator, Entered(lobby.Id, EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess), SteamAPICall_t.Invalid);
            return call;
        }

        public static SteamAPICall_t JoinLobby(Account joiner, CSteamID id)
        {
            SteamAPICall_t call = NewCall();
            Lobby lobby = GetLobby(id);
            EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if (lobby == null)
            {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            }
            else if (!lobby.Members.Contains(joiner.Id))
            {
                if (lobby.Members.Count >= lobby.MaxMembers)
                {
                    response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
                }
                else
                {
                    lobby.Members.Add(joiner.Id);
                    ChatUpdate(lobby, joiner.Id, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
                }
            }
            PostTo(joiner, Entered(id, response), call);
            return call;
        }

        /// <summary>The last one out closes the lobby; an owner leaving hands it to the first left.</summary>
        public static void LeaveLobby(Account leaver, CSteamID id)
        {
            Lobby lobby = GetLobby(id);
            if (lobby == null || !lobby.Members.Remove(leaver.Id))
            {
                return;
            }
            if (lobby.Members.Count == 0)
            {
                s_lobbies.Remove(id.m_SteamID);
                return;
            }
            if (lobby.Owner == leaver.Id)
            {
                lobby.Owner = lobby.Members[0];
            }
            ChatUpdate(lobby, leaver.Id, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
        }

        /// <summary>Only the owner sets the lobby's data and its owner; every member hears of it.</summary>
        public static bool SetLobbyData(Account setter, CSteamID id, string key, string value)
        {
            Lobby lobby = GetLobby(id);
            if (lobby == null || lobby.Owner != setter.Id)
            {
                return false;
            }
            lobby.Data[key] = value;
            DataUpdate(lobby);
            return true;
        }

        public static bool SetLobbyOwner(Account owner, CSteamID id, CSteamID newOwner)
        {
            Lobby lobby = GetLobby(id);
            if (lobby == null || lobby.Owner != owner.Id || !lobby.Members.Contains(newOwner))
            {
                return false;
            }
            lobby.Owner = newOwner;
            DataUpdate(lobby);
            return true;
        }

        /// <summary>The lobby as its member sees it; others see no lobby.</summary>
        public static Lobby GetLobbyOfMember(Account member, CSteamID id)
        {
            Lobby lobby = GetLobby(id);
            return lobby != null && member != null && lobby.Members.Contains(member.Id) ? lobby : null;
        }

        private static LobbyEnter_t Entered(CSteamID lobby, EChatRoomEnterResponse response)
        {
            LobbyEnter_t entered = new LobbyEnter_t();
            entered.m_ulSteamIDLobby = lobby.m_SteamID;
            entered.m_EChatRoomEnterResponse = (uint)response;
            return entered;
        }

        private static void ChatUpdate(Lobby lobby, CSteamID changed, EChatMemberStateChange change)
        {
            LobbyChatUpdate_t update = new LobbyChatUpdate_t();
            update.m_ulSteamIDLobby = lobby.Id.m_SteamID;
            update.m_ulSteamIDUserChanged = changed.m_SteamID;
            update.m_rgfChatMemberStateChange = (uint)change;
            PostToMembers(lobby, update, changed);
        }

        private static void DataUpdate(Lobby lobby)
        {
            LobbyDataUpdate_t update = new LobbyDataUpdate_t();
            update.m_ulSteamIDLobby = lobby.Id.m_SteamID;
            update.m_ulSteamIDMember = lobby.Id.m_SteamID;
            PostToMembers(lobby, update, CSteamID.Nil);
        }

        private static void PostToMembers(Lobby lobby, object data, CSteamID except)
        {
            if (s_user != null && s_user.Id != except && lobby.Members.Contains(s_user.Id))
            {
                Post(data);
            }
        }

        private static void PostTo(Account account, object data, SteamAPICall_t call)
        {
            if (account == s_user)
            {
                Post(data, call);
            }
        }
        #endregion

        #region Peer to peer
        /// <summary>A packet to oneself, or to another member of a lobby the sender is in.</summary>
        public static bool Send(Account sender, CSteamID remote, byte[] data, uint size, int channel)
        {
            Account recipient = GetAccount(remote);
            if (sender == null || recipient == null)
            {
                return false;
            }
            if (recipient != sender && !ShareALobby(sender.Id, remote))
            {
                return false;
            }
            Queue<Packet> queue;
            if (!recipient.Packets.TryGetValue(channel, out queue))
            {
                queue = new Queue<Packet>();
                recipient.Packets.Add(channel, queue);
            }
            Packet packet = new Packet();
            packet.Sender = sender.Id;
            packet.Data = new byte[size];
            Array.Copy(data, packet.Data, size);
            queue.Enqueue(packet);
            return true;
        }

        /// <summary>The next packet for the account on the channel, or null.</summary>
        public static Packet Peek(Account recipient, int channel)
        {
            Queue<Packet> queue;
            if (recipient == null || !recipient.Packets.TryGetValue(channel, out queue) || queue.Count == 0)
            {
                return null;
            }
            return queue.Peek();
        }

        public static Packet Read(Account recipient, int channel)
        {
            Packet packet = Peek(recipient, channel);
            if (packet != null)
            {
                recipient.Packets[channel].Dequeue();
            }
            return packet;
        }

        private static bool ShareALobby(CSteamID first, CSteamID second)
        {
            foreach (Lobby lobby in s_lobbies.Values)
            {
                if (lobby.Members.Contains(first) && lobby.Members.Contains(second))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Achievements
        /// <summary>The names of the achievements given so far, each once, in the order first given.</summary>
        public static List<string> AchievementNames
        {
            get { return s_achievementNames; }
        }

        public static void KnowAchievement(string name)
        {
            if (!s_achievementNames.Contains(name))
            {
                s_achievementNames.Add(name);
            }
        }
        #endregion
    }
}
