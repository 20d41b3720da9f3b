// Stand-in for the game's online services server (accounts, matchmaking and the server browser,
// leaderboards, progression points, configuration and server status), reached through the
// code's own Localhost server type: an HTTP server on this machine that reads the XML requests
// the game posts and answers with XML built from them and from what it keeps (the accounts and
// their points, the groups waiting for a match, the registered games, the configuration and the
// season it was given). The platform login takes the account from the platform's token (the store
// client stand-in's ticket holds the account's id) and checks that the player owns the game: like
// every licence check, it is refused here, unless a test's own call sets OwnershipConfirmed. Every
// login answers the season (active or not, its display offset, the current season id).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace OnlineServer
{
    public class OnlineServiceServer : IDisposable
    {
        /// <summary>The port of the code's Localhost server address.</summary>
        public const int c_defaultPort = 80;

        private const string c_dateFormat = "yyyy-MM-ddTHH:mm:ssZ";

        private class Account
        {
            public string SessionToken;
            public string PlatformToken;
            public string Name;
            public string Title;
            public int Points;
        }

        private class WaitingGroup
        {
            public string GroupLobbyId;
            public string GameLobbyId;
            public int GroupSize;
            public DateTime Entered;
        }

        private class MatchPool
        {
            public string RaceKey = Guid.NewGuid().ToString("N");
            public List<WaitingGroup> Groups = new List<WaitingGroup>();
        }

        private class RegisteredGame
        {
            public string GroupId;
            public string Description;
        }

        private readonly object m_lock = new object();
        /// <summary>How long Start waits for the port while another process's server holds it.</summary>
        private static readonly TimeSpan c_portWait = TimeSpan.FromSeconds(60);

        private HttpListener m_listener = new HttpListener();
        private readonly int m_port;

        private readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, MatchPool> m_pools = new Dictionary<string, MatchPool>();
        private readonly Dictionary<string, List<RegisteredGame>> m_games = new Dictionary<string, List<RegisteredGame>>();
        private readonly List<double> m_rankedWaits = new List<double>();
        private readonly List<double> m_nonRankedWaits = new List<double>();

        public OnlineServiceServer(int port = c_defaultPort)
        {
            m_port = port;
            Configuration = new XElement("GameConfigurationData");
        }

        /// <summary>
        /// Whether the platform says the player owns the game. No platform answers here, so it is
        /// false and every login is refused, until a test's own call sets it.
        /// </summary>
        public bool OwnershipConfirmed { get; set; }

        /// <summary>The game configuration handed out at login (playlists, events, divisions, server values).</summary>
        public XElement Configuration { get; set; }

        /// <summary>Whether a season is running (none, until set), handed out at login in the game information.</summary>
        public bool SeasonActive { get; set; }

        /// <summary>What the game adds to the season id before it works out the season number it shows (0 until set).</summary>
        public int SeasonDisplayOffset { get; set; }

        /// <summary>The id of the current season (0 until set), handed out at login in the game information.</summary>
        public int CurrentSeasonId { get; set; }

        /// <summary>
        /// Starts listening. The port is this machine's one for the code's Localhost address, so
        /// the server of another process (another test run) may hold it for a while: the start
        /// waits until it is free.
        /// </summary>
        public void Start()
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                m_listener.Prefixes.Add("http://localhost:" + m_port + "/");
                m_listener.Prefixes.Add("http://127.0.0.1:" + m_port + "/");
                try
                {
                    m_listener.Start();
                    break;
                }
                catch (HttpListenerException) when (waited.Elapsed < c_portWait)
                {
                    m_listener.Close();
                    m_listener = new HttpListener();
                    Thread.Sleep(50);
                }
            }
            new Thread(Serve) { IsBackground = true, Name = "OnlineServiceServer" }.Start();
        }

        public void Dispose()
        {
            if (m_listener.IsListening)
            {
                m_listener.Stop();
            }
            m_listener.Close();
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            XElement reply;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                string action = path.Substring(path.LastIndexOf('/') + 1);
                XElement request = null;
                if (context.Request.HttpMethod == "POST")
                {
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        request = XElement.Parse(reader.ReadToEnd());
                    }
                }
                lock (m_lock)
                {
                    reply = Handle(action, request);
                }
                if (reply == null)
                {
                    status = 404;
                    reply = Failure("UnknownAction");
                }
            }
            catch (RefusedException refused)
            {
                status = refused.Status;
                reply = Failure(refused.Message);
            }
            catch (Exception e)
            {
                status = 400;
                reply = Failure(e.GetType().Name);
            }

            byte[] body = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/xml";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException)
            {
                // The server stopped, or the caller went, while the answer was made: no one takes it.
            }
        }

        private class RefusedException : Exception
        {
            public int Status;

            public RefusedException(int status, string reason) : base(reason)
            {
                Status = status;
            }
        }

        private static XElement Failure(string reason)
        {
            return new XElement("Error", new XElement("ReasonDetail", reason));
        }

        private XElement Handle(string action, XElement request)
        {
            switch (action)
            {
                case "ServerStatus.xml": return ServerStatus();
                case "Login": return Login(request);
                case "UpdateAccountTitle": return UpdateAccountTitle(request);
                case "RegisterServer": return RegisterServer(request);
                case "GetGames": return GetGames(request);
                case "EnterMatchmaking2": return EnterMatchmaking(request);
                case "CancelMatchmaking": return CancelMatchmaking(request);
                case "RegisterActiveGameWithPlayers": return RegisterActiveGame(request);
                case "DebugMessage": return DebugMessage(request);
                case "GetElite": return GetElite(request);
                case "GetFriends": return GetFriends(request);
                case "GetEliteRank": return GetEliteRank(request);
                case "AddPoints": return AddPoints(request);
                default: return null;
            }
        }

        private static string Text(XElement request, string name)
        {
            XElement element = request.Element(name);
            return element == null ? null : element.Value;
        }

        private static int Number(XElement request, string name)
        {
            string text = Text(request, name);
            return string.IsNullOrEmpty(text) ? 0 : int.Parse(text, CultureInfo.InvariantCulture);
        }

        private Account Session(XElement request)
        {
            Account account;
            string token = Text(request, "SessionToken");
            if (token == null || !m_accounts.TryGetValue(token, out account))
            {
                throw new RefusedException(401, "InvalidAuthenticationToken");
            }
            return account;
        }

        private XElement ServerStatus()
        {
            return new XElement("OnlineServiceStatus",
                new XElement("Message", new XElement("display", "false"), new XElement("localize", "false"), new XElement("Value", string.Empty)),
                new XElement("ServerStatus", new XElement("accessible", m_listener.IsListening ? "true" : "false")),
                new XElement("Pritarel", new XElement("enabled", "false")));
        }

        private XElement Login(XElement request)
        {
            if (!OwnershipConfirmed)
            {
                throw new RefusedException(403, "SteamUserDoesNotOwnApp");
            }
            string platformToken = Text(request, "PlatformToken");
            if (string.IsNullOrEmpty(platformToken))
            {
                throw new RefusedException(403, "InvalidLoginCredentials");
            }
            platformToken = PlatformId(platformToken);

            Account account = m_accounts.Values.FirstOrDefault(a => a.PlatformToken == platformToken);
            if (account == null)
            {
                account = new Account() { SessionToken = Guid.NewGuid().ToString("N"), PlatformToken = platformToken };
                m_accounts.Add(account.SessionToken, account);
            }
            account.Name = Text(request, "Name");
            if (account.Title == null)
            {
                account.Title = Text(request, "Title");
            }

            return new XElement("LoginDetails",
                new XElement("SessionToken", account.SessionToken),
                new XElement("GameInfo",
                    new XElement("SeasonInfo", new XElement("IsSeasonActive", SeasonActive ? "true" : "false"), new XElement("DisplayOffset", SeasonDisplayOffset)),
                    new XElement("ScoreInfo", new XElement("CurrentSeasonID", CurrentSeasonId))),
                new XElement(Configuration),
                new XElement("ServerTime", DateTime.UtcNow.ToString(c_dateFormat, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The platform's id of the account that a login token stands for, as the platform answers
        /// the server's check of the token: the store client stand-in's ticket (the account id's
        /// eight bytes in hex, least first, with the game's "^^^^true" after it) holds the id; any
        /// other token stands for an account of its own.
        /// </summary>
        private static string PlatformId(string platformToken)
        {
            const string c_ticketEnd = "^^^^true";
            if (platformToken.Length != 16 + c_ticketEnd.Length || !platformToken.EndsWith(c_ticketEnd, StringComparison.Ordinal))
            {
                return platformToken;
            }
            return BitConverter.ToUInt64(Convert.FromHexString(platformToken.Substring(0, 16)), 0).ToString(CultureInfo.InvariantCulture);
        }

        private XElement UpdateAccountTitle(XElement request)
        {
            Session(request).Title = Text(request, "Title");
            return new XElement("UpdateAccountTitleResult");
        }

        private XElement RegisterServer(XElement request)
        {
            Session(request);
            string key = Text(request, "GameType") + "/" + Number(request, "NetworkVersion");
            List<RegisteredGame> games;
            if (!m_games.TryGetValue(key, out games))
            {
                games = new List<RegisteredGame>();
                m_games.Add(key, games);
            }
            string groupId = Text(request, "GroupId");
            games.RemoveAll(g => g.GroupId == groupId);
            games.Add(new RegisteredGame() { GroupId = groupId, Description = Text(request, "Description") });
            return new XElement("RegisterServerResult");
        }

        private XElement GetGames(XElement request)
        {
            Session(request);
            string key = Text(request, "GameType") + "/" + Number(request, "NetworkVersion");
            List<RegisteredGame> games;
            m_games.TryGetValue(key, out games);
            XElement list = new XElement("Games");
            if (games != null)
            {
                foreach (RegisteredGame game in games)
                {
                    list.Add(new XElement("AvailableGame", new XElement("GroupId", game.GroupId), new XElement("Description", game.Description)));
                }
            }
            return new XElement("GetGamesResult", list);
        }

        private static string PoolKey(XElement request)
        {
            return string.Join("/", Text(request, "GameType"), Text(request, "RuleSet"), Text(request, "Ranking"), Number(request, "NetworkVersion"));
        }

        /// <summary>
        /// Puts the group in the pool of its game type, rule set, ranking and version (a group that
        /// enters again keeps its place) and answers with the match as it stands: every group in
        /// the pool, the first one hosting, the teams dealt in turn.
        /// </summary>
        private XElement EnterMatchmaking(XElement request)
        {
            Session(request);
            string key = PoolKey(request);
            MatchPool pool;
            if (!m_pools.TryGetValue(key, out pool))
            {
                pool = new MatchPool();
                m_pools.Add(key, pool);
            }

            string groupLobbyId = Text(request, "GroupLobbyId");
            WaitingGroup group = pool.Groups.FirstOrDefault(g => g.GroupLobbyId == groupLobbyId);
            if (group == null)
            {
                group = new WaitingGroup() { GroupLobbyId = groupLobbyId, Entered = DateTime.UtcNow };
                pool.Groups.Add(group);
            }
            group.GameLobbyId = Text(request, "GameLobbyId");
            group.GroupSize = Number(request, "GroupSize");

            XElement groups = new XElement("Groups");
            for (int i = 0; i < pool.Groups.Count; ++i)
            {
                WaitingGroup member = pool.Groups[i];
                groups.Add(new XElement("MatchmakingGroup",
                    new XElement("GroupLobbyId", member.GroupLobbyId),
                    new XElement("GameLobbyId", member.GameLobbyId),
                    new XElement("GroupSize", member.GroupSize),
                    new XElement("Team", (i % 2) + 1),
                    new XElement("IsHost", i == 0 ? "true" : "false")));
            }

            return new XElement("MatchmakingResult",
                new XElement("RaceKey", pool.RaceKey),
                new XElement("AverageWaitTimeRanked", Average(m_rankedWaits).ToString(CultureInfo.InvariantCulture)),
                new XElement("AverageWaitTimeNonRanked", Average(m_nonRankedWaits).ToString(CultureInfo.InvariantCulture)),
                groups);
        }

        private static double Average(List<double> values)
        {
            return values.Count == 0 ? 0 : values.Average();
        }

        private XElement CancelMatchmaking(XElement request)
        {
            Session(request);
            MatchPool pool;
            if (m_pools.TryGetValue(PoolKey(request), out pool))
            {
                string groupLobbyId = Text(request, "GroupLobbyId");
                pool.Groups.RemoveAll(g => g.GroupLobbyId == groupLobbyId);
            }
            return new XElement("CancelMatchmakingResult");
        }

        /// <summary>
        /// The match of the race key started: its pool is closed, and the time its groups waited
        /// counts in the average of the ranking it is played at (the game enters every pool
        /// unranked).
        /// </summary>
        private XElement RegisterActiveGame(XElement request)
        {
            Session(request);
            string raceKey = Text(request, "RaceKey");
            foreach (KeyValuePair<string, MatchPool> entry in m_pools.ToList())
            {
                if (entry.Value.RaceKey == raceKey)
                {
                    List<double> waits = Text(request, "Ranking") == "Ranked" ? m_rankedWaits : m_nonRankedWaits;
                    foreach (WaitingGroup group in entry.Value.Groups)
                    {
                        waits.Add((DateTime.UtcNow - group.Entered).TotalSeconds);
                    }
                    m_pools.Remove(entry.Key);
                }
            }
            return new XElement("RegisterActiveGameWithPlayersResult");
        }

        private XElement DebugMessage(XElement request)
        {
            Session(request);
            return new XElement("DebugMessageResult");
        }

        private XElement AddPoints(XElement request)
        {
            Account account = Session(request);
            account.Points += Number(request, "Points");
            return new XElement("AddPointsResult", new XElement("Points", account.Points));
        }

        /// <summary>The accounts by points, most first (by name where equal).</summary>
        private List<Account> Ranking()
        {
            return m_accounts.Values.OrderByDescending(a => a.Points).ThenBy(a => a.Name, StringComparer.Ordinal).ToList();
        }

        private static XElement Entry(Account account)
        {
            return new XElement("LeaderboardEntry",
                new XElement("PlatformID", account.PlatformToken),
                new XElement("Name", account.Name),
                new XElement("Title", account.Title),
                new XElement("Points", account.Points));
        }

        private XElement Entries(IEnumerable<Account> rows, Account player, List<Account> ranking)
        {
            return new XElement("LeaderboardEntries",
                new XElement("Entries", rows.Select(Entry)),
                new XElement("PlayerRank", ranking.IndexOf(player)),
                new XElement("PlayerScore", player.Points));
        }

        /// <summary>Rows from StartRank, NumResults of them. Ranks count from 0, as the game reads them (it shows rank + 1).</summary>
        private XElement GetElite(XElement request)
        {
            Account player = Session(request);
            List<Account> ranking = Ranking();
            return Entries(ranking.Skip(Number(request, "StartRank")).Take(Number(request, "NumResults")), player, ranking);
        }

        private XElement GetFriends(XElement request)
        {
            Account player = Session(request);
            List<Account> ranking = Ranking();
            HashSet<string> platformIds = new HashSet<string>(request.Descendants("PlatformId").Select(e => e.Value));
            return Entries(ranking.Where(a => platformIds.Contains(a.PlatformToken)).Take(Number(request, "MaxEntries")), player, ranking);
        }

        private XElement GetEliteRank(XElement request)
        {
            Account player = Session(request);
            return new XElement("UserRank", new XElement("Rank", Ranking().IndexOf(player)));
        }
    }
}
