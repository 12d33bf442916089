/*
 * Acts as a single long-lived entry point for guild features. It builds and owns the country,
 * banner, mobile-online, native, REST and RendezVous sub-services, and Unity's Awake, Update and
 * OnDestroy drive their init, per-frame update and release. Permission checks (the Can* methods)
 * read only local caches of clan info, clan profiles, content profiles and federated profiles.
 * Those caches are filled by the Request* methods, so the matching profiles must be requested
 * before a check runs. Most guild actions forward to RendezVous under the "mighty_guild" category
 * and, once the server succeeds, post a typed message to the guild's chat bucket in its game
 * session.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;

using Rendavio.Online;
using Rendavio.Online.UbiServices.Rest;
using Rendavio.Online.UbiServices.Native;
using Rendavio.Online.OMS;
using Rendavio.Online.RendezVous;

using Random = System.Random;

namespace Rendavio.Online.Guild
{
    public sealed class GuildService : SingletonMonoBehaviour<GuildService>, ILogger, Rendavio.Online.IService
    {
        /// <summary>
        /// Filter set passed to SearchGuild; Limit starts at 50 and GuildId is read only by the
        /// ranked search.
        /// </summary>
        public class SearchOptions
        {
            public SearchOptions()
            {
                Limit = 50;
            }

            public int GuildId { get; set; }
            public string Name { get; set; }
            public string Tag { get; set; }
            public string CountryCode { get; set; }
            public List<object> OpenSeats { get; set; }
            public string ApplicationStatus { get; set; }

            public int Limit { get; set; }
        }

        /// <summary>
        /// Pairs a pending search result with a Timestamp supplied by the caller.
        /// </summary>
        public sealed class SearchInProgress
        {
            public Async Result;
            public long Timestamp;
        }

        /// <summary>
        /// Sets the base singleton's m_DontDestroyOnLoad flag before Awake runs, so the base class
        /// sees it.
        /// </summary>
        public GuildService()
        {
            m_DontDestroyOnLoad = true;
        }
        
        protected override bool CrashOnAutoInit { get { return false; } }

        public CountryService CountryService { get; private set; }

        public BannerService BannerService { get; private set; }

        public OnlineMobileService OnlineMobileServices { get; private set; }

        public string LogPrefix { get { return "[OnlineService]"; } }

        /// <summary>
        /// Pumps the two sub-services that need per-frame ticking; the null checks cover frames
        /// before Init and after Release.
        /// </summary>
        public void Update()
        {
            if ( OnlineMobileServices != null )
                OnlineMobileServices.Update();

            if ( NativeUbiServices != null )
                NativeUbiServices.Update();
        }

        /// <summary>
        /// All sub-services are constructed before any Init call, so every property is already
        /// non-null while the sub-services initialise.
        /// </summary>
        public void Init()
        {
            CountryService = new CountryService();
            BannerService = new BannerService();
            OnlineMobileServices = new OnlineMobileService();
            NativeUbiServices = new NativeUbiService();
            RestUbiServices = new RestUbiService();
            RendezVous = new RendezVousService();

            CountryService.Init();
            BannerService.Init();
            OnlineMobileServices.Init();
            NativeUbiServices.Init();
            RestUbiServices.Init();
            RendezVous.Init();
        }

        /// <summary>
        /// Releases every sub-service and then clears the properties. After this, getters such as
        /// GetPlayerFederatedId return null, while methods that dereference these properties
        /// directly need Init to run again.
        /// </summary>
        public void Release()
        {
            CountryService.Release();
            BannerService.Release();
            NativeUbiServices.Release();
            RestUbiServices.Release();
            OnlineMobileServices.Release();
            RendezVous.Release();

            CountryService = null;
            BannerService = null;
            NativeUbiServices = null;
            OnlineMobileServices = null;
            RestUbiServices = null;
            RendezVous = null;
        }

        /// <summary>
        /// The base Awake runs first, then the sub-services are created, so they exist from the
        /// first frame.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Init();
        }

        /// <summary>
        /// Release runs after the base teardown; calling Release a second time would dereference
        /// the cleared properties.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            Release();
        }

        /// <summary>
        /// Hands this service, the caller's callback and the mode to a ConnectionTask, which
        /// carries out the connection sequence.
        /// </summary>
        public void Connect(ConnectionCb connectionCb, OnlineConfiguration.ConnectionModeType connectionMode)
        {
            ConnectionTask connectionTask = new ConnectionTask { GuildService = this, ConnectionCb = connectionCb, ConnectionMode = connectionMode };

            // Connection begin.
            connectionTask.Run();
        }

        /// <summary>
        /// Turns a span into a single coarse unit. A negative span is flipped to positive and gets
        /// " ago" appended. Anything beyond 10950 days becomes "long time". For example, -90
        /// seconds negates to 90 s, which is not under 60, so TotalMinutes truncates to 1 and the
        /// result is "1 minute ago". Each unit uses the singular below 2, so 0 gives "0 second".
        /// </summary>
        public string ConvertTimeTimeSpanToString(TimeSpan res)
        {
            string s = String.Empty;

            if (res.Ticks < 0) {
                res = res.Negate();
                s = " ago";
            }

            int Days = (int)res.TotalDays;
            if (Days > 10950) return "long time"+s;
            long Seconds = (long)res.TotalSeconds;
            if (Seconds < 60) return string.Format((Seconds < 2) ? "{0} second"+s : "{0} seconds"+s, Seconds);
            long Minutes = (long)res.TotalMinutes;
            if (Minutes < 60) return string.Format((Minutes < 2) ? "{0} minute"+s : "{0} minutes"+s, Minutes);
            long Hours = (long)res.TotalHours;
            if (Hours < 24) return string.Format((Hours < 2) ? "{0} hour"+s : "{0} hours"+s, Hours);
            return string.Format((Days < 2) ? "{0} day"+s : "{0} days"+s, Days);
        }

        // Public attribute
        public int GuildCreationCostSoftCurrency { get { return m_guildCreationCostSoftCurrency; } }

        /// <summary>
        /// A player may apply only when they have no relation to the guild (not a member, banned,
        /// invited or applying), its info is cached and it takes moderated applications.
        /// GetExtendedRole throws if the player's clan profile is not cached.
        /// </summary>
        public bool CanApply(long guildId)
        {
            string role = GetExtendedRole(guildId);

            if (role != String.Empty)
                return false;

            ClanInfo clanInfo = GetClanInfo(guildId);

            if (clanInfo == null)
                return false;

            if (clanInfo["applicationStatus"].Value != "Moderated")
                return false;

            return true;
        }

        /// <summary>
        /// The plea travels with the application; no chat message is posted here, unlike the
        /// officer actions below.
        /// </summary>
        public Async Apply(long guildId, string plea)
        {
            return RendezVous.Apply(RdvClanCategory, guildId, plea);
        }

        /// <summary>
        /// True only while the player's own pending application is recorded in their cached clan
        /// profile.
        /// </summary>
        public bool CanCancelApplication(long guildId)
        {
            string role = GetExtendedRole(guildId);

            if (role != "apply")
                return false;

            return true;
        }

        public Async CancelApplication(long guildId)
        {
            return RendezVous.CancelApplication(RdvClanCategory, guildId);
        }

        /// <summary>
        /// An officer (leader or elder) may answer an application, but not their own. The
        /// applicant's clan profile must be cached, and the applicant's extended role in the
        /// officer's guild must be "apply".
        /// </summary>
        public bool CanAnswserApplication(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();

            if (currentProfileId == profileId)
                return false;

            string currentRole = GetPlayerRole();

            if (!IsRoleOfficer(currentRole))
                return false;

            long currentGuildId = GetPlayerGuildId();

            ClanProfile profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            string role = GetExtendedRole(currentGuildId, profileId);

            if (role == "apply")
                return true;

            return false;
        }

        /// <summary>
        /// The guild id is captured before the request, so the chat message goes to the same guild
        /// even if the caches change before the server answers.
        /// </summary>
        public Async AcceptApplication(string profileId)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.AcceptApplication(RdvClanCategory, guildId, profileId);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("AcceptApplication", profileId), guildId);
            };
            return async;
        }

        /// <summary>
        /// Unlike AcceptApplication, a rejection posts no chat message.
        /// </summary>
        public Async RejectApplication(string profileId)
        {
            long guildId = GetPlayerGuildId();
            return RendezVous.RejectApplication(RdvClanCategory, guildId, profileId);
        }

        /// <summary>
        /// Requires officer rank in the given guild and at least one entry in the cached clan
        /// info's "applications" array. GetProfileRole throws if the player's clan profile is
        /// missing.
        /// </summary>
        public bool CanListApplication(long guildId)
        {
            string currentProfileId = GetPlayerProfileId();

            string role = GetProfileRole(guildId, currentProfileId);

            ClanInfo guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            if (!IsRoleOfficer(role))
                return false;

            return guildInfo["applications"].AsArray.Count > 0;
        }


        /// <summary>
        /// Resolves the game session id from the cached clan info metadata. If the clan info is not
        /// cached, an empty id is sent on.
        /// </summary>
        public AsyncValue<JSONNode> SendChatMessage(JSONClass msg, long guildId)
        {
            string gameSessionId = GetGameSessionId(guildId);
            return SendChatMessage(msg, gameSessionId);
        }


        /// <summary>
        /// Serialises the message and writes it into the "guild_chatroom" bucket of the given game
        /// session.
        /// </summary>
        public AsyncValue<JSONNode> SendChatMessage(JSONClass msg, string gameSessionId)
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request["bucket"] = "guild_chatroom";
            request["data"] = JsonHelper.ToJson(msg);
            request["game_session_id"] = gameSessionId;

            return OnlineMobileServices.SetGameSessionBucketData(request);
        }

        /// <summary>
        /// Builds a chat entry whose sender fields always describe the current player. With no
        /// targetId the target fields repeat the sender. Otherwise they come from the target's
        /// cached content and federated profiles, which must already be requested, or the name
        /// lookup fails. The target role is empty when the player has no guild. Timestamp is the
        /// local clock converted to UTC file time (100 ns ticks since 1601), written as a decimal
        /// string.
        /// </summary>
        public JSONClass NewChatMessage(string messageType, string targetId = null, string messageContent = null)
        {
            if (messageContent == null)
                messageContent = string.Empty;

            string currentProfileId = GetPlayerProfileId();

            string currentFederatedId = OnlineMobileServices.GetPlayerFederatedId();
            var currenPlayerName = OnlineMobileServices.Profile["public"]["Name"];

            string currentRole = GetPlayerRole();

            string targetProfileId, targetFederatedId, targetPlayerName, targetRole;

            if (targetId == null)
            {
                targetProfileId = currentProfileId;
                targetFederatedId = currentFederatedId;
                targetPlayerName = currenPlayerName;
                targetRole = currentRole;
            }
            else
            {
                targetProfileId = targetId;
                targetFederatedId = GetFederatedId(targetId);
                targetPlayerName = GetFederatedProfileByProfileId(targetId)["public"]["Name"];

                long guildId = GetPlayerGuildId();
                // The target's role is read in the player's own guild, so the message shows the
                // target's standing relative to the sender's guild.
                var targetPlayerGuildId = guildId == -1 ? String.Empty : GetProfileRole(guildId, targetId);
                targetRole = targetPlayerGuildId;
            }

            return new JSONClass
            {
                {"Content", new JSONData(messageContent)},
                {"MessageType", new JSONData(messageType)},
                {"FederatedId", new JSONData(currentFederatedId)},
                {"ProfileId", new JSONData(currentProfileId)},
                {"PlayerName", new JSONData(currenPlayerName)},
                {"Timestamp", new JSONData(Convert.ToString(DateTime.Now.ToFileTimeUtc()))},
                {"PlayerRole", new JSONData(currentRole)},
                {"TargetProfileId", new JSONData(targetProfileId)},
                {"TargetFederatedId", new JSONData(targetFederatedId)},
                {"TargetPlayerName", new JSONData(targetPlayerName)},
                {"TargetPlayerRole", new JSONData(targetRole)},
            };
        }


        /// <summary>
        /// An officer may invite another player only if that player's clan and federated profiles
        /// are cached and they have no relation to the officer's guild. A member, banned, invited
        /// or applying player is refused.
        /// </summary>
        public bool CanInvite(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();

            if (currentProfileId == profileId)
                return false;

            string currentRole = GetPlayerRole();

            if (!IsRoleOfficer(currentRole))
                return false;

            ClanProfile profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            FederatedProfile federatedProfile = GetFederatedProfileByProfileId(profileId);
            if (federatedProfile == null)
                return false;

            long currentGuildId = GetPlayerGuildId();
            string role = GetExtendedRole(currentGuildId, profileId);

            if (role == String.Empty)
                return true;

            return false;
        }

        /// <summary>
        /// The invitation message is repeated as the chat message's content.
        /// </summary>
        public Async Invite(string profileId, string message)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.Invite(RdvClanCategory, guildId, profileId, message);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("Invite", profileId, message), guildId);
            };
            return async;
        }

        /// <summary>
        /// Mirrors CanListApplication but counts the cached "invitation" array.
        /// </summary>
        public bool CanListInvitation(long guildId)
        {
            string currentProfileId = GetPlayerProfileId();

            string role = GetProfileRole(guildId, currentProfileId);

            ClanInfo guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            if (!IsRoleOfficer(role))
                return false;

            return guildInfo["invitation"].AsArray.Count > 0;
        }

        /// <summary>
        /// The target must currently hold the "invited" extended role in the officer's guild.
        /// </summary>
        public bool CanCancelInvitation(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();

            // Not to ourself
            if (currentProfileId == profileId)
                return false;

            string currentRole = GetPlayerRole();

            if (!IsRoleOfficer(currentRole))
                return false;

            ClanProfile profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            long guildId = GetPlayerGuildId();
            string role = GetExtendedRole(guildId, profileId);

            if (role == "invited")
                return true;

            return false;
        }

        /// <summary>
        /// The chat entry carries the fixed content "not invited".
        /// </summary>
        public Async CancelInvitation(string profileId)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.CancelInvitation(RdvClanCategory, guildId, profileId);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("CancelInvitation", profileId, "not invited"), guildId);
            };
            return async;
        }

        /// <summary>
        /// Checks run against the player's own extended role in the given guild, and the clan info
        /// must be cached.
        /// </summary>
        public bool CanAnswerInvitation(long guildId)
        {
            ClanInfo guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            string role = GetExtendedRole(guildId);
            if (role != "invited")
                return false;

            return true;
        }

        /// <summary>
        /// NewChatMessage with no target makes the joining player both sender and target.
        /// </summary>
        public Async AcceptInvitation(long guildId)
        {
            Async async = RendezVous.AcceptInvitation(RdvClanCategory, guildId);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("AcceptInvitation"), guildId);
            };
            return async;
        }

        public Async RejectInvitation(long guildId)
        {
            return RendezVous.RejectInvitation(RdvClanCategory, guildId);
        }

        /// <summary>
        /// Kick needs officer rank and both cached profiles of the target. The target must be a
        /// full member ranked strictly below the caller. For example, an elder may kick a member
        /// but not another elder or the leader, while the leader may kick elders and members.
        /// </summary>
        public bool CanKickPlayer(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();

            // Not to ourself
            if (currentProfileId == profileId)
                return false;

            string currentRole = GetPlayerRole();

            if (!IsRoleOfficer(currentRole))
                return false;

            ClanProfile profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            FederatedProfile federatedProfile = GetFederatedProfileByProfileId(profileId);
            if (federatedProfile == null)
                return false;

            long guildId = GetPlayerGuildId();
            string role = GetProfileRole(guildId, profileId);

            if (!IsRoleGuildMember(role) || !HasRoleMorePrivilege(currentRole, role))
                return false;

            return true;
        }

        public Async KickPlayer(string profileId, string reason)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.KickPlayer(RdvClanCategory, guildId, profileId, reason);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("KickPlayer", profileId, reason), guildId);
            };
            return async;
        }

        /// <summary>
        /// Banning follows exactly the same rules as kicking.
        /// </summary>
        public bool CanBanPlayer(string profileId)
        {
            return CanKickPlayer(profileId);
        }

        public Async BanPlayer(string profileId, string reason)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.BanPlayer(RdvClanCategory, guildId, profileId, reason);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("BanPlayer", profileId, reason), guildId);
            };
            return async;
        }

        /// <summary>
        /// Uses the cached "bannedMembers" array of the clan info.
        /// </summary>
        public bool CanListBan(long guildId)
        {
            string currentProfileId = GetPlayerProfileId();

            string role = GetProfileRole(guildId, currentProfileId);

            ClanInfo guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            if (!IsRoleOfficer(role))
                return false;

            return guildInfo["bannedMembers"].AsArray.Count > 0;
        }

        /// <summary>
        /// The chat entry is sent only after the server confirms the unban.
        /// </summary>
        public Async UnbanPlayer(string profileId)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.UnbanPlayer(RdvClanCategory, guildId, profileId);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("UnbanPlayer", profileId), guildId);
            };
            return async;
        }

        /// <summary>
        /// The target must hold the "banned" extended role in the officer's guild.
        /// </summary>
        public bool CanUnbanPlayer(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();

            // Not to ourself
            if (currentProfileId == profileId)
                return false;

            string currentRole = GetPlayerRole();

            if (!IsRoleOfficer(currentRole))
                return false;

            ClanProfile profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            long guildId = GetPlayerGuildId();
            string role = GetExtendedRole(guildId, profileId);

            if (role == "banned")
                return true;

            return false;
        }

        /// <summary>
        /// Scans the player's cached ban list, comparing each ban's clan id as a string, and
        /// returns the first match's creationDate, or empty if none match. The player's clan
        /// profile must be cached.
        /// </summary>
        public string GetPlayerBanDate(long guildId)
        {
            ClanProfile profile = GetPlayerRdvClanProfileCache();
            string strGuildId = Convert.ToString(guildId);

            foreach (var ban in profile["bans"].AsArray)
            {
                if (ban["clan"]["id"].Value == strGuildId)
                {
                    return ban["creationDate"].Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the leader may hand over leadership, and only to another full member whose clan and
        /// federated profiles are cached.
        /// </summary>
        public bool CanSetAsLeader(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();

            // Not to ourself
            if (currentProfileId == profileId)
                return false;

            string currentRole = GetPlayerRole();

            if (!IsRoleLeader(currentRole))
                return false;

            ClanProfile clanProfile = GetClanProfile(profileId);
            if (clanProfile == null)
                return false;

            FederatedProfile federatedProfile = GetFederatedProfileByProfileId(profileId);
            if (federatedProfile == null)
                return false;

            long guildId = GetPlayerGuildId();
            string role = GetProfileRole(guildId, profileId);

            if (!IsRoleGuildMember(role))
                return false;

            return true;
        }

        /// <summary>
        /// The role change targets the other player only; no separate request changes the caller's
        /// own role.
        /// </summary>
        public Async SetAsLeader(string profileId)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.UpdateRole(RdvClanCategory, guildId, profileId, "leader");
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("SetAsLeader", profileId), guildId);
            };
            return async;
        }

        /// <summary>
        /// Promotion is leader-only and applies only to a plain "member".
        /// </summary>
        public bool CanPromote(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();

            // Not to ourself
            if (currentProfileId == profileId)
                return false;

            string currentRole = GetPlayerRole();

            if (!IsRoleLeader(currentRole))
                return false;

            ClanProfile clanProfile = GetClanProfile(profileId);
            if (clanProfile == null)
                return false;

            FederatedProfile federatedProfile = GetFederatedProfileByProfileId(profileId);
            if (federatedProfile == null)
                return false;

            long guildId = GetPlayerGuildId();
            string role = GetProfileRole(guildId, profileId);

            if (role != "member")
                return false;

            return true;
        }

        /// <summary>
        /// Moves the target from member to elder.
        /// </summary>
        public Async Promote(string profileId)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.UpdateRole(RdvClanCategory, guildId, profileId, "elder");
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("Promote", profileId), guildId);
            };
            return async;
        }

        /// <summary>
        /// Demotion is leader-only and applies only to an "elder".
        /// </summary>
        public bool CanDemote(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();

            // Not to ourself
            if (currentProfileId == profileId)
                return false;

            string currentRole = GetPlayerRole();

            if (!IsRoleLeader(currentRole))
                return false;

            ClanProfile clanProfile = GetClanProfile(profileId);
            if (clanProfile == null)
                return false;

            FederatedProfile federatedProfile = GetFederatedProfileByProfileId(profileId);
            if (federatedProfile == null)
                return false;

            long guildId = GetPlayerGuildId();
            string role = GetProfileRole(guildId, profileId);

            if (role != "elder")
                return false;

            return true;
        }

        /// <summary>
        /// Moves the target from elder back to member.
        /// </summary>
        public Async Demote(string profileId)
        {
            long guildId = GetPlayerGuildId();
            Async async = RendezVous.UpdateRole(RdvClanCategory, guildId, profileId, "member");
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("Demote", profileId), guildId);
            };
            return async;
        }

        /// <summary>
        /// Dispatches on the action name. "SearchGuild" filters by name, tag, country, open seats
        /// and application status. "SearchAvailableGuild" matches by the player's own score and
        /// level. "SearchRankedGuild" is keyed by GuildId. Offset and Limit page every variant, and
        /// an unknown action returns null.
        /// </summary>
        public AsyncValue<JSONNode> SearchGuild(string searchAction, SearchOptions searchOptions, int offset = 0)
        {
            if (searchAction == "SearchGuild")
            {
                return RendezVous.SearchGuild(
                    searchOptions.Name,
                    searchOptions.Tag,
                    searchOptions.CountryCode,
                    null,
                    null,
                    searchOptions.OpenSeats,
                    searchOptions.ApplicationStatus,
                    null,
                    null,
                    offset,
                    searchOptions.Limit);
            }
            else if (searchAction == "SearchAvailableGuild")
            {
                // The available-guild search needs the player's federated and content profiles
                // cached, because their fields are read without a null check.
                string currentProfileId = GetPlayerProfileId();
                var federatedProfile = GetFederatedProfileByProfileId(currentProfileId);
                ContentProfile profile = GetContentProfile(currentProfileId);

                const int maxRequirement = 10000000;
                return RendezVous.SearchAvailableGuild(
                    profile["score"].AsInt,
                    maxRequirement,
                    federatedProfile["public"]["Level"].AsInt,
                    offset,
                    searchOptions.Limit);
            }
            else if (searchAction == "SearchRankedGuild")
            {
                return RendezVous.SearchRankedGuild(
                    searchOptions.GuildId,
                    offset,
                    searchOptions.Limit);
            }
            return null;
        }

        /// <summary>
        /// Instance play is allowed only for the current player's own profile.
        /// </summary>
        public bool CanDoDungeon(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();
            if (currentProfileId != profileId)
                return false;

            return true;
        }

        /// <summary>
        /// Forwards the list of per-instance deltas as given.
        /// </summary>
        public AsyncValue<JSONNode> FinishInstance(List<DungeonFinishedDelta> delta)
        {
            return RendezVous.FinishInstance(delta);
        }

        /// <summary>
        /// The season view is shown only for the current player, and only while they belong to a
        /// guild.
        /// </summary>
        public bool CanDisplaySeason(string profileId)
        {
            string currentProfileId = GetPlayerProfileId();
            if (currentProfileId != profileId)
                return false;

            long currentGuildId = GetPlayerGuildId();
            if (currentGuildId == -1)
                return false;

            return true;
        }

        /// <summary>
        /// "current" selects the running season unless another season name is passed.
        /// </summary>
        public AsyncValue<JSONClass> GetSeasonInfo(long clanId, string seasonName = "current")
        {
            return RendezVous.GetSeason(clanId, seasonName);
        }

        /// <summary>
        /// Copies the chapter and fills each objective's "value" from the guild's season data. The
        /// season content for the chapter's guildName is stored as a JSON string, so it is parsed
        /// into an array first. An objective takes the first entry whose "type" and "params" both
        /// equal its own. For example, an objective with no matching entry gets 0.
        /// </summary>
        public JSONClass FillChapterInfo(JSONNode seasonInfo, JSONNode chapterInfo)
        {
            JSONClass chapterResult = JsonHelper.FromJsonJsonNodeToJsonClass<JSONClass>(chapterInfo);

            string guildName = chapterResult["guildName"].Value;

            JSONArray guildSeasonInfo = JsonHelper.FromJson<JSONArray>(seasonInfo["season_info"]["season_content"][guildName].Value);

            foreach (var elem in chapterResult["objectives"].AsArray)
            {
                // The reset to 0 runs per objective, so an unmatched objective never keeps a
                // previous objective's value.
                int value = 0;
                foreach (var seasonData in guildSeasonInfo)
                {
                    if (elem["type"].Value == seasonData["type"].Value
                    && elem["params"].Value == seasonData["params"].Value)
                    {
                        value = seasonData["value"].AsInt;
                        break;
                    }
                }

                elem["value"] = value;
            }

            return chapterResult;
        }

        /// <summary>
        /// Installs callbacks that replace the profile-backed soft-currency read and spend. Passing
        /// null for either restores its default path.
        /// </summary>
        public void SetCurrencyFunctors(Func<int> get, Func<int, bool> trySet)
        {
            m_getSoftCurrencyOverride = get;
            m_tryRemoveSoftCurrencyOverride = trySet;
        }

        /// <summary>
        /// Falls back to the "SoftCurrency" field of the player's federated profile, or 0 when no
        /// profile is loaded.
        /// </summary>
        public int GetSoftCurrency()
        {
            if (m_getSoftCurrencyOverride != null)
                return m_getSoftCurrencyOverride();

            FederatedProfile profile = GetPlayerFederatedProfile();
            if (profile == null)
                return 0;

            return profile["private"]["SoftCurrency"].AsInt;
        }

        /// <summary>
        /// Without an override, the balance is checked, reduced in the cached profile and pushed
        /// back through SetPlayerFederatedProfile. For example, a balance of 250 and a value of 200
        /// leaves 50 and returns true, while a value of 300 returns false and changes nothing.
        /// </summary>
        public bool TryRemoveSoftCurrency(int value)
        {
            if (m_tryRemoveSoftCurrencyOverride != null)
                return m_tryRemoveSoftCurrencyOverride(value);

            FederatedProfile profile = GetPlayerFederatedProfile();
            if (profile == null)
                return false;

            int softCurrencyPourWynn = GetSoftCurrency();

            if (value > softCurrencyPourWynn)
                return false;

            profile["private"]["SoftCurrency"] = softCurrencyPourWynn - value;
            OnlineMobileServices.SetPlayerFederatedProfile(profile);

            return true;
        }

        /// <summary>
        /// Compares against the fixed creation cost. With the default cost of 200, a balance of 199
        /// fails and 200 passes.
        /// </summary>
        public bool CanCreate()
        {
            return GetSoftCurrency() >= GuildCreationCostSoftCurrency;
        }

        /// <summary>
        /// Produces placeholder guild fields. Random.Next(999) yields 0 to 998, so names run from
        /// "Guild #0" to "Guild #998".
        /// </summary>
        public JSONClass NewGuildInfo(string playerName)
        {
            Random r = new Random();

            JSONClass result = new JSONClass
            {
                {"Name", "Guild #"+r.Next(999)},
                {"Banner", "guild_icon1"},
                {"Description", "Description of the guild" },
                {"Type", "Description of the guild" },
                {"LevelRequired", -1 },
                {"CountryCode", "FR" },
                {"Score", 0},
            };
            return result;
        }

        /// <summary>
        /// The task object is itself the returned future; Run starts it before the caller receives
        /// it.
        /// </summary>
        public AsyncValue<CreateResult> CreateGuild(string guildName, string banner, string description, string inviteType, int levelRequired, int mightyRequired, string location)
        {
            var task = new GuildCreationTask(this, guildName, banner, description, inviteType, levelRequired, mightyRequired, location);
            task.Run();
            return task;
        }

        /// <summary>
        /// Editing follows the same leader-only rule as disbanding.
        /// </summary>
        public bool CanEdit(long guildId)
        {
            return CanDisband(guildId);
        }

        /// <summary>
        /// Wraps the clan update in an EditResult future. Banner, description and required_mighty
        /// travel as metadata, and the guild is always the player's current guild.
        /// </summary>
        public AsyncValue<EditResult> EditGuild(string guildName, string banner, string description, string inviteType, int levelRequired, int mightyRequired, string location)
        { 
            AsyncValue<EditResult> future = new AsyncValue<EditResult>();

            var metadata = new MetaDataCollection
            {
                {"banner", banner },
                {"description", description },
                {"required_mighty", mightyRequired },
            };

            var req = RendezVous.UpdateClan(
                RdvClanCategory, 
                GetPlayerGuildId(), 
                guildName, 
                String.Empty, 
                location, 
                inviteType,
                metadata);

            // Success carries no data beyond the flag.
            req.Then += () =>
            {
                EditResult result = new EditResult();
                result.Success = true;
                future.Value = result;
            };

            req.Except += () =>
            {
                // The refusal's body; its numeric error code is also used as the message text.
                JSONNode error = ((HttpError)req.FailedValue).AsJSon;
                future.FailedValue = new EditResult { Success = false, ErrorCode = error["error_code"].AsInt, ErrorMessage = error["error_code"].Value };
            };

            return future;
        }

        public bool CanEnter(long guildId)
        {
            string extendedRole = GetExtendedRole(guildId);

            // We must either be invited or not be part of that guild
            if (extendedRole != "invited" && extendedRole != string.Empty)
                return false;

            ClanInfo info = GetClanInfo(guildId);
            if (info == null)
                return false;

            // Entry without approval is possible only for guilds whose application status is
            // "AutoAccepted"; moderated guilds go through Apply instead.
            if (info["applicationStatus"].Value != "AutoAccepted")
                return false;

            return true;
        }

        /// <summary>
        /// Joins by sending an application with an empty plea. After success, clan info is fetched
        /// again before the "Enter" message is sent, so the game session id lookup in
        /// SendChatMessage reads freshly cached clan info.
        /// </summary>
        public Async Enter(long guildId)
        {
            Async async = RendezVous.Apply(RdvClanCategory, guildId, string.Empty);
            async.Then += () =>
            {
                AsyncValue<ClanInfo> request = RequestClanInfo();
                request.Then += () =>
                {
                    SendChatMessage(NewChatMessage("Enter"), guildId);
                };
            };
            return async;
        }

        /// <summary>
        /// GetProfileRole throws if the player's clan profile is not cached.
        /// </summary>
        public bool CanLeave(long guildId)
        {
            var profileId = GetPlayerProfileId();
            var currentRole = GetProfileRole(guildId, profileId);

            ClanInfo guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            // Should be part of the clan
            if (!IsRoleGuildMember(currentRole))
                return false;

            // Only the leader of the guild can be alone in a guild
            if (IsRoleLeader(currentRole))
            {
                // The leader may leave only while alone in the guild; Leave then
                // disbands the guild instead of leaving it.
                if (guildInfo["membersCount"].AsInt > 1)
                    return false;

                return true;
            }

            return true;
        }

        /// <summary>
        /// The "Leave" message is posted first and is not awaited, so the chat entry is sent
        /// regardless of how the leave request ends. A leader's leave goes through Disband; a
        /// non-leader leaves the clan directly.
        /// </summary>
        public Async Leave(long guildId)
        {
            SendChatMessage(NewChatMessage("Leave"), guildId);

            var currentRole = GetPlayerRole();

            if (!IsRoleLeader(currentRole))
            {
                string profileId = GetPlayerProfileId();
                return RendezVous.LeaveClan(RdvClanCategory, guildId, profileId);
            }
            else
            {
                return Disband(guildId);
            }
        }

        /// <summary>
        /// True only for the leader of the given guild, as read from the cached clan profile.
        /// </summary>
        public bool CanDisband(long guildId)
        {
            var profileId = GetPlayerProfileId();
            var currentRole = GetProfileRole(guildId, profileId);

            // Only the leader of the guild can edit the guild information
            if (IsRoleLeader(currentRole))
                return true;

            return false;
        }

        /// <summary>
        /// The game session id is read before the delete request and captured by the callback. Once
        /// the delete succeeds, that session is stopped.
        /// </summary>
        public Async Disband(long guildId)
        {
            string gameSessionId = GetGameSessionId(guildId);

            Async async = RendezVous.DeleteGuild(-1);
            async.Then += () =>
            {
                var request = new Dictionary<string, string>();
                request["game_session_id"] = gameSessionId;

                OnlineMobileServices.StopGameSession(request);
            };
            return async;
        }

        /// <summary>
        /// Returns null while the mobile-online service is not created.
        /// </summary>
        public string GetPlayerFederatedId()
        {
            return OnlineMobileServices != null ? OnlineMobileServices.GetPlayerFederatedId() : null;
        }

        public string GetPlayerDeviceUid()
        {
            return OnlineMobileServices != null ? OnlineMobileServices.DeviceUid : null;
        }

        // Request the federated profile of a player, using its ProfileId
        public Async RequestFederatedProfileByProfileId(string profileId)
        {
            return RequestFederatedProfileByProfileIds(new List<string> { profileId });
        }

        /// <summary>
        /// Runs in two stages. Content profiles are fetched first because they hold each player's
        /// federated id. The federated profiles are then requested with those ids. The returned
        /// counter waits on the second request, which is attached only once the first completes.
        /// </summary>
        public Async RequestFederatedProfileByProfileIds(List<string> profileIds)
        {
            AsyncCounter result = new AsyncCounter();

            Async RequestContentProfilesAsync = RequestContentProfiles(profileIds);
            RequestContentProfilesAsync.Then += () =>
            {
                List<string> federatedIds = new List<string>();

                foreach (var profileId in profileIds)
                {
                    string federatedId = GetFederatedId(profileId);
                    this.LogAssert(federatedId != string.Empty, "We should have meta data!!!");
                    federatedIds.Add(federatedId);
                }

                result.WaitOne(RequestFederatedProfiles(federatedIds));
            };

            return result;
        }

        /// <summary>
        /// Returns null when the federated id is unknown or the profile has not been fetched yet.
        /// </summary>
        public FederatedProfile GetFederatedProfileByProfileId(string profileId)
        {
            string federatedId = GetFederatedId(profileId);
            if (federatedId == null)
            {
                return null;
            }

            FederatedProfile fedProfile;
            m_federatedProfileCache.TryGetValue(federatedId, out fedProfile);
            return fedProfile;
        }

        /// <summary>
        /// Indexes the cache directly, so a missing id throws KeyNotFoundException instead of
        /// returning null.
        /// </summary>
        public FederatedProfile GetFederatedProfile(string federatedId)
        {
            return m_federatedProfileCache[federatedId];
        }

        public FederatedProfile GetPlayerFederatedProfile()
        {
            return OnlineMobileServices.Profile;
        }

        // Guild Associated API
        public string GetGameSessionId(long guildId)
        {
            this.LogAssert(guildId != -1, "Invalid guildId");

            ClanInfo guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return string.Empty;

            var gameSessionId = guildInfo["metadata"]["gameSessionId"].Value;

            return gameSessionId;
        }

        /// <summary>
        /// Returns null for -1, so callers without a guild get no updater.
        /// </summary>
        public LongPollingBucketUpdater CreateLongPollingBucketUpdater(long guildId, string bucket, string bucketType)
        {
            if (guildId == -1)
                return null;

            LongPollingBucketUpdater updater = new LongPollingBucketUpdater(this) { GuildId = guildId, Bucket = bucket, BucketType = bucketType };
            return updater;
        }

        /// <summary>
        /// Object buckets resume from the given compare-and-swap value through "cas", and other
        /// bucket types use "end". A null value starts without either. "longpoll" is always set to
        /// "10".
        /// </summary>
        public AsyncValue<GameSessionBucketData[]> RequestLogBucketDataLongPoll(string gameSessionId, string bucket, string bucketType, string value)
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request["bucket"] = bucket;
            request["game_session_id"] = gameSessionId;
            if (value != null)
            {
                if (bucketType == "object")
                {
                    request["cas"] = value;
                }
                else
                {
                    request["end"] = value;
                }
            }
            request["longpoll"] = "10";

            AsyncValue<GameSessionBucketData[]> result = OnlineMobileServices.GetGameSessionLogBucketData(request);
            return result;
        }

        /// <summary>
        /// Fetches several profiles in one call using a comma-joined id list. With several ids,
        /// each result is cached under its own "federated_id" field. With a single id, the result
        /// is cached under the requested id instead.
        /// </summary>
        private AsyncValue<FederatedProfile[]> RequestFederatedProfiles(List<string> federatedIds)
        {
            var strJoinedIds = String.Join(",", federatedIds.ToArray());

            var request = new Dictionary<string, string>();
            request["federated_id"] = strJoinedIds;
            AsyncValue<FederatedProfile[]> requestResult = OnlineMobileServices.GetFederatedProfiles(request);
            requestResult.Then += () =>
            {
                FederatedProfile[] results = requestResult.Value;
                foreach (var result in results)
                {
                    if (federatedIds.Count > 1)
                        m_federatedProfileCache[(string)result["federated_id"]] = result;
                    else
                        m_federatedProfileCache[federatedIds[0]] = result;
                }
            };
            return requestResult;
        }

        /// <summary>
        /// When no id is given, the id of the registered device is used. A failed request completes
        /// the future as failed with a null value.
        /// </summary>
        public AsyncValue<FederatedProfile> RequestFederatedProfile(string federatedId = null)
        {
            AsyncValue<FederatedProfile> future = new AsyncValue<FederatedProfile>();

            // Do not restrict federatedId here since we should not be able to log in without it
            string id = (federatedId != null ? federatedId : OnlineMobileServices.RegisteredDevice.device.federated_id);
            var request = new Dictionary<string, string>();
            if (id != null)
            {
                request["federated_id"] = id;
            }
            AsyncValue<FederatedProfile[]> requestResult = OnlineMobileServices.GetFederatedProfiles(request);
            requestResult.Then += () =>
            {
                FederatedProfile[] results = requestResult.Value;
                if (results.Length > 0)
                {
                    // Return only the first element
                    foreach (var result in results)
                    {
                        // Only the first returned profile is used. When no id is known the request
                        // carries no federated_id, and the result is handed back without being
                        // cached.
                        if (id != null)
                            m_federatedProfileCache[id] = result;
                        future.Value = result;
                        break;
                    }
                }
                else
                {
                    // No match completes the future successfully with null, so callers must test
                    // the value as well as success.
                    future.Value = null;
                }
            };

            requestResult.Except += () =>
            {
                future.FailedValue = null;
            };

            return future;
        }

        // Rdv associated API
        public string RdvClanCategory { get { return "mighty_guild"; } }

        public string RdvUserProfileContentType { get { return "user_profile"; } }

        public RendezVousService RendezVous { get; private set; }

        public string PlayerProfileId { get { return RestUbiServices.GetPlayerProfileId(); } }

        public string PlayerFederatedId { get { return OnlineMobileServices.GetPlayerFederatedId(); } }

        public RestUbiService RestUbiServices { get; private set; }

        public NativeUbiService NativeUbiServices { get; private set; }

        /// <summary>
        /// Overwrites the cached content profile; a null profile makes later GetFederatedId calls
        /// return null for that id.
        /// </summary>
        public void UpdateContentProfile(string profileId, ContentProfile profile)
        {
            m_rdvContentProfiles[profileId] = profile;
        }

        // Guild members accessors
        public bool CanListMember(long guildId)
        {
            return true;
        }

        /// <summary>
        /// Caches the clan under the id found in the response, not under the argument, so a -1
        /// request ends up stored under the guild's real id.
        /// </summary>
        public AsyncValue<ClanInfo> RequestClanInfo(long guildId = -1)
        {
            AsyncValue<ClanInfo> request = RendezVous.GetGuild(guildId);
            request.Then += () =>
            {
                ClanInfo info = request.Value;
                int realGuildId = info["id"].AsInt;

                m_rdvClanCache[realGuildId] = info;
            };
            return request;
        }

        /// <summary>
        /// The four list requests below page with offset and limit (default 50) and pass "all" as
        /// the filter; none of them touches the caches.
        /// </summary>
        public AsyncValue<JSONClass> RequestGuildApplications(long guildId, int offset = 0, int limit = 50)
        {
            return RendezVous.GetGuildApplications(guildId, "all", offset, limit);
        }

        public AsyncValue<JSONClass> RequestGuildBans(long guildId, int offset = 0, int limit = 50)
        {
            return RendezVous.GetGuildBans(guildId, "all", offset, limit);
        }

        public AsyncValue<JSONClass> RequestGuildInvitations(long guildId, int offset = 0, int limit = 50)
        {
            return RendezVous.GetGuildInvitations(guildId, "all", offset, limit);
        }

        public AsyncValue<JSONClass> RequestGuildMembers(long guildId, int offset = 0, int limit = 50)
        {
            return RendezVous.GetGuildMembers(guildId, "all", offset, limit);
        }

        /// <summary>
        /// Reads only the cache and returns null until RequestClanInfo has stored the guild.
        /// </summary>
        public ClanInfo GetClanInfo(long guildId)
        {
            ClanInfo info;
            m_rdvClanCache.TryGetValue(guildId, out info);
            return info;
        }

        /// <summary>
        /// Returns the id of the first membership in the "mighty_guild" category, or -1 when the
        /// clan profile is not cached or no such membership exists.
        /// </summary>
        public long GetGuildId(string profileId)
        {
            var profile = GetClanProfile(profileId);
            if (profile == null)
                return -1;

            foreach (var membership in profile["memberships"].Children)
            {
                if (membership["clan"]["category"].Value == RdvClanCategory)
                    return Convert.ToInt64(membership["clan"]["id"].Value);
            }

            return -1;
        }

        public long GetPlayerGuildId()
        {
            var profileId = GetPlayerProfileId();
            if (profileId == null)
                return -1;

            return GetGuildId(profileId);
        }

        public bool IsPlayerGuildMember()
        {
            long playerGuildId = GetPlayerGuildId();
            if (playerGuildId == -1)
                return false;

            return true;
        }

        /// <summary>
        /// -1 never matches, even when the player has no guild and GetPlayerGuildId also returns
        /// -1.
        /// </summary>
        public bool IsPlayerGuildMember(long guildId)
        {
            long playerGuildId = GetPlayerGuildId();
            if (guildId == -1 || guildId != playerGuildId)
                return false;

            return true;
        }

        /// <summary>
        /// A null id means the current player; the lookup reads only the cache filled by
        /// RequestClanProfile.
        /// </summary>
        public ClanProfile GetClanProfile(string profileId)
        {
            if (profileId == null)
                profileId = GetPlayerProfileId();

            if (profileId == null)
                return null;

            ClanProfile profile;
            m_rdvGuildProfiles.TryGetValue(profileId, out profile);
            return profile;
        }

        public string GetPlayerProfileId()
        {
            if (RestUbiServices == null)
                return null;

            string profileId = RestUbiServices.GetPlayerProfileId();
            if (profileId == null)
                return "federated_id://" + GetFederatedId();
            return profileId;
        }

        /// <summary>
        /// Returns the raw membership role for the given guild, or empty when there is no
        /// membership. Throws when the profile is not cached, so callers must request clan profiles
        /// first.
        /// </summary>
        public string GetProfileRole(long guildId, string profileId)
        {
            if (profileId == null)
                profileId = GetPlayerProfileId();

            ClanProfile profile = GetClanProfile(profileId);

            if (profile == null)
            {
                this.LogAssert(false, "Profile ! in cache!");
                throw new Exception("Profile ! in cache!");
            }

            foreach (var membership in profile["memberships"].Children)
            {
                if (membership["clan"]["id"].AsInt == guildId)
                {
                    return membership["role"];
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Checks in a fixed order: membership role, then "banned", "invited" and "apply",
        /// otherwise empty. A player who is a member and also holds an invitation to the same guild
        /// reports the member role. Throws like GetProfileRole when the profile is not cached.
        /// </summary>
        public string GetExtendedRole(long guildId, string profileId = null)
        {
            if (profileId == null)
                profileId = GetPlayerProfileId();

            ClanProfile profile = GetClanProfile(profileId);

            if (profile == null)
            {
                this.LogAssert(false, "Profile ! in cache!");
                throw new Exception("Profile ! in cache!");
            }

            var memberShip = profile["memberships"].Children.FirstOrDefault(it => it["clan"]["id"].AsInt == guildId);
            if (memberShip != null)
            {
                return memberShip["role"];
            }

            var banned = profile["bans"].Children.FirstOrDefault(it => it["clanId"].AsInt == guildId);
            if (banned != null)
            {
                return "banned";
            }

            var invitation = profile["invitations"].Children.FirstOrDefault(it => it["clanId"].AsInt == guildId);
            if (invitation != null)
            {
                return "invited";
            }

            var application = profile["applications"].Children.FirstOrDefault(it => it["clanId"].AsInt == guildId);
            if (application != null)
            {
                return "apply";
            }

            return String.Empty;
        }

        private bool IsRoleLeader(string role)
        {
            return (role == "leader");
        }

        /// <summary>
        /// Officer covers both the leader and elders.
        /// </summary>
        private bool IsRoleOfficer(string role)
        {
            return (role == "leader" || role == "elder");
        }

        private bool IsRoleGuildMember(string role)
        {
            return (role == "leader" || role == "elder" || role == "member");
        }

        /// <summary>
        /// Tests whether role1 strictly outranks role2 in the order leader, elder, member. For
        /// example, ("leader", "elder") is true, ("elder", "elder") is false and ("member",
        /// anything) is false. A role outside the three ranks counts as below elder for an elder
        /// caller.
        /// </summary>
        private bool HasRoleMorePrivilege(string role1, string role2)
        {
            if (role1 == "leader")
            {
                if (role2 == "leader")
                    return false;

                return true;
            } 
            else if (role1 == "elder")
            {
                if (role2 == "elder" || role2 == "leader")
                    return false;

                return true;
            }

            return false;
        }

        // Tool API
        public bool CanEditProfile(string profileId)
        {
            return profileId == GetPlayerProfileId();
        }

        /// <summary>
        /// Shown only when the profile's clan profile is cached and it holds a membership in the
        /// clan category.
        /// </summary>
        public bool CanDisplayGuild(string profileId)
        {
            ClanProfile profile = GetClanProfile(profileId);

            if (profile == null)
                return false;

            long guildId = GetGuildId(profileId);
            if (guildId == -1)
                return false;

            return true;
        }

        /// <summary>
        /// Empty when the player has no guild; otherwise the role read from the player's cached
        /// clan profile.
        /// </summary>
        public string GetPlayerRole()
        {
            long guildId = GetPlayerGuildId();
            if (guildId == -1)
                return String.Empty;

            return GetProfileRole(guildId, GetPlayerProfileId());
        }

        // Content API
        public ContentProfile GetContentProfile(string profileId = null)
        {
            string profile_id = (profileId != null ? profileId : GetPlayerProfileId());
            if (profile_id == null || profile_id.StartsWith("federated_id://"))
            {
                return null;
            }

            ContentProfile result;
            m_rdvContentProfiles.TryGetValue(profile_id, out result);
            return result;
        }

        public ContentProfile GetPlayerContentProfile()
        {
            return GetContentProfile();
        }

        /// <summary>
        /// Writes the metadata to the player's user_profile content on the server; the local
        /// content cache is not updated here.
        /// </summary>
        public Async SetPlayerContentProfile(MetaDataCollection metadata)
        {
            return RendezVous.UpdateContent(RdvUserProfileContentType, GetPlayerProfileId(), metadata);
        }

        public string GetFederatedId(string profileId = null)
        {
            if (profileId == null)
            {
                return GetPlayerFederatedId();
            }
            if (profileId.StartsWith("federated_id://"))
            {
                return profileId.Remove(0, "federated_id://".Length);
            }

            ContentProfile result;
            if (!m_rdvContentProfiles.TryGetValue(profileId, out result))
            {
                return null;
            }
            return result != null ? result["document"]["federated_id"] : null;
        }

        public ClanProfile GetPlayerRdvClanProfileCache()
        {
            string profileId = GetPlayerProfileId();

            return GetClanProfile(profileId);
        }

        /// <summary>
        /// Caches the response under the requested profile id once it arrives.
        /// </summary>
        public AsyncValue<ContentProfile> RequestContentProfile(string profileId)
        {
            AsyncValue<ContentProfile> request = RendezVous.GetContent<ContentProfile>(RdvUserProfileContentType, profileId, "-messages");
            request.Then += () =>
            {
                ContentProfile info = request.Value;
                m_rdvContentProfiles[profileId] = info;
            };
            return request;
        }

        /// <summary>
        /// Each returned content item is cached under its own "_id"; ids the server leaves out of
        /// the response keep their earlier cache entries.
        /// </summary>
        public AsyncValue<JSONNode> RequestContentProfiles(List<string> profileIds)
        {
            AsyncValue<JSONNode> request = RendezVous.ListContent(RdvUserProfileContentType, profileIds, "-messages");
            request.Then += () =>
            {
                JSONNode response = request.Value;

                foreach (JSONNode node in response["contents"].Children)
                {
                    string profileId = node["_id"].Value; 
                    m_rdvContentProfiles[profileId] = JsonHelper.FromJsonJsonNodeToJsonClass<ContentProfile>(node);
                }
            };

            return request;
        }

        /// <summary>
        /// The profile id is captured before the request, so the response is cached under the id
        /// that was asked for.
        /// </summary>
        public AsyncValue<ClanProfile> RequestClanProfile(string profileId = null)
        {
            if (profileId == null)
                profileId = PlayerProfileId;

            AsyncValue<ClanProfile> request = RendezVous.GetPlayerClanProfile(RdvClanCategory, profileId);
            request.Then += () =>
            {
                ClanProfile info = request.Value;
                m_rdvGuildProfiles[profileId] = info;
            };
            return request;
        }

        // Internal attributes
        readonly int m_guildCreationCostSoftCurrency = 200;
        
        // SoftCurrency Services callbacks
        Func<int> m_getSoftCurrencyOverride;
        Func<int, bool> m_tryRemoveSoftCurrencyOverride;

        /// <summary>
        /// Federated profiles keyed by federated id, filled by RequestFederatedProfiles and
        /// RequestFederatedProfile.
        /// </summary>
        readonly Dictionary<string, FederatedProfile> m_federatedProfileCache = new Dictionary<string, FederatedProfile>();
        /// <summary>
        /// Clan info keyed by the guild id found in each response.
        /// </summary>
        readonly Dictionary<long, ClanInfo> m_rdvClanCache = new Dictionary<long, ClanInfo>();
        /// <summary>
        /// Content profiles keyed by profile id; they are the source of federated ids for
        /// GetFederatedId.
        /// </summary>
        readonly Dictionary<string, ContentProfile> m_rdvContentProfiles = new Dictionary<string, ContentProfile>();
        /// <summary>
        /// Clan profiles keyed by profile id, read by every role and permission check.
        /// </summary>
        readonly Dictionary<string, ClanProfile> m_rdvGuildProfiles = new Dictionary<string, ClanProfile>();

        public System.Action GuildInfoReceived;
    }
}
