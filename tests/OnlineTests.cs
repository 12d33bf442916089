using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.OMS;
using SimpleJSON;
using Example;
using Rendavio;
using Rendavio.Online.RendezVous;
using WelroLor;
using Xunit;

/// <summary>The online jobs through the game's services, against the stand-in game server on this machine.</summary>
public sealed class OnlineTests : IDisposable
{
    readonly GameServerStandIn m_server = new GameServerStandIn();

    public OnlineTests()
    {
        TestSetup.FreshPlayer();
        OnlineConfiguration.GameServerUrl = m_server.Start();
        // The login options' defaults, as the login applies them: every online service in use.
        var options = new OnlineOption();
        OnlineConfiguration.IsUsingHouston = OnlineMainProcess.Instance.IsUsingHouston = options.IsUsingHouston;
        OnlineConfiguration.IsUsingUbiServices = OnlineMainProcess.Instance.IsUsingUbiServices = options.IsUsingUbiservices;
        OnlineConfiguration.IsUsingRendezVous = OnlineMainProcess.Instance.IsUsingRendezVous = options.IsUsingRendezVous;
        NewPlay();
    }

    /// <summary>
    /// The online process is made once a process (in the engine a process is one play): drop the player's
    /// and target's profile and guild objects an earlier play left, with their refreshes that no longer run.
    /// </summary>
    static void NewPlay()
    {
        OnlineMainProcess process = OnlineMainProcess.Instance;
        typeof(OnlineMainProcess).GetField("m_playerProfile", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(process, new MightyOnlineProfile());
        foreach (string field in new[] { "m_playerGuild", "m_targetProfile", "m_targetGuild" })
            typeof(OnlineMainProcess).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(process, null);
        process.TargetProfileId = null;
        process.TargetGuildId = -1;
    }

    public void Dispose()
    {
        m_server.Stop();
        OnlineConfiguration.GameServerUrl = null;
    }

    /// <summary>Runs frames until the request has answered (at most 300 frames of 10 ms).</summary>
    static T Run<T>(T async) where T : Async
    {
        for (int i = 0; i < 300 && !async.Triggered; i++)
        {
            UnityEngine.PlayerLoop.RunFrame();
            System.Threading.Thread.Sleep(10);
        }
        Assert.True(async.Triggered, async + " did not answer");
        return async;
    }

    /// <summary>Runs frames until the condition holds (at most 300 frames of 10 ms).</summary>
    static void RunUntil(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++)
        {
            UnityEngine.PlayerLoop.RunFrame();
            System.Threading.Thread.Sleep(10);
        }
        Assert.True(condition(), "the condition was not met");
    }

    static OnlineMobileService Oms { get { return OnlineMainProcess.OnlineMobileServices; } }

    static void Register(string device)
    {
        Run(Oms.InitConfiguration(new Dictionary<string, string> { { "product", "game" }, { "portal", "All" }, { "version", "0.0.1" } }));
        Oms.DeviceUid = device;
        Assert.False(Run(Oms.RegisterDevice()).IsFailed);
    }

    /// <summary>The login sequence, making the player's federated profile with this much soft currency.</summary>
    static void Login(string device, string name, int softCurrency)
    {
        Oms.DeviceUid = device;
        var connection = new ConnectionCb();
        connection.CreateNewFederatedProfile = playerName => new FederatedProfile
        {
            { "public", new JSONClass { { "Name", name }, { "Level", new JSONData(3) } } },
            { "private", new JSONClass { { "SoftCurrency", new JSONData(softCurrency) } } },
        };
        OnlineMainProcess.GuildService.Connect(connection, OnlineConfiguration.ConnectionModeType.RestTelmerelToolkit);
        Assert.False(Run(connection).IsFailed, "login failed: " + connection.FailedValue);
    }

    /// <summary>
    /// The start, online, on this device: scene 0 as the start builds it with the login options saying
    /// online (for a player past the first dungeon, whom the login sends to the Menu); runs until the
    /// Login scene's login has connected.
    /// </summary>
    static void BootOnline(string device, bool pastFirstDungeon = false)
    {
        Oms.DeviceUid = device;
        BootScene.Build();
        if (pastFirstDungeon)
        {
            UnityEngine.PlayerLoop.Run(5);
            SingletonMonoBehaviour<MightyTutorialManager>.Instance.CompleteTutorial(TutorialPrimary.FirstDungeon);
            SingletonMonoBehaviour<SaveManager>.Instance.Save(SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile, true);
        }
        var loginOption = new LoginOption();
        loginOption.OnlineOption.Online = true;
        SingletonMonoBehaviour<SaveManager>.Instance.Save(loginOption, true);
        RunUntil(() => OnlineMainProcess.Instance.IsOnline);
    }

    /// <summary>The booted player earns soft currency and saves (the save goes to the online profile).</summary>
    static void EarnAGuildsCost()
    {
        SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.AddCurrency(MightyCurrencyType.Soft, 1000);
        OnlineMainProcess.Instance.SaveProfile();
        RunUntil(() => OnlineMainProcess.GuildService.CanCreate());
    }

    /// <summary>
    /// The booted player earns a guild's cost, then creates a guild and waits until the player's own
    /// guild is that one.
    /// </summary>
    static long CreateOwnGuild(string name)
    {
        EarnAGuildsCost();
        AsyncValue<CreateResult> created = Run(OnlineMainProcess.GuildService.CreateGuild(name, "guild_icon1", "We hunt", "AutoAccepted", 2, 0, "FR"));
        Assert.False(created.IsFailed);
        RunUntil(() => OnlineMainProcess.Instance.PlayerGuild.GuildId == created.Value.GuildId);
        return created.Value.GuildId;
    }

    [Fact]
    public void RegistersTheDeviceAndReadsTheServerTime()
    {
        Register("device-a");
        string federatedId = Oms.GetPlayerFederatedId();
        Assert.False(string.IsNullOrEmpty(federatedId));

        AsyncValue<DateTime> time = Run(OnlineMainProcess.Instance.RequestServerTime());
        Assert.False(time.IsFailed);
        Assert.InRange(time.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

        // The same device registered again keeps its federated id.
        Assert.False(Run(Oms.RegisterDevice()).IsFailed);
        Assert.Equal(federatedId, Oms.GetPlayerFederatedId());
    }

    [Fact]
    public void StoresTheFederatedProfileAndReadsItBack()
    {
        Login("device-b", "Ayla", 300);
        Assert.Equal("Ayla", Oms.Profile["public"]["Name"].Value);

        FederatedProfile profile = OnlineMainProcess.GuildService.GetPlayerFederatedProfile();
        profile["private"]["SoftCurrency"] = new JSONData(450);
        Assert.False(Run(Oms.SetPlayerFederatedProfile(profile)).IsFailed);

        AsyncValue<FederatedProfile> readBack = Run(OnlineMainProcess.GuildService.RequestFederatedProfile());
        Assert.Equal(450, readBack.Value["private"]["SoftCurrency"].AsInt);
        Assert.Equal("Ayla", readBack.Value["public"]["Name"].Value);
    }

    [Fact]
    public void CreatesAGuildAndFindsItBySearch()
    {
        Login("device-c", "Bran", 300);
        GuildService guilds = OnlineMainProcess.GuildService;

        AsyncValue<CreateResult> created = Run(guilds.CreateGuild("Iron Wolves", "guild_icon1", "We hunt", "AutoAccepted", 1, 0, "FR"));
        Assert.False(created.IsFailed, created.FailedValue is CreateResult ? ((CreateResult)created.FailedValue).ErrorMessage : null);
        long guildId = created.Value.GuildId;
        Assert.Equal(guildId, guilds.GetPlayerGuildId());
        Assert.Equal("leader", guilds.GetPlayerRole());
        // The creation cost is taken from the player's soft currency.
        Assert.Equal(100, guilds.GetSoftCurrency());

        // The search menu's pattern: the name between wildcards.
        var options = new GuildService.SearchOptions { Name = "*wolves*", Limit = 10 };
        AsyncValue<JSONNode> found = Run(guilds.SearchGuild("SearchGuild", options));
        JSONArray clans = found.Value["clans"].AsArray;
        Assert.Equal(1, clans.Count);
        Assert.Equal(guildId, Convert.ToInt64(clans[0]["id"].Value));
        Assert.Equal("Iron Wolves", clans[0]["name"].Value);

        // With too little soft currency left, a second guild is refused before any request.
        AsyncValue<CreateResult> second = Run(guilds.CreateGuild("Iron Bears", "guild_icon1", "", "AutoAccepted", 1, 0, "FR"));
        Assert.True(second.IsFailed);
    }

    [Fact]
    public void WithAnotherPlayerInItsGuildTheLeaderMayNotLeaveItAndAnElderMayNotKickTheLeader()
    {
        Login("device-n", "Cora", 300);
        GuildService guilds = OnlineMainProcess.GuildService;
        long guildId = Run(guilds.CreateGuild("Iron Wolves", "guild_icon1", "", "AutoAccepted", 1, 0, "FR")).Value.GuildId;
        string leaderId = guilds.GetPlayerProfileId();
        Assert.True(guilds.CanLeave(guildId));

        // Another player, on another device, enters the guild.
        Login("device-o", "Dag", 300);
        Run(guilds.RequestClanInfo(guildId));
        Assert.False(Run(guilds.Enter(guildId)).IsFailed);
        string memberId = guilds.GetPlayerProfileId();

        // Back on its device, the leader may not leave (that would disband the guild under the other), and promotes the other to elder.
        Login("device-n", "Cora", 300);
        Run(guilds.RequestClanInfo(guildId));
        Assert.False(guilds.CanLeave(guildId));
        Run(guilds.RequestClanProfile(memberId));
        Run(guilds.RequestFederatedProfileByProfileId(memberId));
        Assert.False(Run(guilds.Promote(memberId)).IsFailed);

        // The elder may not kick or ban the leader.
        Login("device-o", "Dag", 300);
        Run(guilds.RequestClanProfile());
        Run(guilds.RequestClanProfile(leaderId));
        Run(guilds.RequestFederatedProfileByProfileId(leaderId));
        Assert.Equal("elder", guilds.GetPlayerRole());
        Assert.False(guilds.CanKickPlayer(leaderId));
    }

    [Fact]
    public void ARefusedReceiptReachesTheFailurePath()
    {
        Register("device-d");
        bool failed = false;
        bool succeeded = false;
        var receipt = new Dictionary<string, string> { { "action", "transaction" }, { "receipt", "{}" }, { "signature", "none" } };
        AsyncValue<ReceiptValidation> validation = Oms.ValidateIAPPurchase(receipt);
        validation.Then += () => succeeded = true;
        validation.Except += () => failed = true;

        Run(validation);
        Assert.True(failed);
        Assert.False(succeeded);
        Assert.Null(validation.Value);
        Assert.Contains("refused", ((Exception)validation.FailedValue).Message);
    }

    [Fact]
    public void ACreatedGuildIsThePlayersGuildWithItsResources()
    {
        BootOnline("device-e");
        long guildId = CreateOwnGuild("Iron Wolves");

        MightyOnlineGuild guild = OnlineMainProcess.Instance.PlayerGuild;
        RunUntil(() => guild.Name == "Iron Wolves");
        Assert.Equal(2, guild.RequiredLevel);
        Assert.Equal("leader", OnlineMainProcess.Instance.PlayerProfile.GuildRole);

        // Energy and raid tickets come from the player's user profile: full energy at level 1, no ticket.
        MightyOnlineProfile profile = OnlineMainProcess.Instance.PlayerProfile;
        Assert.Equal(26, profile.Energy);
        Assert.Equal(0, profile.RaidTickets);
        Assert.True(Run(profile.ConsumeRaidTickets(1)).IsFailed);
        Assert.False(Run(profile.ConsumeEnergy(6)).IsFailed);
        // A full refill tops the energy up and gives a raid ticket, which can then be spent.
        AsyncValue<JSONClass> refill = Run(profile.RefillEnergy());
        Assert.Equal(26, (int)profile["energy"]);
        Assert.Equal(1, (int)profile["raid_tickets"]);
        Assert.False(Run(profile.ConsumeRaidTickets(1)).IsFailed);
        Assert.Equal(0, (int)profile["raid_tickets"]);
    }

    [Fact]
    public void ViewingAnotherPlayersProfileGivesItsNameAndLevel()
    {
        // Another player, on another device, at level 4.
        Login("device-f", "Dara", 300);
        GuildService guilds = OnlineMainProcess.GuildService;
        Assert.False(Run(guilds.SetPlayerContentProfile(new MetaDataCollection { { "level", 4 } })).IsFailed);
        string daraId = guilds.GetPlayerProfileId();

        // This player's device: a play of its own against the same server.
        TestSetup.FreshPlayer();
        NewPlay();
        BootOnline("device-g");
        Assert.Equal(OnlineMainProcess.GuildService.GetPlayerProfileId(), OnlineMainProcess.Instance.PlayerProfile.ProfileId);
        Assert.NotEqual(daraId, OnlineMainProcess.GuildService.GetPlayerProfileId());
        // What ViewProfile does before the profile menu reads the target.
        OnlineMainProcess.Instance.TargetProfileId = daraId;
        MightyOnlineProfile target = OnlineMainProcess.Instance.TargetProfile;
        RunUntil(() => target.Name == "Dara" && target.Level == 4);
        Assert.Equal(-1, target.GuildId);
    }

    [Fact]
    public void AChatMessageReadsBackAfterAGuildEditAndTheGuildListsItsBansAndInvitations()
    {
        BootOnline("device-h");
        long guildId = CreateOwnGuild("Ash Crows");
        GuildService guilds = OnlineMainProcess.GuildService;

        MightyOnlineGuild guild = OnlineMainProcess.Instance.PlayerGuild;
        guild.Description = "We hunt at night";
        AsyncValue<EditResult> edit = Run(guild.Commit());
        Assert.False(edit.IsFailed);
        Assert.Equal("We hunt at night", Run(guilds.RequestClanInfo(guildId)).Value["metadata"]["description"].Value);
        Assert.Equal(2, guilds.GetClanInfo(guildId)["metadata"]["required_level"].AsInt);

        Assert.False(Run(guilds.SendChatMessage(guilds.NewChatMessage("Chat", null, "hello"), guildId)).IsFailed);
        AsyncValue<GameSessionBucketData[]> log = Run(guilds.RequestLogBucketDataLongPoll(guilds.GetGameSessionId(guildId), "guild_chatroom", "log", null));
        Assert.Contains(log.Value, entry => entry.ToString().Contains("hello"));

        // A player the guild bans is listed under its bans, with the reason.
        Assert.False(Run(OnlineMainProcess.RendezVous.BanPlayer(guilds.RdvClanCategory, guildId, "profile-cheat", "cheats")).IsFailed);
        guild.AddRequestMembers(MightyOnlineGuild.SearchType.Bans, 0, 50);
        RunUntil(() => guild.Bans.Collection != null);
        Assert.Equal(1, guild.Bans.Count);
        Assert.Equal("profile-cheat", guild.Bans.GetProfileId(0));
        Assert.Equal("cheats", guild.Bans.GetBanReason(0));

        // With an invitation pending, its leader may list the guild's invitations.
        Assert.False(guilds.CanListInvitation(guildId));
        Assert.False(Run(OnlineMainProcess.RendezVous.Invite(guilds.RdvClanCategory, guildId, "profile-friend", "join us")).IsFailed);
        Run(guilds.RequestClanInfo(guildId));
        Assert.True(guilds.CanListInvitation(guildId));
    }

    [Fact]
    public void AnEditTheServerRefusesComesBackAsARefusal()
    {
        BootOnline("device-i");

        // Without a guild there is nothing to edit.
        AsyncValue<EditResult> edit = Run(OnlineMainProcess.GuildService.EditGuild("Nowhere", "guild_icon1", "", "AutoAccepted", 1, 0, "FR"));
        Assert.True(edit.IsFailed);
        var refusal = (EditResult)edit.FailedValue;
        Assert.False(refusal.Success);
        Assert.Equal(404, refusal.ErrorCode);
    }

    [Fact]
    public void TheSeasonPageShowsTheGuildsCurrentSeason()
    {
        BootOnline("device-j");
        long guildId = CreateOwnGuild("Oak Shields");

        // The season page as the guild menu holds it: inside the default page with its season header.
        var header = new UnityEngine.GameObject("SeasonHeader");
        header.SetActive(false);
        var page = new UnityEngine.GameObject("SeasonPage");
        page.SetActive(false);
        TestSetup.Set(page.AddComponent<GuildDefaultPage>(), "m_guildSeasonHeader", header.AddComponent<GuildSeasonHeader>());
        var content = new UnityEngine.GameObject("Content");
        var chapter = new UnityEngine.GameObject("Chapter");
        chapter.SetActive(false);
        GuildChapterMenu chapterMenu = chapter.AddComponent<GuildChapterMenu>();
        foreach (string field in new[] { "m_nameText", "m_stateText", "m_titleText", "m_descriptionText", "m_rewardText" })
            TestSetup.Set(chapterMenu, field, new UnityEngine.GameObject(field).AddComponent<UnityEngine.UI.Text>());
        var objective = new UnityEngine.GameObject("Objective");
        objective.SetActive(false);
        GuildSeasonObjectiveListItem objectiveItem = objective.AddComponent<GuildSeasonObjectiveListItem>();
        TestSetup.Set(objectiveItem, "m_objectiveText", new UnityEngine.GameObject("Text").AddComponent<UnityEngine.UI.Text>());
        TestSetup.Set(objectiveItem, "m_objectiveSlider", new UnityEngine.GameObject("Slider").AddComponent<UnityEngine.UI.Slider>());
        TestSetup.Set(chapterMenu, "m_details", new UnityEngine.GameObject("Details"));
        TestSetup.Set(chapterMenu, "m_objectivesContent", new UnityEngine.GameObject("Objectives"));
        TestSetup.Set(chapterMenu, "m_objectiveTemplate", objective);
        GuildSeasonMenu menu = page.AddComponent<GuildSeasonMenu>();
        TestSetup.Set(menu, "m_scrollViewContent", content);
        TestSetup.Set(menu, "m_guildChapterMenuTemplate", chapter);

        // What ViewChapter does before the page shows.
        OnlineMainProcess.Instance.TargetGuildId = guildId;
        page.SetActive(true);

        RunUntil(() => content.transform.childCount == 4);
        SeasonInfo season = OnlineMainProcess.Instance.PlayerGuild.SeasonInfo;
        Assert.Equal("Season " + DateTime.UtcNow.ToString("yyyyMM"), season.Name);
        Assert.True(season.HasStarted);
        Assert.Equal(1, season.GuildRank);
        Assert.True(season.Chapters[0].IsCurrent);
        Assert.Equal("Chapter 1", content.transform.GetChild(0).GetComponent<GuildChapterMenu>().ChapterInfo.Name);
    }

    /// <summary>The online start on this device for a player past the first dungeon, on to the Menu scene built as the engine loads it.</summary>
    static void BootIntoMenu(string device)
    {
        MenuScene.BuildWhenLoaded();
        BootOnline(device, pastFirstDungeon: true);
        RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == (int)ScenesIndex.Menu);
    }

    /// <summary>The guild section's page carrying a T, once shown.</summary>
    static UnityEngine.GameObject ShownPage<T>()
    {
        UnityEngine.GameObject page = MightyMenuSystem.Instance.GuildMenu.GetPage<T>();
        RunUntil(() => page.activeInHierarchy);
        return page;
    }

    static void Click(UnityEngine.GameObject page, string button)
    {
        page.transform.Find(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    /// <summary>The texts of the rows a page's list shows.</summary>
    static List<string> Rows(UnityEngine.GameObject page)
    {
        var rows = new List<string>();
        foreach (UnityEngine.Transform row in page.transform.Find("Content"))
            rows.Add(row.GetComponentInChildren<UnityEngine.UI.Text>().text);
        return rows;
    }

    /// <summary>The player opens its guild's chat page and sends a line, which the page lists once (it also comes back through the room).</summary>
    static UnityEngine.GameObject ChatPageSays(string line)
    {
        OnlineMainProcess.Instance.ViewChat();
        UnityEngine.GameObject chat = ShownPage<GuildChatMenu>();
        chat.transform.Find("Message").GetComponent<UnityEngine.UI.InputField>().text = line;
        Click(chat, "Send");
        RunUntil(() => Rows(chat).Exists(row => row.EndsWith(": " + line)));
        for (int i = 0; i < 20; i++)
        {
            UnityEngine.PlayerLoop.RunFrame();
            System.Threading.Thread.Sleep(10);
        }
        Assert.Single(Rows(chat), row => row.EndsWith(": " + line));
        return chat;
    }

    [Fact]
    public void APlayerJoinsAGuildFoundOnTheSearchPageItsMembersReadEachOthersChatAndItsLeaderEditsIt()
    {
        // A makes its guild and says hello on its chat page.
        BootIntoMenu("device-l");
        long guildId = CreateOwnGuild("Iron Wolves");
        ChatPageSays("Hello from A");

        // As its leader, A opens the settings page from the guild's page and saves a new description.
        OnlineMainProcess.Instance.ListMember(guildId);
        UnityEngine.GameObject guildPage = ShownPage<GuildDetailsMenu>();
        // The menu's camera is done moving to the guild section, so the settings page shows once.
        UnityEngine.Animator camera = UnityEngine.Camera.main.GetComponent<UnityEngine.Animator>();
        RunUntil(() => camera.GetCurrentAnimatorStateInfo(0).IsName("Guild") && camera.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
        UnityEngine.PlayerLoop.RunFrame();
        Click(guildPage, "Settings");
        UnityEngine.GameObject settings = ShownPage<GuildSettingsMenu>();
        GuildSettings form = settings.GetComponentInChildren<GuildSettings>();
        RunUntil(() => TestSetup.Get<UnityEngine.UI.InputField>(form, "m_guildNameInputField").text == "Iron Wolves");
        // An edit made elsewhere while the page is open reaches the form with the guild's next refresh.
        var descriptionField = TestSetup.Get<UnityEngine.UI.InputField>(form, "m_descriptionInputField");
        Run(OnlineMainProcess.GuildService.EditGuild("Iron Wolves", form.Guild.Banner, "Edited elsewhere", form.Guild.ApplicationStatus, 1, 0, form.Guild.CountryCode));
        RunUntil(() => descriptionField.text == "Edited elsewhere");
        // A cleared required-level field keeps the guild's requirement.
        descriptionField.text = "We hunt at dawn";
        TestSetup.Get<UnityEngine.UI.InputField>(form, "m_levelRequiredInputField").text = "";
        Click(settings, "Ok");
        UnityEngine.GameObject details = ShownPage<GuildDetailsMenu>();
        UnityEngine.UI.Text description = details.transform.Find("descriptionText").GetComponent<UnityEngine.UI.Text>();
        RunUntil(() => description.text == "We hunt at dawn");

        // B, on its own device, goes from the join page to the search page, which lists A's guild.
        TestSetup.FreshPlayer();
        NewPlay();
        BootIntoMenu("device-m");
        OnlineMainProcess.Instance.JoinGuild();
        Click(ShownPage<GuildJoinMenu>(), "Search");
        UnityEngine.GameObject search = ShownPage<GuildSearchMenu>();
        UnityEngine.Transform results = search.transform.Find("Recommendations/Content");
        RunUntil(() => results.childCount == 1);
        GuildListItem found = results.GetChild(0).GetComponent<GuildListItem>();
        Assert.Equal("Iron Wolves", found.transform.Find("nameText").GetComponent<UnityEngine.UI.Text>().text);

        // Its row opens the guild's page, whose join button makes B a member beside A.
        found.OnClicked();
        details = ShownPage<GuildDetailsMenu>();
        RunUntil(() => Rows(details).Count == 1);
        Click(details, "Join");
        RunUntil(() => Rows(details).Count == 2);
        Assert.Contains(Rows(details), row => row.EndsWith(" (leader)"));
        Assert.Contains(Rows(details), row => row.EndsWith(" (member)"));
        RunUntil(() => OnlineMainProcess.Instance.PlayerGuild.GuildId == guildId);
        // B's settings button leaves a member where it is.
        Click(details, "Settings");
        UnityEngine.PlayerLoop.RunFrame();
        Assert.True(details.activeSelf);

        // B's chat page shows A's line beside B's own; back on A's device, A's chat page shows B's.
        UnityEngine.GameObject chat = ChatPageSays("Hello from B");
        RunUntil(() => Rows(chat).Exists(row => row.EndsWith(": Hello from A")));
        TestSetup.FreshPlayer();
        NewPlay();
        BootIntoMenu("device-l");
        RunUntil(() => OnlineMainProcess.Instance.PlayerGuild.GuildId == guildId);
        OnlineMainProcess.Instance.ViewChat();
        chat = ShownPage<GuildChatMenu>();
        RunUntil(() => Rows(chat).Exists(row => row.EndsWith(": Hello from B")));
    }

    [Fact]
    public void AGuildMadeOnTheCreatePageOpensOnItsMemberListAndTheHeroPageNamesIt()
    {
        BootIntoMenu("device-k");
        // The player's one skill (the hero page looks it up by its id and shows the free slots empty), saved with the guild's cost.
        SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.EquippedSkills[0] = (SkillData)MightyAssetDatabase.GetAsset("Skill_Heal", MightyAssetDatabase.c_objectResourcePath);
        EarnAGuildsCost();

        // The guild section's Create button: the create page opens on a blank form.
        OnlineMainProcess.Instance.Create();
        GuildMenu guild = MightyMenuSystem.Instance.GuildMenu;
        UnityEngine.GameObject create = guild.GetPage<GuildCreateMenu>();
        RunUntil(() => create.activeInHierarchy);
        UnityEngine.PlayerLoop.RunFrame(); // the form shows its guild on the page's first frame
        GuildSettings form = create.GetComponentInChildren<GuildSettings>();
        var name = TestSetup.Get<UnityEngine.UI.InputField>(form, "m_guildNameInputField");
        Assert.Equal("", name.text);
        Assert.Equal("France (FR)", TestSetup.Get<UnityEngine.UI.InputField>(form, "m_locationInputField").text);

        // The player fills the form and creates.
        name.text = "Iron Wolves";
        TestSetup.Get<UnityEngine.UI.InputField>(form, "m_descriptionInputField").text = "We hunt";
        TestSetup.Get<UnityEngine.UI.InputField>(form, "m_levelRequiredInputField").text = "2";
        TestSetup.Get<UnityEngine.UI.InputField>(form, "m_mightyRequiredInputField").text = "0";
        create.transform.Find("Create").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        // The new guild's page opens on its members: the player, its leader.
        UnityEngine.GameObject details = guild.GetPage<GuildDetailsMenu>();
        UnityEngine.Transform members = details.transform.Find("Content");
        RunUntil(() => details.activeInHierarchy && members.childCount == 1);
        Assert.False(create.activeSelf);
        Assert.Equal("Iron Wolves", details.transform.Find("guildNameText").GetComponent<UnityEngine.UI.Text>().text);
        Assert.EndsWith(" (leader)", members.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Equal("AutoAccepted", Run(OnlineMainProcess.GuildService.RequestClanInfo(OnlineMainProcess.Instance.TargetGuildId)).Value["applicationStatus"].Value);

        // The player opens its own profile: the hero page names the guild and the player's role.
        OnlineMainProcess.Instance.ViewProfile(null);
        UnityEngine.UI.Text guildButton = MightyMenuSystem.Instance.HeroPage.transform.Find("TargetInfo/Guild/Label").GetComponent<UnityEngine.UI.Text>();
        RunUntil(() => guildButton.text == "Iron Wolves (leader)");
    }
}
