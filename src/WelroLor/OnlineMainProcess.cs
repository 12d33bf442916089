/*
 * Process-wide entry point for the online guild and profile screens. A single static instance
 * holds the target profile and guild ids. The PlayerProfile, TargetProfile, PlayerGuild and
 * TargetGuild accessors turn these ids into cached MightyOnlineProfile and MightyOnlineGuild
 * objects and start their refreshes as they are read. The menu methods store a target id, and
 * sometimes a state name, before asking MightyMenuSystem to show the matching screen. The static
 * service accessors reach GuildService and PlayerService through their singleton components.
 */
using System;
using WelroLor;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.OMS;
using Rendavio.Online.Player;
using Rendavio.Online.RendezVous;
namespace WelroLor
{
    public sealed class OnlineMainProcess
    {
        public static OnlineMainProcess Instance
        {
            get
            {
                return OnlineMainProcess.m_instance;
            }
        }
     
        public static GuildService GuildService
        {
            get
            {
                return Rendavio.SingletonMonoBehaviour<GuildService>.Instance;
            }
        }
        public static Rendavio.Online.OMS.OnlineMobileService OnlineMobileServices
        {
            get
            {
                // OMS and RendezVous both come from the GuildService component rather than from
                // singletons of their own.
                return GuildService.OnlineMobileServices;
            }
        }
      
        public static RendezVousService RendezVous
        {
            get
            {
                return GuildService.RendezVous;
            }
        }
        public static PlayerService PlayerService
        {
            get
            {
                return Rendavio.SingletonMonoBehaviour<PlayerService>.Instance;
            }
        }
        #region Process
        public OnlineMainProcess()
        {
            // -1 and null mean no target guild and no target profile.
            this.TargetGuildId = -1L;
            this.TargetProfileId = null;
        }
        public string StateName { get; set; }
        public string TargetProfileId { get; set; }
        public long TargetGuildId { get; set; }
        public bool IsFullyInitialized { get; set; }
        public bool IsOnline { get; set; }
        
        public bool IsUsingHouston { get; set; }
        public bool IsUsingUbiServices { get; set; }
        public bool IsUsingRendezVous { get; set; }
        public bool IsInGameplay
        {
            get
            {
               ScenesIndex sceneIndex = Rendavio.SingletonMonoBehaviour<MainProcess>.Instance.CurrentSceneIndex;
                // Any scene other than Menu, Login and Loading counts as gameplay, and guild
                // polling gives up there.
                return sceneIndex != ScenesIndex.Menu && sceneIndex != ScenesIndex.Login && sceneIndex != ScenesIndex.Loading;
            }
        }
        #endregion
        #region Profile Access
        private readonly WelroLor.MightyOnlineProfile m_playerProfile = new WelroLor.MightyOnlineProfile();
        public WelroLor.MightyOnlineProfile PlayerProfile
        {
            get
            {
                // Reading the player profile always switches its auto-update on.
                this.m_playerProfile.AutoUpdate = true;
                return this.m_playerProfile;
            }
        }

        private WelroLor.MightyOnlineProfile m_targetProfile;
        public WelroLor.MightyOnlineProfile TargetProfile
        {
            get
            {
                string targetProfileId = this.TargetProfileId;
                // Viewing one's own id returns the player profile. Otherwise one profile object is
                // kept for the current target id and replaced when the id changes; while playing,
                // every read calls its Request.
                if (this.PlayerProfile.ProfileId == this.TargetProfileId)
                {
                    this.PlayerProfile.AutoUpdate = true;
                    return this.PlayerProfile;
                }
                if (this.m_targetProfile == null || this.m_targetProfile.ProfileId != targetProfileId)
                {
                    this.m_targetProfile = new WelroLor.MightyOnlineProfile
                    {
                        ProfileId = targetProfileId
                    };
                }
                if (UnityEngine.Application.isPlaying)
                {
                    this.m_targetProfile.Request();
                }
                return this.m_targetProfile;
            }
        }
        #endregion
        #region  Gulid Access
        private WelroLor.MightyOnlineGuild m_playerGuild;
        public WelroLor.MightyOnlineGuild PlayerGuild
        {
            get
            {
                if (this.m_playerGuild == null)
                {
                    this.m_playerGuild = new WelroLor.MightyOnlineGuild();
                }
                // Every read pushes the player's current guild id into the cached guild and
                // switches AutoUpdate on. Through the GuildId setter, this reloads clan info from
                // GuildService and starts or reuses the polling request.
                long guildId = this.PlayerProfile.GuildId;
                this.m_playerGuild.GuildId = guildId;
                this.m_playerGuild.AutoUpdate = true;
                return this.m_playerGuild;
            }
        }
        
        private WelroLor.MightyOnlineGuild m_targetGuild;
        public WelroLor.MightyOnlineGuild TargetGuild
        {
            get
            {
                long targetGuildId = this.TargetGuildId;
                // Reading PlayerGuild first also refreshes it. When the target equals the player's
                // guild, that object is shared; e.g. TargetGuildId -1 with a guildless player
                // returns the player guild.
                WelroLor.MightyOnlineGuild playerGuild = this.PlayerGuild;
                if (playerGuild.GuildId == targetGuildId)
                {
                    return playerGuild;
                }
                // A separate guild object is cached per target id and rebuilt when the id changes.
                // Its GuildId initializer already starts a request for ids other than -1, and each
                // read while playing calls Request again, which reuses the pending one.
                if (this.m_targetGuild == null || this.m_targetGuild.GuildId != targetGuildId)
                {
                    this.m_targetGuild = new WelroLor.MightyOnlineGuild
                    {
                        GuildId = targetGuildId
                    };
                }
                if (UnityEngine.Application.isPlaying)
                {
                    this.m_targetGuild.Request();
                }
                return this.m_targetGuild;
            }
        }
        #endregion
       #region Profile
       
        public void SaveOnlineProfile(bool force = false)
        {
            WelroLor.MightyPlayerProfile playerProfile = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
            // force sets IsDirty before the profile is passed to SaveManager.Save; without it, the
            // current flag is left as is.
            if (force)
            {
                playerProfile.IsDirty = true;
            }
            SaveManager.Instance.Save(playerProfile);
        }
        public void EditProfile()
        {
            // Targets the player's own id so that TargetProfile returns the player profile.
            this.TargetProfileId = this.PlayerProfile.ProfileId;
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<WelroLor.GuildPlayerEditMenu>();
        }
        public void ViewProfileDetails(string playerId)
        {
            this.TargetProfileId = playerId;
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<WelroLor.GuildPlayerDetailsMenu>();
        }

        public void SendMailToSupport()
        {
            GuildService gsrv = GuildService;
            string federatedId = gsrv.GetPlayerFederatedId();
            string to = "support@studio.example";
            // The subject carries the player's profile id and federated id. Subject and body are
            // escaped with Uri.EscapeDataString so spaces and symbols survive in the mailto URL.
            string subject = "Support for " + this.PlayerProfile.ProfileId + " " + federatedId;
            string body = "<Explain you probleme>";
            UnityEngine.Application.OpenURL("mailto:" + to + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
        }
        public void SaveProfile()
        {
            // Always marks the profile dirty before saving.
            Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;
            Rendavio.SingletonMonoBehaviour<SaveManager>.Instance.Save(Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile);
        }

        public void ResetProfile()
        {
            // Delegates to the player profile object, which PlayerProfile hands out with
            // auto-update on.
            Instance.PlayerProfile.Reset();
        }

        #endregion
        #region Menu
        public void SearchGuild()
        {
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildSearchMenu>();
        }
        public void JoinGuild()
        {
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildJoinMenu>();
        }
        public void ViewChat()
        {
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildChatMenu>();
        }

        public void Create()
        {
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildCreateMenu>();
        }
        public void ViewProfile(string profileId)
        {
            // A null id means the player's own profile, as reported by GuildService.
            if (profileId == null)
            {
                GuildService gsrv = OnlineMainProcess.GuildService;
                profileId = gsrv.GetPlayerProfileId();
            }
            this.TargetProfileId = profileId;
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowOnlineProfileMenu();
        }
        public void ListMember(long guildId)
        {
            // The List methods share GuildDetailsMenu and differ only in the StateName they set.
            this.TargetGuildId = guildId;
            this.StateName = "Members";
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildDetailsMenu>();
        }
        public void ListBan(long guildId)
        {
            this.TargetGuildId = guildId;
            this.StateName = "Bans";
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildDetailsMenu>();
        }
        public void ListApplication(long guildId)
        {
            this.TargetGuildId = guildId;
            this.StateName = "Applications";
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildDetailsMenu>();
        }
        public void ListInvitation(long guildId)
        {
            this.TargetGuildId = guildId;
            this.StateName = "Invitations";
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildDetailsMenu>();
        }
        public void EditGuild(long guildId)
        {
            this.TargetGuildId = guildId;
            this.StateName = "Invitations";
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildSettingsMenu>();
        }

        public void RankGuild(long guildId)
        {
            // RankGuild and ViewChapter set only the target guild, leaving StateName as it was.
            this.TargetGuildId = guildId;
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildRankingMenu>();
        }
        public void ViewChapter(long guildId)
        {
            this.TargetGuildId = guildId;
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildSeasonMenu>();
        }
        public void ViewEndless()
        {
            // Targets the player's own guild; reading PlayerGuild also refreshes it.
            this.TargetGuildId = this.PlayerGuild.GuildId;
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildEndlessMenu>();
        }
        public void ViewWarEffort()
        {
            this.TargetGuildId = this.PlayerGuild.GuildId;
            Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowGuildMenu<GuildWarEffortMenu>();
        }

        
        public AsyncValue<DateTime> RequestServerTime()
        {
            OnlineMobileService ons = OnlineMobileServices;
            // Returns the server-time request as is; the caller waits on it for the value.
            AsyncValue<DateTime> asyncValue = ons.GetServerTime();
            return asyncValue;
        }




        /// <summary>
        /// Created when the class is first used and shared through Instance.
        /// </summary>
        private static readonly OnlineMainProcess m_instance = new OnlineMainProcess();
        #endregion
    }
}
