/*
 * Client-side view of one guild: it caches the guild's clan info and its member, ban, invitation
 * and application lists, fetches them from GuildService, and raises Changed when a fetch brings
 * different data. Request hands out a single shared Async whose Updated handler calls Request_ at
 * most once per m_requestMinDuration seconds while the game is outside gameplay. Request_ fetches
 * clan info every time, plus only the lists flagged through AddRequestMembers and the season
 * marked by AddRequuestSeason. Edits to name, banner and the other settings are held in m_override
 * until Commit sends them; Create sends the same values for a new guild.
 */
using Rendavio;
using Rendavio.Online.Guild;
using Rendavio.Online.RendezVous;
using SimpleJSON;
using System;
using UnityEngine;

namespace WelroLor
{
    public sealed class MightyOnlineGuild
    {
        /// <summary>
        /// Raised after a fetch whose clan info, lists or season text differ from the cached
        /// copies, and at once by Request_ when there is no guild (id -1).
        /// </summary>
        public event Action Changed;
        private const double m_requestAutoUpdateDuration = 30.0;
        public MightyProfileCollection Applications;
        public MightyProfileCollection Bans;
        public MightyProfileCollection Invitations;
        public MightyProfileCollection Members;
        public SeasonInfo SeasonInfo;
        /// <summary>
        /// Page size per list, indexed by SearchType (Members 0, Bans 1, Invitations 2,
        /// Applications 3); 50 each until AddRequestMembers sets it.
        /// </summary>
        private readonly int[] m_max = new int[]
		{
			50,
			50,
			50,
			50
		};
        /// <summary>
        /// Unsaved setting edits keyed by setting name. Property getters return these before clan
        /// info, and Commit clears them once the edit call succeeds.
        /// </summary>
        private readonly MetaDataCollection m_override = new MetaDataCollection();
        /// <summary>
        /// Which lists Request_ fetches, by SearchType. Flags stay set across fetches until
        /// ClearRequestMembers.
        /// </summary>
        private readonly bool[] m_search = new bool[4];
        /// <summary>
        /// First entry to fetch per list, with the same indexing.
        /// </summary>
        private readonly int[] m_startIndex = new int[4];
        private bool m_autoUpdate;
        private ClanInfo m_clanInfo;
        private long m_guildId;
        /// <summary>
        /// Time of the last Request_ started by the polling handler. It starts at
        /// DateTime.MinValue, so the first Updated call fetches right away.
        /// </summary>
        private DateTime m_lastRequest;
        private double m_requestMinDuration = 1.0;
        /// <summary>
        /// The one shared polling Async, or null when none is active; Request returns it instead of
        /// making a second one.
        /// </summary>
        private Rendavio.Online.Async m_requestInProgress;
        /// <summary>
        /// One-shot flag: Request_ clears it when it starts the season fetch.
        /// </summary>
        private bool m_requestSeason;
        public MightyOnlineGuild()
        {
            Members = new MightyProfileCollection(this, "members");
            Invitations = new MightyProfileCollection(this, "invitations");
            Bans = new MightyProfileCollection(this, "bannedMembers");
            Applications = new MightyProfileCollection(this, "applications");
            SeasonInfo = new SeasonInfo();
        }
        public ClanInfo ClanInfo
        {
            get
            {
                return m_clanInfo;
            }
            set
            {
                m_clanInfo = value;
                // Also takes the guild id from the "id" field, read as an int, and starts no
                // fetch, unlike the GuildId setter.
                m_guildId = m_clanInfo["id"].AsInt;
            }
        }

        public long GuildId
        {
            get
            {
                return m_guildId;
            }
            set
            {
                m_guildId = value;
                // Any id other than -1 loads the cached clan info from GuildService and starts or
                // reuses the polling request. -1 means no guild and drops the clan info and the
                // member list.
                if (m_guildId != -1L)
                {
                    GuildService guildService = OnlineMainProcess.GuildService;
                    m_clanInfo = guildService.GetClanInfo(m_guildId);
                    Request();
                }
                else
                {
                    m_clanInfo = null;
                    Members.Collection = null;
                }
            }
        }
        public string GameSessionId
        {
            get
            {
                return (m_clanInfo != null) ? m_clanInfo["metadata"]["game_session_id"] : string.Empty;
            }
        }
        public string Name
        {
            get
            {
                object overrideValue;
                // A pending edit wins over server data. With neither, the name is null, while the
                // other text settings fall back to an empty string.
                if (m_override.TryGetValue("name", out overrideValue))
                {
                    return (string)overrideValue;
                }
                return (m_clanInfo != null) ? m_clanInfo["name"].Value : null;
            }
            set { m_override["name"] = value; }
        }
        public string Banner
        {
            get
            {
                object overrideValue;
                if (m_override.TryGetValue("banner", out overrideValue))
                {
                    return (string)overrideValue;
                }
                return (m_clanInfo != null) ? m_clanInfo["metadata"]["banner"].Value : string.Empty;
            }
            set { m_override["banner"] = value; }
        }
        public Texture BannerImage
        {
            get
            {
                GuildService gsrv = OnlineMainProcess.GuildService;
                Texture image = gsrv.BannerService.GetImage(this.Banner);
                // A Unity Object tests false when null or destroyed, so a missing banner texture
                // falls back to the "guild_icon001" image.
                return image ? image : gsrv.BannerService.GetImage("guild_icon001");
            }
        }
        public string Description
        {
            get
            {
                object overrideValue;
                if (m_override.TryGetValue("description", out overrideValue))
                {
                    return (string)overrideValue;
                }
                return (m_clanInfo != null) ? m_clanInfo["metadata"]["description"].Value : string.Empty;
            }
            set { m_override["description"] = value; }
        }
        public string ApplicationStatus
        {
            get
            {
                object overrideValue;
                if (m_override.TryGetValue("applicationStatus", out overrideValue))
                {
                    return (string)overrideValue;
                }
                return m_clanInfo != null ? m_clanInfo["applicationStatus"].Value : string.Empty;
            }
            set { m_override["applicationStatus"] = value; }
        }
        public int RequiredMighty
        {
            get
            {
                object overrideValue;
                if (m_override.TryGetValue("required_mighty", out overrideValue))
                {
                    return (int)overrideValue;
                }
                // -1 marks that no clan info is loaded; RequiredLevel uses the same value.
                if (m_clanInfo == null)
                {
                    return -1;
                }
                return m_clanInfo["metadata"]["required_mighty"].AsInt;
            }
            set { m_override["required_mighty"] = value; }
        }
        public int RequiredLevel
        {
            get
            {
                object overrideValue;
                if (m_override.TryGetValue("required_level", out overrideValue))
                {
                    return (int)overrideValue;
                }
                if (m_clanInfo == null)
                {
                    return -1;
                }
                return m_clanInfo["metadata"]["required_level"].AsInt;
            }
            set { m_override["required_level"] = value; }
        }
        public string Country
        {
            get
            {
                GuildService gsrv = OnlineMainProcess.GuildService;
                return gsrv.CountryService.GetCountry(this.CountryCode);
            }
        }
        public string CountryFull
        {
            get
            {
                // Formats the country name followed by the code in parentheses, e.g. code "FR"
                // gives "<name> (FR)". An empty code gives an empty string. Without clan info or
                // an override the code is "FR".
                return (this.CountryCode != string.Empty) ? (this.Country + " (" + this.CountryCode + ")") : string.Empty;
            }
        }
        public string CountryCode
        {
            get
            {
                object overrideValue;
                if (m_override.TryGetValue("countryCode", out overrideValue))
                {
                    return (string)overrideValue;
                }
                return m_clanInfo != null ? m_clanInfo["countryCode"].Value : "FR";
            }
            set { m_override["countryCode"] = value; }
        }
        public string CreationDate
        {
            get
            {
                return m_clanInfo != null ? m_clanInfo["creationDate"].Value : string.Empty;
            }
        }
        public int MaxMembersCount
        {
            get
            {
                // 50 is used when no clan info is loaded; the counts below use 0 instead.
                return (m_clanInfo != null) ? m_clanInfo["maxMembersCount"].AsInt : 50;
            }
        }
        public int MembersCount
        {
            get
            {
                return (m_clanInfo != null) ? m_clanInfo["membersCount"].AsInt : 0;
            }
        }
        public int BansCount
        {
            get
            {
                return (m_clanInfo != null) ? m_clanInfo["bannedMembersCount"].AsInt : 0;
            }
        }
        public int InvitationsCount
        {
            get
            {
                return (m_clanInfo != null) ? m_clanInfo["invitationsCount"].AsInt : 0;
            }
        }
        public int ApplicationsCount
        {
            get
            {
                return (m_clanInfo != null) ? m_clanInfo["applicationsCount"].AsInt : 0;
            }
        }
        public int GuildPoints
        {
            get
            {
                return (m_clanInfo != null) ? m_clanInfo["metadata"]["guild_points"].AsInt : 0;
            }
        }
        public int GuildRank
        {
            get
            {
                if (m_clanInfo == null)
                {
                    return 0;
                }
                // A rank of 0 counts as missing, so three sources are tried in turn: top-level
                // guild_rank, then SeasonInfo, then metadata guild_rank. Example: top-level 0 and
                // season rank 12 give 12 without reading metadata.
                int rank = m_clanInfo["guild_rank"].AsInt;
                if (rank != 0)
                {
                    return rank;
                }
                rank = ((this.SeasonInfo != null) ? this.SeasonInfo.GuildRank : 0);
                if (rank != 0)
                {
                    return rank;
                }
                rank = m_clanInfo["metadata"]["guild_rank"].AsInt;
                if (rank != 0)
                {
                    return rank;
                }
                return 0;
            }
        }
        public bool AutoUpdate
        {
            get
            {
                return m_autoUpdate;
            }
            set
            {
                // Turning it on starts or reuses the polling request, but only while the
                // application is playing. Setting it false only stores the flag.
                m_autoUpdate = value;
                if (value && Application.isPlaying)
                {
                    Request();
                }
            }
        }

        public Rendavio.Online.Async Request()
        {
            // Every call resets the minimum gap between fetches to 1 second.
            m_requestMinDuration = 1.0;
            // While a polling request exists, callers share it, so repeated calls start no extra
            // fetches.
            if (m_requestInProgress != null)
            {
                return m_requestInProgress;
            }
            m_requestInProgress = new Rendavio.Online.Async
            {
                DebugName = "MightyOnlineGuild.Request.Update"
            };
            // Runs on each Updated of the shared Async. Outside gameplay it starts Request_ once
            // more than m_requestMinDuration seconds have passed since the last start; e.g. with a
            // 1 second gap, two ticks 0.4 s apart start only one fetch, and the handle itself
            // stays pending. In gameplay the handle is failed and cleared, so the next Request
            // creates a new one.
            m_requestInProgress.Updated += delegate ()
            {
                DateTime now = DateTime.Now;
                if (!OnlineMainProcess.Instance.IsInGameplay)
                {
                    TimeSpan timeSpan = now - m_lastRequest;
                    if (timeSpan.TotalSeconds > m_requestMinDuration)
                    {
                        Rendavio.Online.Async async = Request_();
                        async.DebugName = "MightyOnlineGuild.Request.Update";
                        m_lastRequest = now;
                    }
                    return;
                }
                if (m_requestInProgress != null)
                {
                    m_requestInProgress.EmitExcept();
                }
                m_requestInProgress = null;
            };
            return m_requestInProgress;
        }
        public void ClearRequestMembers()
        {
            // Stops all list fetches; clan info is still fetched on each Request_.
            Array.Clear(m_search, 0, m_search.Length);
        }
        public void AddRequestMembers(SearchType searchType, int offset, int max)
        {
            // Flags one list for every later Request_ and sets its page. searchType indexes the
            // arrays directly, so its value must stay within 0 to 3.
            m_search[(int)searchType] = true;
            m_startIndex[(int)searchType] = offset;
            m_max[(int)searchType] = max;
        }
        public void AddRequuestSeason()
        {
            m_requestSeason = true;
        }

        private Rendavio.Online.Async Request_()
        {
            // With no guild, Changed fires at once and an already completed Async is returned,
            // without contacting the server.
            if (m_guildId == -1L)
            {
                Rendavio.Online.Async async = new Rendavio.Online.Async();
                Action changed = this.Changed;
                if (changed != null)
                {
                    changed();
                }
                async.EmitThen();
                return async;
            }
            // Set by any completion handler whose new data differs from the cached copy by JSON
            // text comparison; read once in Finally.
            bool dataUpdated = false;
            // Before the online layer is fully initialized, nothing is fetched and an AsyncCounter
            // waiting on nothing is returned.
            if (!OnlineMainProcess.Instance.IsFullyInitialized)
            {
                return new Rendavio.Online.AsyncCounter();
            }
            Rendavio.Online.Async clanInfoWait = null;
            Rendavio.Online.Async listsWait = null;
            Rendavio.Online.Async seasonWait = null;
            GuildService guildService = OnlineMainProcess.GuildService;
            Rendavio.Online.AsyncValue<ClanInfo> clanInfoRequest = guildService.RequestClanInfo(m_guildId);
            clanInfoRequest.Then += delegate ()
            {
                // Comparing JSON text catches any change in content, and a first load with no
                // cached info always counts.
                if (m_clanInfo == null || clanInfoRequest.Value.ToString() != m_clanInfo.ToString())
                {
                    dataUpdated = true;
                }
                m_clanInfo = clanInfoRequest.Value;
            };
            // A failed clan info fetch clears the cache but does not set dataUpdated, so on its
            // own it raises no Changed.
            clanInfoRequest.Except += delegate ()
            {
                m_clanInfo = null;
            };
            clanInfoWait = clanInfoRequest;
            if (m_search[3])
            {
                Rendavio.Online.AsyncValue<JSONClass> applicationsRequest = guildService.RequestGuildApplications(m_guildId, m_startIndex[3], m_max[3]);
                applicationsRequest.Then += delegate ()
                {
                    if (Applications.Collection == null || Applications.Collection.ToString() != applicationsRequest.Value.ToString())
                    {
                        dataUpdated = true;
                    }
                    Applications.Collection = applicationsRequest.Value;
                };
                // Lists are fetched in the order applications, bans, invitations, members, and
                // each one is combined into listsWait, so WaitAll covers every list started.
                listsWait = CombineWait(listsWait, applicationsRequest);
            }
            if (m_search[1])
            {
                Rendavio.Online.AsyncValue<JSONClass> bansRequest = guildService.RequestGuildBans(m_guildId, m_startIndex[1], m_max[1]);
                bansRequest.Then += delegate ()
                {
                    if (Bans.Collection == null || Bans.Collection.ToString() != bansRequest.Value.ToString())
                    {
                        dataUpdated = true;
                    }
                    Bans.Collection = bansRequest.Value;
                };
                listsWait = CombineWait(listsWait, bansRequest);
            }
            if (m_search[2])
            {
                Rendavio.Online.AsyncValue<JSONClass> invitationsRequest = guildService.RequestGuildInvitations(m_guildId, m_startIndex[2], m_max[2]);
                invitationsRequest.Then += delegate ()
                {
                    if (Invitations.Collection == null || Invitations.Collection.ToString() != invitationsRequest.Value.ToString())
                    {
                        dataUpdated = true;
                    }
                    Invitations.Collection = invitationsRequest.Value;
                };
                listsWait = CombineWait(listsWait, invitationsRequest);
            }
            if (m_search[0])
            {
                Rendavio.Online.AsyncValue<JSONClass> membersRequest = guildService.RequestGuildMembers(m_guildId, m_startIndex[0], m_max[0]);
                membersRequest.Then += delegate ()
                {
                    if (Members.Collection == null || Members.Collection.ToString() != membersRequest.Value.ToString())
                    {
                        dataUpdated = true;
                    }
                    Members.Collection = membersRequest.Value;
                };
                listsWait = CombineWait(listsWait, membersRequest);
            }
            if (m_requestSeason)
            {
                // Cleared as the fetch starts, so each season fetch needs a new AddRequuestSeason
                // call.
                m_requestSeason = false;
                Rendavio.Online.AsyncValue<JSONClass> seasonRequest = guildService.GetSeasonInfo(m_guildId, "current");
                seasonRequest.Then += delegate ()
                {
                    string previousSeasonJson = (this.SeasonInfo.JSon != null) ? this.SeasonInfo.JSon.ToString() : null;
                    this.SeasonInfo.JSon = seasonRequest.Value;
                    // Compares against the text saved before the assignment, so the first load
                    // (previousSeasonJson null) always counts as an update.
                    if (this.SeasonInfo.JSon.ToString() != previousSeasonJson)
                    {
                        dataUpdated = true;
                    }
                };
                seasonWait = seasonRequest;
            }
            Rendavio.Online.AsyncCounter asyncCounter = new Rendavio.Online.AsyncCounter
            {
                DebugName = "Wait MightyOnlineGuild.Request"
            };
            // Waits that were never started are null here, just as CombineWait passes null for its
            // unused third slot.
            asyncCounter.WaitAll( clanInfoWait, listsWait,seasonWait);
            asyncCounter.Finally += delegate ()
            {
                // Changed is raised once per fetch, after the waited requests are done, and only
                // when something differed.
                if (!dataUpdated)
                {
                    return;
                }
                Action changed = this.Changed;
                if (changed != null)
                {
                    changed();
                }
            };
            return asyncCounter;
        }
        /// <summary>
        /// Chains list waits: the first list returns its own request, and each later one wraps the
        /// previous wait and the new request in an AsyncCounter, so three lists give two nested
        /// counters.
        /// </summary>
        private static Rendavio.Online.Async CombineWait(Rendavio.Online.Async first, Rendavio.Online.Async second)
        {
            if (first == null)
            {
                return second;
            }
            Rendavio.Online.AsyncCounter counter = new Rendavio.Online.AsyncCounter
            {
                DebugName = "Wait MightyOnlineGuild.Request.Lists"
            };
            counter.WaitAll(first, second, null);
            return counter;
        }
        public Rendavio.Online.AsyncValue<EditResult> Commit()
        {
            // Returns null when nothing was edited, so callers must check for it. All seven
            // settings are sent, edited or not, read through the getters so that unedited ones
            // carry the server values.
            if (m_override.Count > 0)
            {
                GuildService service = OnlineMainProcess.GuildService;
                Rendavio.Online.AsyncValue<EditResult> asyncValue = service.EditGuild(Name, Banner, Description, ApplicationStatus, RequiredLevel, RequiredMighty, CountryCode);
                asyncValue.Then += delegate ()
                {
                    // Edits are dropped only on success; on failure they stay and still show
                    // through the getters.
                    m_override.Clear();
                };
                return asyncValue;
            }
            return null;
        }
        public Rendavio.Online.AsyncValue<CreateResult> Create()
        {
            // Sends the current settings, override values first, to create a guild; returns null
            // when GuildService.CanCreate refuses.
            GuildService service = OnlineMainProcess.GuildService;
            if (service.CanCreate())
            {
                Rendavio.Online.AsyncValue<CreateResult> createResult = service.CreateGuild(Name, Banner, Description, ApplicationStatus, RequiredLevel, RequiredMighty,CountryCode);
                return createResult;
            }

            return null;
        }

        public LongPollingBucketUpdater CreateChatroomUpdater()
        {
            GuildService service = OnlineMainProcess.GuildService;
            // Long-polling updater for this guild's chat bucket, built for the guild id held at
            // call time.
            return service.CreateLongPollingBucketUpdater(m_guildId, "guild_chatroom", "log");
        }


        private void OnReconnect()
        {
            // When in gameplay, or when neither AutoUpdate nor a Changed subscriber needs updates,
            // the shared polling Async is completed as success and dropped; OnDisconnect does the
            // same but signals failure. Otherwise the pending handle keeps polling.
            if (OnlineMainProcess.Instance.IsInGameplay || (!AutoUpdate && !IsObserved))
            {
                if (m_requestInProgress != null)
                {
                    m_requestInProgress.EmitThen();
                }
                m_requestInProgress = null;
            }
        }
        private void OnDisconnect()
        {
            if (OnlineMainProcess.Instance.IsInGameplay || (!AutoUpdate && !IsObserved))
            {
                if (m_requestInProgress != null)
                {
                    m_requestInProgress.EmitExcept();
                }
                m_requestInProgress = null;
            }
        }
        private bool IsObserved
        {
            get
            {
                // True while Changed has at least one subscriber.
                return Changed != null && Changed.GetInvocationList().Length > 0;
            }
        }

        /// <summary>
        /// Values double as indices into m_search, m_startIndex and m_max, and Request_ uses the
        /// numbers directly, so the order must not change.
        /// </summary>
        public enum SearchType
        {
            Members,
            Bans,
            Invitations,
            Applications
        }
    }
}
