/*
 * Builds the HTTP calls for a game server's guild, content, resource and mailbox endpoints. Each
 * public method only shapes a relative path, an optional query dictionary and an optional JSON
 * body, then passes them to Send. Send creates the request, attaches the player id when one is
 * known, starts it, and returns it. Caller-supplied path parts go through Escape, and guild ids
 * through GuildKey. Init must run before any call, because every URL is ServerUrl followed by the
 * path.
 */
using System;
using System.Collections.Generic;
using Rendavio.Online.Player;
using SimpleJSON;

namespace Rendavio.Online.RendezVous
{
    /// <summary>
    /// Client of the guild and content server. Every call is one HTTP request sent through
    /// HttpRequestResult at once; callers subscribe to the returned handle. Requests carry the
    /// player's profile id in the "Profile-Id" header, and bodies are JSON.
    ///
    /// Paths, relative to ServerUrl (cat is the clan category, id the guild id; an id of -1 means
    /// the player's own guild and is sent as "mine"):
    ///   clans/{cat}                               POST create
    ///   clans/{cat}/{id}                          PUT edit
    ///   clans/{id}                                GET info, DELETE disband
    ///   clans/{id}/{applications|bans|invitations|members}   GET lists (status, offset, limit)
    ///   clans/{id}/seasons/{season}               GET season
    ///   clans/{cat}/{id}/applications[/{profile}[/accept|/reject]]
    ///   clans/{cat}/{id}/invitations[/{profile}[/accept|/reject]]
    ///   clans/{cat}/{id}/members/{profile}        PUT role, DELETE leave or kick
    ///   clans/{cat}/{id}/bans[/{profile}]         POST ban, DELETE unban
    ///   clans/{cat}/profiles/{profile}            GET the player's clan profile
    ///   clans/search, clans/available, clans/ranking    GET searches
    ///   contents/{type}[/{id}]                    GET list or one, PUT update
    ///   instances/finish                          POST a finished dungeon's deltas
    ///   resources/energy/refill_cost, resources/{type}/consume, resources/{type}/refill
    ///   mailbox/{box}                             GET
    /// </summary>
    public sealed class RendezVousService : ILogger
    {
        public string LogPrefix { get { return "[RendezVous]"; } }

        /// <summary>
        /// Base address of the server, ending with '/'. Init sets it from OnlineConfiguration.
        /// </summary>
        string ServerUrl { get; set; }

        public void Init()
        {
            // A configured game server URL wins. Otherwise the address is built from a fixed host
            // and the sandbox name, ending with '/' so relative paths can be appended directly.
            ServerUrl = OnlineConfiguration.GameServerUrl ?? "https://rendezvous.example/" + OnlineConfiguration.RdvSandboxName + "/";
        }

        /// <summary>
        /// Does nothing; the service holds no state besides ServerUrl.
        /// </summary>
        public void Release()
        {
        }

        //-----------------------
        // Clans
        //-----------------------

        public AsyncValue<ClanInfo> CreateClan(string category, string name, string tag, string location, string inviteType, MetaDataCollection metadata)
        {
            JSONClass body = ClanBody(name, tag, location, inviteType, metadata);
            // Creation posts to the category path alone, with no guild key, and is typed as
            // ClanInfo.
            return Send<ClanInfo>("POST", "clans/" + Escape(category), null, body);
        }

        public AsyncValue<JSONClass> UpdateClan(string category, long guildId, string name, string tag, string location, string inviteType, MetaDataCollection metadata)
        {
            JSONClass body = ClanBody(name, tag, location, inviteType, metadata);
            // Editing sends the same body as creation, but as a PUT to the category and guild key
            // path.
            return Send<JSONClass>("PUT", ClanPath(category, guildId), null, body);
        }

        public AsyncValue<JSONNode> DeleteGuild(long guildId)
        {
            // Deleting and reading a guild use the path without a category.
            return Send<JSONNode>("DELETE", GuildPath(guildId), null, null);
        }

        public AsyncValue<ClanInfo> GetGuild(long guildId)
        {
            return Send<ClanInfo>("GET", GuildPath(guildId), null, null);
        }

        public AsyncValue<JSONClass> GetGuildApplications(long guildId, string status, int offset, int limit)
        {
            return GetGuildList(guildId, "applications", status, offset, limit);
        }

        public AsyncValue<JSONClass> GetGuildBans(long guildId, string status, int offset, int limit)
        {
            return GetGuildList(guildId, "bans", status, offset, limit);
        }

        public AsyncValue<JSONClass> GetGuildInvitations(long guildId, string status, int offset, int limit)
        {
            return GetGuildList(guildId, "invitations", status, offset, limit);
        }

        public AsyncValue<JSONClass> GetGuildMembers(long guildId, string status, int offset, int limit)
        {
            return GetGuildList(guildId, "members", status, offset, limit);
        }

        public AsyncValue<JSONClass> GetSeason(long guildId, string seasonName)
        {
            // The season name is escaped, so a name containing spaces or '/' stays one path
            // segment.
            return Send<JSONClass>("GET", GuildPath(guildId) + "/seasons/" + Escape(seasonName), null, null);
        }

        public AsyncValue<ClanProfile> GetPlayerClanProfile(string category, string profileId)
        {
            return Send<ClanProfile>("GET", "clans/" + Escape(category) + "/profiles/" + Escape(profileId), null, null);
        }

        //-----------------------
        // Applications and invitations
        //-----------------------

        public Async Apply(string category, long guildId, string message)
        {
            JSONClass body = new JSONClass();
            // A null message is sent as an empty string rather than left out.
            body.Add("message", new JSONData(message ?? string.Empty));
            return Send<JSONNode>("POST", ClanPath(category, guildId) + "/applications", null, body);
        }

        public Async CancelApplication(string category, long guildId)
        {
            // The applicant is always the current player. With no known player id, Escape yields
            // an empty segment, and the path ends in "/applications/".
            return Send<JSONNode>("DELETE", ClanPath(category, guildId) + "/applications/" + Escape(PlayerProfileId), null, null);
        }

        public Async AcceptApplication(string category, long guildId, string profileId)
        {
            // Unlike CancelApplication, the profile here comes from the caller, not from
            // PlayerProfileId.
            return Send<JSONNode>("POST", ClanPath(category, guildId) + "/applications/" + Escape(profileId) + "/accept", null, null);
        }

        public Async RejectApplication(string category, long guildId, string profileId)
        {
            return Send<JSONNode>("POST", ClanPath(category, guildId) + "/applications/" + Escape(profileId) + "/reject", null, null);
        }

        public Async Invite(string category, long guildId, string profileId, string message)
        {
            JSONClass body = new JSONClass();
            // The invitee travels in the body, while cancelling an invitation names the invitee in
            // the path.
            body.Add("profileId", new JSONData(profileId));
            body.Add("message", new JSONData(message ?? string.Empty));
            return Send<JSONNode>("POST", ClanPath(category, guildId) + "/invitations", null, body);
        }

        public Async CancelInvitation(string category, long guildId, string profileId)
        {
            return Send<JSONNode>("DELETE", ClanPath(category, guildId) + "/invitations/" + Escape(profileId), null, null);
        }

        public Async AcceptInvitation(string category, long guildId)
        {
            // Accepting and rejecting an invitation act on the current player's own entry under
            // invitations.
            return Send<JSONNode>("POST", ClanPath(category, guildId) + "/invitations/" + Escape(PlayerProfileId) + "/accept", null, null);
        }

        public Async RejectInvitation(string category, long guildId)
        {
            return Send<JSONNode>("POST", ClanPath(category, guildId) + "/invitations/" + Escape(PlayerProfileId) + "/reject", null, null);
        }

        //-----------------------
        // Members
        //-----------------------

        public Async UpdateRole(string category, long guildId, string profileId, string role)
        {
            JSONClass body = new JSONClass();
            body.Add("role", new JSONData(role));
            // A role change is a PUT on the member's path, with the new role in the body.
            return Send<JSONNode>("PUT", ClanPath(category, guildId) + "/members/" + Escape(profileId), null, body);
        }

        /// <summary>
        /// A DELETE carries no body, so the reason goes in the query.
        /// </summary>
        public Async KickPlayer(string category, long guildId, string profileId, string reason)
        {
            var query = new Dictionary<string, string> { { "reason", reason ?? string.Empty } };
            return Send<JSONNode>("DELETE", ClanPath(category, guildId) + "/members/" + Escape(profileId), query, null);
        }

        public Async LeaveClan(string category, long guildId, string profileId)
        {
            // Uses the same path as KickPlayer. The two calls differ only by KickPlayer's reason
            // query.
            return Send<JSONNode>("DELETE", ClanPath(category, guildId) + "/members/" + Escape(profileId), null, null);
        }

        public Async BanPlayer(string category, long guildId, string profileId, string reason)
        {
            JSONClass body = new JSONClass();
            body.Add("profileId", new JSONData(profileId));
            body.Add("reason", new JSONData(reason ?? string.Empty));
            // A ban is created by posting the target in the body to the bans collection, and
            // lifted by a DELETE on that target's path in UnbanPlayer.
            return Send<JSONNode>("POST", ClanPath(category, guildId) + "/bans", null, body);
        }

        public Async UnbanPlayer(string category, long guildId, string profileId)
        {
            return Send<JSONNode>("DELETE", ClanPath(category, guildId) + "/bans/" + Escape(profileId), null, null);
        }

        //-----------------------
        // Searches
        //-----------------------

        /// <summary>
        /// Every null filter is left out of the query.
        /// </summary>
        public AsyncValue<JSONNode> SearchGuild(string name, string tag, string countryCode, int? minMembers, int? maxMembers, List<object> openSeats, string applicationStatus, int? minRequiredMighty, int? maxRequiredMighty, int offset, int limit)
        {
            var query = new Dictionary<string, string>();
            AddIfSet(query, "name", name);
            AddIfSet(query, "tag", tag);
            AddIfSet(query, "country", countryCode);
            AddIfSet(query, "min_members", minMembers);
            AddIfSet(query, "max_members", maxMembers);
            // Elements are joined with commas using each one's ToString. An empty list is left
            // out, just like a null one.
            if (openSeats != null && openSeats.Count > 0)
                query["open_seats"] = string.Join(",", openSeats);
            AddIfSet(query, "application_status", applicationStatus);
            AddIfSet(query, "min_required_mighty", minRequiredMighty);
            AddIfSet(query, "max_required_mighty", maxRequiredMighty);
            // Paging values are always sent, even when zero.
            query["offset"] = Convert.ToString(offset);
            query["limit"] = Convert.ToString(limit);
            return Send<JSONNode>("GET", "clans/search", query, null);
        }

        /// <summary>
        /// Guilds the player may enter: those whose required mighty lies between the player's score
        /// and maxRequiredMighty and whose required level the player has reached.
        /// </summary>
        public AsyncValue<JSONNode> SearchAvailableGuild(int playerMighty, int maxRequiredMighty, int playerLevel, int offset, int limit)
        {
            // All five parameters are always sent; there are no optional filters here.
            var query = new Dictionary<string, string>
            {
                { "mighty", Convert.ToString(playerMighty) },
                { "max_required_mighty", Convert.ToString(maxRequiredMighty) },
                { "level", Convert.ToString(playerLevel) },
                { "offset", Convert.ToString(offset) },
                { "limit", Convert.ToString(limit) },
            };
            return Send<JSONNode>("GET", "clans/available", query, null);
        }

        public AsyncValue<JSONNode> SearchRankedGuild(int guildId, int offset, int limit)
        {
            // The guild id goes out under "around". Here it is an int, and it does not pass
            // through GuildKey, so -1 is not mapped to "mine".
            var query = new Dictionary<string, string>
            {
                { "around", Convert.ToString(guildId) },
                { "offset", Convert.ToString(offset) },
                { "limit", Convert.ToString(limit) },
            };
            return Send<JSONNode>("GET", "clans/ranking", query, null);
        }

        //-----------------------
        // Dungeons
        //-----------------------

        public AsyncValue<JSONNode> FinishInstance(List<DungeonFinishedDelta> deltas)
        {
            JSONArray list = new JSONArray();
            // Each delta becomes one object in list order. A null list throws in the foreach
            // before anything is sent.
            foreach (DungeonFinishedDelta delta in deltas)
            {
                JSONClass item = new JSONClass();
                item.Add("type", new JSONData(delta.Type));
                item.Add("value", new JSONData(delta.Value));
                // Missing parameters are sent as empty text so the key is always present.
                item.Add("parameters", new JSONData(delta.Parameters ?? string.Empty));
                list.Add(item);
            }
            JSONClass body = new JSONClass();
            body.Add("deltas", list);
            return Send<JSONNode>("POST", "instances/finish", null, body);
        }

        //-----------------------
        // Contents
        //-----------------------

        public AsyncValue<JSONNode> UpdateContent(string contentType, string id, MetaDataCollection metadata)
        {
            // The metadata object is the whole body; a null collection sends an empty object.
            return Send<JSONNode>("PUT", "contents/" + Escape(contentType) + "/" + Escape(id), null, ToJson(metadata));
        }

        /// <summary>
        /// fields lists the fields to return; a leading '-' leaves a field out ("-messages").
        /// </summary>
        public AsyncValue<T> GetContent<T>(string contentType, string id, string fields)
        {
            var query = new Dictionary<string, string>();
            // Null or empty fields add no query parameter.
            AddIfSet(query, "fields", fields);
            return Send<T>("GET", "contents/" + Escape(contentType) + "/" + Escape(id), query, null);
        }

        /// <summary>
        /// The answer holds the found contents in its "contents" array.
        /// </summary>
        public AsyncValue<JSONNode> ListContent(string contentType, List<string> ids, string fields)
        {
            // The ids become one comma-joined query value; a null list makes string.Join throw
            // before sending.
            var query = new Dictionary<string, string> { { "ids", string.Join(",", ids) } };
            AddIfSet(query, "fields", fields);
            return Send<JSONNode>("GET", "contents/" + Escape(contentType), query, null);
        }

        //-----------------------
        // Resources
        //-----------------------

        public AsyncValue<JSONClass> GetEnergyRefillCost()
        {
            // Concatenating the enum writes its member name into the path, as it does for consume
            // and refill.
            return Send<JSONClass>("GET", "resources/" + ResourceType.energy + "/refill_cost", null, null);
        }

        public AsyncValue<JSONClass> ConsumeResource(ResourceType resourceType, int amount)
        {
            JSONClass body = new JSONClass();
            body.Add("amount", new JSONData(amount));
            return Send<JSONClass>("POST", "resources/" + resourceType + "/consume", null, body);
        }

        /// <summary>
        /// With no amount the server refills the resource to its maximum.
        /// </summary>
        public AsyncValue<JSONClass> RefillResource(ResourceType resourceType, int? amount)
        {
            JSONClass body = new JSONClass();
            if (amount.HasValue)
                body.Add("amount", new JSONData(amount.Value));
            return Send<JSONClass>("POST", "resources/" + resourceType + "/refill", null, body);
        }

        //-----------------------
        // Mailbox
        //-----------------------

        public AsyncValue<JSONNode> GetMailbox(string box)
        {
            return Send<JSONNode>("GET", "mailbox/" + Escape(box), null, null);
        }

        //-----------------------
        // Request building
        //-----------------------

        /// <summary>
        /// The player's id as the guild service knows it, or null before any login.
        /// </summary>
        string PlayerProfileId
        {
            get
            {
                // Read on every request, so a login or a change of player affects the next call.
                Guild.GuildService service = SingletonMonoBehaviour<Guild.GuildService>.Instance;
                return service != null ? service.GetPlayerProfileId() : null;
            }
        }

        AsyncValue<T> Send<T>(string method, string path, Dictionary<string, string> query, JSONNode body)
        {
            // The query may be null and is passed on unchanged as Parameters.
            HttpRequestResult<T> request = new HttpRequestResult<T>
            {
                Method = method,
                Url = ServerUrl + path,
                Parameters = query,
                ContentType = "application/json",
            };
            // Body is set only when one is given, though ContentType is JSON on every request,
            // bodyless ones included.
            if (body != null)
                request.Body = JsonHelper.ToJson(body);

            string profileId = PlayerProfileId;
            // Requests made before the guild service knows the player go out without the
            // Profile-Id header.
            if (profileId != null)
                request.Headers["Profile-Id"] = profileId;

            // The request is already started when the caller receives it.
            request.Send();
            return request;
        }

        static string ClanPath(string category, long guildId)
        {
            return "clans/" + Escape(category) + "/" + GuildKey(guildId);
        }

        static string GuildPath(long guildId)
        {
            return "clans/" + GuildKey(guildId);
        }

        static string GuildKey(long guildId)
        {
            // -1 becomes "mine", and any other value, including other negatives, is sent as its
            // decimal text. Example: 42 gives clans/42, and -1 gives clans/mine.
            return guildId == -1 ? "mine" : Convert.ToString(guildId);
        }

        static string Escape(string pathPart)
        {
            // Null becomes an empty segment. EscapeDataString percent-encodes reserved characters,
            // so "a b/c" becomes "a%20b%2Fc".
            return Uri.EscapeDataString(pathPart ?? string.Empty);
        }

        AsyncValue<JSONClass> GetGuildList(long guildId, string list, string status, int offset, int limit)
        {
            // The list name selects the sub-collection. The status is stored as given, even when
            // null, unlike the AddIfSet filters used by SearchGuild.
            var query = new Dictionary<string, string>
            {
                { "status", status },
                { "offset", Convert.ToString(offset) },
                { "limit", Convert.ToString(limit) },
            };
            return Send<JSONClass>("GET", GuildPath(guildId) + "/" + list, query, null);
        }

        static JSONClass ClanBody(string name, string tag, string location, string inviteType, MetaDataCollection metadata)
        {
            JSONClass body = new JSONClass();
            body.Add("name", new JSONData(name ?? string.Empty));
            body.Add("tag", new JSONData(tag ?? string.Empty));
            body.Add("location", new JSONData(location ?? string.Empty));
            // inviteType is sent under the key applicationStatus.
            body.Add("applicationStatus", new JSONData(inviteType ?? string.Empty));
            body.Add("metadata", ToJson(metadata));
            return body;
        }

        static void AddIfSet(Dictionary<string, string> query, string key, string value)
        {
            // An empty string counts as unset, just like null.
            if (!string.IsNullOrEmpty(value))
                query[key] = value;
        }

        static void AddIfSet(Dictionary<string, string> query, string key, int? value)
        {
            if (value.HasValue)
                query[key] = Convert.ToString(value.Value);
        }

        /// <summary>
        /// Numbers and booleans keep their JSON type; anything else is written as its text.
        /// </summary>
        static JSONClass ToJson(MetaDataCollection metadata)
        {
            JSONClass result = new JSONClass();
            if (metadata == null)
                return result;

            // The type checks run in this order. A long is written as a double number, while other
            // types, such as short or decimal, fall to the text branch, and a null value becomes
            // an empty string.
            foreach (KeyValuePair<string, object> entry in metadata)
            {
                object value = entry.Value;
                if (value is bool)
                    result.Add(entry.Key, new JSONData((bool)value));
                else if (value is int)
                    result.Add(entry.Key, new JSONData((int)value));
                else if (value is long)
                    result.Add(entry.Key, new JSONData((double)(long)value));
                else if (value is float)
                    result.Add(entry.Key, new JSONData((float)value));
                else if (value is double)
                    result.Add(entry.Key, new JSONData((double)value));
                else
                    result.Add(entry.Key, new JSONData(value != null ? value.ToString() : string.Empty));
            }
            return result;
        }
    }
}
