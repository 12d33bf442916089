// Stand-in for the game's servers: the configuration/profile/session service (OnlineMobileService) and the
// guild/content server (RendezVousService), with the online-services sign-in (RestUbiService) as a plain
// stand-in. A small HTTP server on 127.0.0.1, on a free port, that answers the requests the client sends
// from data it keeps in memory: configuration, device registration, the "Server-Time" header on every
// answer, federated profiles, sessions (a registered player's profile id, with its user profile content),
// game sessions and their buckets, clans and their seasons, contents, and the energy and raid-ticket
// resources kept in the player's user profile. Receipt validation always refuses: no purchase is ever
// paid here.
// Point the client at it with OnlineConfiguration.GameServerUrl or the GAME_SERVER_URL environment variable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class GameServerStandIn
    {
        sealed class Refusal : Exception
        {
            public readonly int Code;
            public Refusal(int code, string message) : base(message) { Code = code; }
        }

        sealed class Request
        {
            public string Method;
            public string[] Path;
            public Dictionary<string, string> Query;
            public Dictionary<string, string> Form;
            public JObject Body;
            public string ProfileId;

            public string Arg(string key)
            {
                string value;
                if (Query.TryGetValue(key, out value) || (Form != null && Form.TryGetValue(key, out value))) return value;
                return null;
            }

            public string Need(string key)
            {
                string value = Arg(key);
                if (value == null) throw new Refusal(400, "Missing parameter '" + key + "'");
                return value;
            }
        }

        const int MaxMembers = 50;
        // Energy: level + 25 at most, a point every 10 minutes, a point of hard currency per missing point;
        // a full refill gives a bonus raid ticket.
        const int MaxEnergyBase = 25;
        const int EnergyRefillDelaySecs = 600;
        const int EnergyRefillCostPerPoint = 1;
        const int BonusRaidTickets = 1;
        const string UserProfileContent = "user_profile";

        HttpListener m_listener;
        readonly object m_lock = new object();
        int m_nextId;

        // Configuration and profile service: devices by uid, federated ids by access token, profiles by federated id.
        readonly Dictionary<string, string> m_federatedIdOfDevice = new Dictionary<string, string>();
        readonly Dictionary<string, string> m_federatedIdOfToken = new Dictionary<string, string>();
        readonly Dictionary<string, JObject> m_profiles = new Dictionary<string, JObject>();
        // Game sessions: buckets by session id then bucket name, each a log of entries.
        readonly Dictionary<string, Dictionary<string, List<JObject>>> m_sessions = new Dictionary<string, Dictionary<string, List<JObject>>>();
        readonly Dictionary<string, string> m_sessionOwners = new Dictionary<string, string>();
        // Sign-in: profile ids by federated id.
        readonly Dictionary<string, string> m_profileIdOfFederatedId = new Dictionary<string, string>();
        // Guild server: clans by id, their season progress by clan and season id, contents by type then id.
        readonly Dictionary<long, JObject> m_clans = new Dictionary<long, JObject>();
        readonly Dictionary<string, JObject> m_seasonProgress = new Dictionary<string, JObject>();
        readonly Dictionary<string, Dictionary<string, JObject>> m_contents = new Dictionary<string, Dictionary<string, JObject>>();

        /// <summary>Base address, ending with '/', once started.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Listens on a free port of 127.0.0.1 and returns the base address.</summary>
        public string Start()
        {
            for (int attempt = 0; m_listener == null; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { listener.Start(); }
                catch (HttpListenerException) { if (attempt >= 10) throw; continue; }
                m_listener = listener;
                BaseUrl = "http://127.0.0.1:" + port + "/";
            }
            Task.Run(Listen);
            return BaseUrl;
        }

        public void Stop()
        {
            if (m_listener == null) return;
            m_listener.Close();
            m_listener = null;
            lock (m_lock) Monitor.PulseAll(m_lock);
        }

        async Task Listen()
        {
            HttpListener listener = m_listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            int code = 200;
            JToken answer;
            try
            {
                Request request = Read(context.Request);
                lock (m_lock) answer = Route(request);
            }
            catch (Refusal refusal)
            {
                code = refusal.Code;
                answer = new JObject { { "httpCode", code }, { "error_code", code }, { "message", refusal.Message } };
            }
            catch (Exception e)
            {
                code = 400;
                answer = new JObject { { "httpCode", code }, { "error_code", code }, { "message", e.Message } };
            }

            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            HttpListenerResponse response = context.Response;
            response.StatusCode = code;
            response.ContentType = "application/json";
            response.Headers["Server-Time"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            response.ContentLength64 = body.Length;
            try { response.OutputStream.Write(body, 0, body.Length); response.Close(); }
            catch (Exception) { }
        }

        static Request Read(HttpListenerRequest http)
        {
            var request = new Request
            {
                Method = http.HttpMethod,
                Path = http.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray(),
                Query = Pairs(http.Url.Query.TrimStart('?')),
                ProfileId = http.Headers["Profile-Id"],
            };
            string text;
            using (var reader = new StreamReader(http.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
            if (text.Length > 0)
            {
                if (http.ContentType != null && http.ContentType.StartsWith("application/x-www-form-urlencoded"))
                    request.Form = Pairs(text);
                else
                    request.Body = JObject.Parse(text);
            }
            return request;
        }

        static Dictionary<string, string> Pairs(string encoded)
        {
            var pairs = new Dictionary<string, string>();
            foreach (string pair in encoded.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equal = pair.IndexOf('=');
                string key = equal < 0 ? pair : pair.Substring(0, equal);
                pairs[WebUtility.UrlDecode(key)] = equal < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equal + 1));
            }
            return pairs;
        }

        JToken Route(Request request)
        {
            string[] path = request.Path;
            if (path.Length == 0) return Configuration();
            switch (path[0])
            {
                case "profile": return Profile(request);
                case "session": return Session(request);
                case "sessions": return SignIn(request);
                case "receipt": throw new Refusal(402, "Receipt refused: no purchase is paid on this machine");
                case "clans": return Clans(request);
                case "contents": return Contents(request);
                case "resources": return Resources(request);
            }
            throw new Refusal(404, "No such service: " + path[0]);
        }

        string NewId() { return Convert.ToString(++m_nextId); }

        JObject Configuration()
        {
            return new JObject
            {
                { "user_profile", BaseUrl + "profile/" },
                { "game_session", BaseUrl + "session/" },
                { "google_receipt_validation", BaseUrl + "receipt/" },
            };
        }

        string FederatedIdOfToken(Request request)
        {
            string federatedId;
            if (!m_federatedIdOfToken.TryGetValue(request.Need("ubimobi_access_token"), out federatedId))
                throw new Refusal(401, "Unknown access token");
            return federatedId;
        }

        //-----------------------
        // Profile service
        //-----------------------

        JToken Profile(Request request)
        {
            switch (request.Arg("action"))
            {
                case null:
                    // The server-time request: the header is the answer.
                    return new JArray();
                case "register":
                    return Register(request);
                case "game_set":
                    return SetGameData(request);
                case "game_get":
                    return GetGameData(request);
            }
            throw new Refusal(400, "Unknown action '" + request.Arg("action") + "'");
        }

        JObject Register(Request request)
        {
            string device = request.Need("deviceuid");
            string federatedId;
            if (!m_federatedIdOfDevice.TryGetValue(device, out federatedId))
            {
                federatedId = "fed-" + NewId();
                m_federatedIdOfDevice[device] = federatedId;
            }
            string token = Guid.NewGuid().ToString("N");
            m_federatedIdOfToken[token] = federatedId;
            return new JObject { { "device", new JObject { { "ubimobi_access_token", token }, { "federated_id", federatedId } } } };
        }

        JObject SetGameData(Request request)
        {
            string federatedId = FederatedIdOfToken(request);
            JToken data = JToken.Parse(request.Need("data"));
            JObject profile;
            if (!m_profiles.TryGetValue(federatedId, out profile))
                m_profiles[federatedId] = profile = new JObject { { "federated_id", federatedId } };
            if (request.Arg("type") == "full")
            {
                // The whole profile is rewritten: its public and private parts are the ones given.
                profile.Remove("public");
                profile.Remove("private");
                foreach (JProperty part in ((JObject)data).Properties().Where(p => p.Name == "public" || p.Name == "private"))
                    profile[part.Name] = part.Value;
            }
            else
            {
                // A fragment: its keys are set in the public or private part, the others are kept.
                string scope = request.Arg("public") == "1" ? "public" : "private";
                JObject part = profile[scope] as JObject;
                if (part == null) profile[scope] = part = new JObject();
                part.Merge(data);
            }
            return new JObject { { "federated_id", federatedId } };
        }

        /// <summary>The asked profiles that exist; the private part only of the asker's own.</summary>
        JArray GetGameData(Request request)
        {
            string own = FederatedIdOfToken(request);
            string[] ids = request.Arg("federated_id") != null ? request.Arg("federated_id").Split(',') : new[] { own };
            var found = new JArray();
            foreach (string id in ids)
            {
                JObject profile;
                if (!m_profiles.TryGetValue(id, out profile)) continue;
                var copy = (JObject)profile.DeepClone();
                if (id != own) copy.Remove("private");
                found.Add(copy);
            }
            return found;
        }

        //-----------------------
        // Sign-in
        //-----------------------

        /// <summary>
        /// A session for the registered player the access token names: the same profile id at each sign-in,
        /// and a user profile content that tells its federated id.
        /// </summary>
        JObject SignIn(Request request)
        {
            string federatedId = FederatedIdOfToken(request);
            string profileId;
            if (!m_profileIdOfFederatedId.TryGetValue(federatedId, out profileId))
                m_profileIdOfFederatedId[federatedId] = profileId = "profile-" + NewId();
            UserProfile(profileId)["federated_id"] = federatedId;
            DateTime now = DateTime.UtcNow;
            return new JObject
            {
                { "profileId", profileId }, { "userId", profileId }, { "sessionId", Guid.NewGuid().ToString("N") },
                { "ticket", Guid.NewGuid().ToString("N") }, { "serverTime", now.ToString("o") }, { "expiration", now.AddHours(3).ToString("o") },
            };
        }

        //-----------------------
        // Game sessions and buckets
        //-----------------------

        JToken Session(Request request)
        {
            string federatedId = FederatedIdOfToken(request);
            string action = request.Need("action");
            if (action == "start")
            {
                string id = "session-" + NewId();
                m_sessions[id] = new Dictionary<string, List<JObject>>();
                m_sessionOwners[id] = federatedId;
                return new JObject { { "game_session_id", id }, { "allowed", request.Arg("allowed") ?? "all" } };
            }
            string sessionId = request.Need("game_session_id");
            Dictionary<string, List<JObject>> buckets;
            if (!m_sessions.TryGetValue(sessionId, out buckets)) throw new Refusal(404, "No game session " + sessionId);
            if (action == "stop")
            {
                if (m_sessionOwners[sessionId] != federatedId) throw new Refusal(403, "Only its owner stops a game session");
                m_sessions.Remove(sessionId);
                return new JObject { { "game_session_id", sessionId } };
            }

            string bucketName = request.Need("bucket");
            if (action == "bucket_create")
            {
                if (buckets.ContainsKey(bucketName)) throw new Refusal(409, "Bucket " + bucketName + " exists");
                buckets[bucketName] = new List<JObject>();
                return new JObject { { "bucket", bucketName } };
            }
            List<JObject> bucket;
            if (!buckets.TryGetValue(bucketName, out bucket)) throw new Refusal(404, "No bucket " + bucketName);
            switch (action)
            {
                case "set":
                    return Append(bucket, request, federatedId);
                case "get":
                    return Entries(bucket, request);
            }
            throw new Refusal(400, "Unknown action '" + action + "'");
        }

        JObject Append(List<JObject> bucket, Request request, string federatedId)
        {
            string id = NewId();
            var entry = new JObject { { "id", id }, { "cas", id }, { "federated_id", federatedId }, { "data", request.Need("data") } };
            bucket.Add(entry);
            Monitor.PulseAll(m_lock);
            return entry;
        }

        /// <summary>
        /// Entries after the "end" (or "cas") id given; with "longpoll" the answer waits up to that many
        /// seconds for a new entry.
        /// </summary>
        JArray Entries(List<JObject> bucket, Request request)
        {
            long after = Convert.ToInt64(request.Arg("end") ?? request.Arg("cas") ?? "0");
            DateTime until = DateTime.UtcNow.AddSeconds(Convert.ToInt32(request.Arg("longpoll") ?? "0"));
            while (true)
            {
                var newer = new JArray(bucket.Where(e => (long)e["id"] > after));
                TimeSpan left = until - DateTime.UtcNow;
                if (newer.Count > 0 || left <= TimeSpan.Zero || m_listener == null) return newer;
                Monitor.Wait(m_lock, left);
            }
        }

        //-----------------------
        // Clans
        //-----------------------

        string Player(Request request)
        {
            if (string.IsNullOrEmpty(request.ProfileId)) throw new Refusal(401, "No Profile-Id header");
            return request.ProfileId;
        }

        JObject Clan(string key, string player)
        {
            long id = -1;
            if (key == "mine") id = MembershipOf(player);
            else long.TryParse(key, out id);
            JObject clan;
            if (!m_clans.TryGetValue(id, out clan)) throw new Refusal(404, "No clan " + key);
            return clan;
        }

        long MembershipOf(string player)
        {
            foreach (JObject clan in m_clans.Values)
                if (clan["members"].Any(m => (string)m["profileId"] == player)) return (long)clan["id"];
            return -1;
        }

        static JObject Member(string profileId, string role)
        {
            return new JObject { { "profileId", profileId }, { "role", role }, { "creationDate", DateTime.UtcNow.ToString("o") } };
        }

        static JObject Find(JToken list, string profileId)
        {
            return (JObject)list.FirstOrDefault(m => (string)m["profileId"] == profileId);
        }

        static string RoleIn(JObject clan, string player)
        {
            JObject member = Find(clan["members"], player);
            return member != null ? (string)member["role"] : null;
        }

        static void NeedRole(JObject clan, string player, params string[] roles)
        {
            if (!roles.Contains(RoleIn(clan, player))) throw new Refusal(403, "Not allowed for this member");
        }

        static JObject Info(JObject clan)
        {
            var info = (JObject)clan.DeepClone();
            info["membersCount"] = clan["members"].Count();
            info["maxMembersCount"] = MaxMembers;
            info["applicationsCount"] = clan["applications"].Count();
            info["invitationsCount"] = clan["invitations"].Count();
            info["bannedMembersCount"] = clan["bannedMembers"].Count();
            // The pending invitations, where the client looks for them in a clan's info.
            info["invitation"] = clan["invitations"].DeepClone();
            return info;
        }

        void Join(JObject clan, string player)
        {
            if (MembershipOf(player) != -1) throw new Refusal(409, "Already in a clan");
            if (clan["members"].Count() >= MaxMembers) throw new Refusal(409, "The clan is full");
            ((JArray)clan["members"]).Add(Member(player, "member"));
        }

        static void Remove(JObject clan, string list, string profileId)
        {
            JObject entry = Find(clan[list], profileId);
            if (entry == null) throw new Refusal(404, profileId + " is not in " + list);
            entry.Remove();
        }

        void Describe(JObject clan, JObject body)
        {
            string name = (string)body["name"];
            if (string.IsNullOrEmpty(name)) throw new Refusal(400, "A clan needs a name");
            if (m_clans.Values.Any(c => c != clan && string.Equals((string)c["name"], name, StringComparison.OrdinalIgnoreCase)))
                throw new Refusal(409, "The name " + name + " is taken");
            clan["name"] = name;
            clan["tag"] = body["tag"];
            clan["countryCode"] = body["location"];
            clan["applicationStatus"] = body["applicationStatus"];
            // The metadata given is merged: keys an edit does not send (its chat session, its required level) are kept.
            JObject metadata = clan["metadata"] as JObject;
            if (metadata == null) clan["metadata"] = metadata = new JObject();
            if (body["metadata"] is JObject) metadata.Merge(body["metadata"]);
        }

        JToken Clans(Request request)
        {
            string player = Player(request);
            string[] path = request.Path;
            string method = request.Method;
            if (path.Length == 2 && method == "GET" && path[1] == "search") return Search(request, c => Matches(c, request));
            if (path.Length == 2 && method == "GET" && path[1] == "available") return Search(request, c => Available(c, request));
            if (path.Length == 2 && method == "GET" && path[1] == "ranking")
                return Search(request, c => true, ByScore);
            if (path.Length == 2 && method == "POST")
            {
                var clan = new JObject
                {
                    { "id", Convert.ToInt64(NewId()) }, { "category", path[1] },
                    { "members", new JArray() }, { "applications", new JArray() }, { "invitations", new JArray() }, { "bannedMembers", new JArray() },
                };
                Describe(clan, request.Body ?? new JObject());
                Join(clan, player);
                clan["members"][0]["role"] = "leader";
                m_clans[(long)clan["id"]] = clan;
                return Info(clan);
            }
            if (path.Length == 2 && method == "GET") return Info(Clan(path[1], player));
            if (path.Length == 2 && method == "DELETE")
            {
                JObject clan = Clan(path[1], player);
                NeedRole(clan, player, "leader");
                m_clans.Remove((long)clan["id"]);
                return new JObject();
            }
            if (path.Length == 3 && method == "GET" && new[] { "applications", "bans", "invitations", "members" }.Contains(path[2]))
            {
                string list = path[2] == "bans" ? "bannedMembers" : path[2];
                return Page(Clan(path[1], player)[list], list, request);
            }
            if (path.Length == 4 && path[2] == "profiles") return ClanProfile(path[1], path[3]);
            if (path.Length == 4 && path[2] == "seasons" && method == "GET") return Season(Clan(path[1], player), path[3]);
            if (path.Length >= 3) return ClanAction(request, Clan(path[2], player), player);
            throw new Refusal(404, "No such clan call");
        }

        JObject ClanAction(Request request, JObject clan, string player)
        {
            string[] path = request.Path;
            string method = request.Method;
            string list = path.Length > 3 ? path[3] : null;
            string target = path.Length > 4 ? path[4] : null;
            string verb = path.Length > 5 ? path[5] : null;
            JObject body = request.Body ?? new JObject();

            if (list == null && method == "PUT")
            {
                NeedRole(clan, player, "leader", "elder");
                Describe(clan, body);
            }
            else if (list == "applications" && target == null && method == "POST")
            {
                if (Find(clan["bannedMembers"], player) != null) throw new Refusal(403, "Banned from this clan");
                if ((string)clan["applicationStatus"] == "AutoAccepted" || Find(clan["invitations"], player) != null)
                    Join(clan, player);
                else if (Find(clan["applications"], player) == null)
                    ((JArray)clan["applications"]).Add(new JObject { { "profileId", player }, { "message", body["message"] } });
            }
            else if (list == "applications" && method == "DELETE") Remove(clan, "applications", target);
            else if (list == "applications" && verb != null)
            {
                NeedRole(clan, player, "leader", "elder");
                Remove(clan, "applications", target);
                if (verb == "accept") Join(clan, target);
            }
            else if (list == "invitations" && target == null && method == "POST")
            {
                NeedRole(clan, player, "leader", "elder");
                ((JArray)clan["invitations"]).Add(new JObject { { "profileId", (string)body["profileId"] }, { "message", body["message"] } });
            }
            else if (list == "invitations" && method == "DELETE") Remove(clan, "invitations", target);
            else if (list == "invitations" && verb != null)
            {
                if (target != player) throw new Refusal(403, "Only the invited player answers an invitation");
                Remove(clan, "invitations", target);
                if (verb == "accept") Join(clan, target);
            }
            else if (list == "members" && method == "PUT")
            {
                NeedRole(clan, player, "leader");
                JObject member = Find(clan["members"], target);
                if (member == null) throw new Refusal(404, target + " is not a member");
                if ((string)body["role"] == "leader") Find(clan["members"], player)["role"] = "elder";
                member["role"] = body["role"];
            }
            else if (list == "members" && method == "DELETE")
            {
                if (target != player) NeedRole(clan, player, "leader", "elder");
                Remove(clan, "members", target);
                if (!clan["members"].Any()) m_clans.Remove((long)clan["id"]);
            }
            else if (list == "bans" && method == "POST")
            {
                NeedRole(clan, player, "leader", "elder");
                string banned = (string)body["profileId"];
                if (Find(clan["members"], banned) != null) Remove(clan, "members", banned);
                ((JArray)clan["bannedMembers"]).Add(new JObject { { "profileId", banned }, { "reason", body["reason"] }, { "creationDate", DateTime.UtcNow.ToString("o") } });
            }
            else if (list == "bans" && method == "DELETE")
            {
                NeedRole(clan, player, "leader", "elder");
                Remove(clan, "bannedMembers", target);
            }
            else throw new Refusal(404, "No such clan call");
            return new JObject();
        }

        /// <summary>The player's relations to the clans of a category, as GuildService reads them.</summary>
        JObject ClanProfile(string category, string profileId)
        {
            var memberships = new JArray();
            var bans = new JArray();
            var invitations = new JArray();
            var applications = new JArray();
            foreach (JObject clan in m_clans.Values.Where(c => (string)c["category"] == category))
            {
                long id = (long)clan["id"];
                var reference = new JObject { { "id", Convert.ToString(id) }, { "name", clan["name"] }, { "category", category } };
                JObject member = Find(clan["members"], profileId);
                if (member != null) memberships.Add(new JObject { { "clan", reference }, { "role", member["role"] } });
                JObject ban = Find(clan["bannedMembers"], profileId);
                if (ban != null) bans.Add(new JObject { { "clanId", id }, { "clan", reference.DeepClone() }, { "creationDate", ban["creationDate"] } });
                if (Find(clan["invitations"], profileId) != null) invitations.Add(new JObject { { "clanId", id } });
                if (Find(clan["applications"], profileId) != null) applications.Add(new JObject { { "clanId", id } });
            }
            return new JObject { { "profileId", profileId }, { "memberships", memberships }, { "bans", bans }, { "invitations", invitations }, { "applications", applications } };
        }

        /// <summary>
        /// The current season is this calendar month, in four weekly chapters, its weekend days endless;
        /// each clan's progress in it starts at zero on its first read and is kept.
        /// </summary>
        JObject Season(JObject clan, string name)
        {
            if (name != "current") throw new Refusal(404, "No season " + name);
            DateTime today = DateTime.UtcNow.Date;
            var start = new DateTime(today.Year, today.Month, 1);
            string id = start.ToString("yyyyMM", CultureInfo.InvariantCulture);
            var chapters = new JArray();
            for (int i = 0; i < 4; i++)
            {
                DateTime chapterStart = start.AddDays(7 * i);
                chapters.Add(new JObject
                {
                    { "title", "Chapter " + (i + 1) }, { "description", "Finish dungeons and defeat enemies" },
                    { "rewards", new JObject { { "gp", 100 * (i + 1) } } },
                    { "start_date", chapterStart.ToString("yyyyMMdd", CultureInfo.InvariantCulture) }, { "is_available", chapterStart <= today },
                });
            }
            DateTime end = start.AddMonths(1).AddDays(-1);
            var endlessDays = new JArray();
            for (DateTime day = start; day <= end; day = day.AddDays(1))
                if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                    endlessDays.Add(day.ToString("yyyyMMdd", CultureInfo.InvariantCulture));

            string key = clan["id"] + "/" + id;
            JObject progress;
            if (!m_seasonProgress.TryGetValue(key, out progress))
            {
                var chapterProgress = new JArray();
                for (int i = 0; i < chapters.Count; i++)
                    chapterProgress.Add(new JObject { { "finish_" + 5 * (i + 1) + "_dungeon", 0 }, { "kill_" + 50 * (i + 1) + "_enemy", 0 } });
                m_seasonProgress[key] = progress = new JObject
                {
                    { "current_chapter", 0 }, { "chapters", chapterProgress },
                    { "war_effort", new JObject { { "state", "Unavailable" }, { "level", 0 }, { "amount", 0 } } },
                };
            }
            int rank = m_clans.Values.OrderBy(ByScore).ThenBy(c => (long)c["id"]).ToList().IndexOf(clan) + 1;
            return new JObject
            {
                { "guild_rank", new JObject { { "guild_rank", rank } } },
                { "season_configuration", new JObject
                    {
                        { "id", id }, { "title", "Season {SeasonId}" },
                        { "start_date", start.ToString("yyyyMMdd", CultureInfo.InvariantCulture) }, { "end_date", end.ToString("yyyyMMdd", CultureInfo.InvariantCulture) },
                        { "chapters", chapters }, { "endless_days", endlessDays }, { "war_effort", new JArray() },
                    } },
                { "season_progress", progress.DeepClone() },
            };
        }

        static int ByScore(JObject clan)
        {
            return -(int)(clan["metadata"]["score"] ?? 0);
        }

        /// <summary>The name matches the pattern, where '*' stands for any text; letter case is ignored.</summary>
        static bool Matches(JObject clan, Request request)
        {
            string name = request.Arg("name");
            int count = clan["members"].Count();
            string pattern = name == null ? null : "^" + Regex.Escape(name).Replace("\\*", ".*") + "$";
            return (name == null || Regex.IsMatch((string)clan["name"], pattern, RegexOptions.IgnoreCase))
                && (request.Arg("tag") == null || (string)clan["tag"] == request.Arg("tag"))
                && (request.Arg("country") == null || (string)clan["countryCode"] == request.Arg("country"))
                && (request.Arg("application_status") == null || (string)clan["applicationStatus"] == request.Arg("application_status"))
                && (request.Arg("min_members") == null || count >= Convert.ToInt32(request.Arg("min_members")))
                && (request.Arg("max_members") == null || count <= Convert.ToInt32(request.Arg("max_members")));
        }

        static bool Available(JObject clan, Request request)
        {
            return (int)(clan["metadata"]["required_mighty"] ?? 0) <= Convert.ToInt32(request.Need("mighty"))
                && (int)(clan["metadata"]["required_level"] ?? 0) <= Convert.ToInt32(request.Need("level"))
                && clan["members"].Count() < MaxMembers;
        }

        JObject Search(Request request, Func<JObject, bool> filter, Func<JObject, int> order = null)
        {
            IEnumerable<JObject> found = m_clans.Values.Where(filter);
            found = order != null ? found.OrderBy(order) : found.OrderBy(c => (long)c["id"]);
            return Page(new JArray(found.Select(Info)), "clans", request);
        }

        static JObject Page(JToken list, string name, Request request)
        {
            int offset = Convert.ToInt32(request.Arg("offset") ?? "0");
            int limit = Convert.ToInt32(request.Arg("limit") ?? "50");
            return new JObject
            {
                { name, new JArray(list.Skip(offset).Take(limit)) },
                { "offset", offset }, { "limit", limit }, { "total", list.Count() },
            };
        }

        //-----------------------
        // Contents and resources
        //-----------------------

        JToken Contents(Request request)
        {
            string player = Player(request);
            string[] path = request.Path;
            if (path.Length < 2) throw new Refusal(404, "No content type");
            Dictionary<string, JObject> contents;
            if (!m_contents.TryGetValue(path[1], out contents)) m_contents[path[1]] = contents = new Dictionary<string, JObject>();

            if (path.Length == 2 && request.Method == "GET")
            {
                var ids = (request.Arg("ids") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
                return new JObject { { "contents", new JArray(ids.Where(contents.ContainsKey).Select(id => contents[id])) } };
            }
            string contentId = path.Length == 3 ? path[2] : throw new Refusal(404, "No such content call");
            JObject content;
            if (request.Method == "PUT")
            {
                if (contentId != player) throw new Refusal(403, "Only its owner updates a content");
                if (!contents.TryGetValue(contentId, out content))
                    contents[contentId] = content = new JObject { { "_id", contentId }, { "document", new JObject() } };
                ((JObject)content["document"]).Merge(request.Body ?? new JObject());
                return content;
            }
            if (!contents.TryGetValue(contentId, out content)) throw new Refusal(404, "No content " + contentId);
            return content;
        }

        /// <summary>The document of the player's user profile content, made on first use with full energy.</summary>
        JObject UserProfile(string profileId)
        {
            Dictionary<string, JObject> contents;
            if (!m_contents.TryGetValue(UserProfileContent, out contents)) m_contents[UserProfileContent] = contents = new Dictionary<string, JObject>();
            JObject content;
            if (!contents.TryGetValue(profileId, out content))
            {
                var document = new JObject { { "level", 1 }, { "energy", MaxEnergyBase + 1 }, { "next_energy_update", 0 }, { "raid_tickets", 0 } };
                contents[profileId] = content = new JObject { { "_id", profileId }, { "document", document } };
            }
            return (JObject)content["document"];
        }

        /// <summary>
        /// Energy and raid tickets, kept in the player's user profile as the client reads them: "energy" with
        /// "next_energy_update" (Unix seconds of the next point, 0 when full), and "raid_tickets". A full
        /// energy refill gives a bonus raid ticket.
        /// </summary>
        JObject Resources(Request request)
        {
            string player = Player(request);
            string[] path = request.Path;
            if (path.Length != 3 || (path[1] != "energy" && path[1] != "raid_tickets")) throw new Refusal(404, "No such resource call");
            JObject document = UserProfile(player);
            int max = MaxEnergyBase + (int)(document["level"] ?? 1);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long next = (long)(document["next_energy_update"] ?? 0);
            int energy = (int)(document["energy"] ?? max);
            if (next > 0 && energy < max)
            {
                // The points refilled since the last one, as the client counts them.
                long refills = Math.Max(0, (now - (next - EnergyRefillDelaySecs)) / EnergyRefillDelaySecs);
                energy = (int)Math.Min(max, energy + refills);
                next += refills * EnergyRefillDelaySecs;
            }
            int tickets = (int)(document["raid_tickets"] ?? 0);
            JObject body = request.Body ?? new JObject();
            int amount = (int)(body["amount"] ?? 0);
            bool isEnergy = path[1] == "energy";
            switch (path[2])
            {
                case "refill_cost":
                    break;
                case "consume":
                    if (amount < 0 || amount > (isEnergy ? energy : tickets)) throw new Refusal(409, "Not enough " + path[1]);
                    if (isEnergy) energy -= amount; else tickets -= amount;
                    break;
                case "refill":
                    if (!isEnergy) tickets += amount;
                    else if (body["amount"] != null) energy = Math.Min(max, energy + amount);
                    else { energy = max; tickets += BonusRaidTickets; }
                    break;
                default:
                    throw new Refusal(404, "No such resource call");
            }
            document["energy"] = energy;
            document["next_energy_update"] = energy >= max ? 0 : next > 0 ? next : now + EnergyRefillDelaySecs;
            document["raid_tickets"] = tickets;
            return new JObject
            {
                { "current_energy", energy }, { "max_energy", max }, { "current_raid_tickets", tickets },
                { "hc_refill_cost", Math.Max(0, max - energy) * EnergyRefillCostPerPoint },
            };
        }
    }
}
