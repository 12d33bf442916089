/*
 * Tests menu-scene components assembled by hand from bare game objects, with private serialized
 * fields filled through TestSetup.Set and frames run only where a test needs them. It covers the
 * guild menu's page switching and its registration with the menu system, the guild message popup
 * and profile context menu opened through static Show calls on a canvas, the tips pager, the
 * animator state-exit notifier, the castle's screen rectangle, and the quest briefing refusing to
 * start without enough energy. Most helpers build a widget inactive so its parts can be wired
 * before it first becomes active.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class MenuTests
{
    /// <summary>
    /// The child keeps its own local transform values (false), so a new child sits at its parent's
    /// origin.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // The menu system of the menu scene, without the scene parts its Awake goes on to wire (player,
    // animators, fades): as in the engine, Awake stops, logged, at the first missing part, after the
    // instance has registered itself. No frame is run with it.
    static MightyMenuSystem MenuSystemWithoutSceneParts()
    {
        return new GameObject("MenuSystem").AddComponent<MightyMenuSystem>();
    }

    [Fact]
    public void GuildMenuRegistersStartsHiddenShowsOnePageAndFindsAPageByType()
    {
        TestSetup.FreshPlayer();
        MightyMenuSystem menuSystem = MenuSystemWithoutSceneParts();
        var guild = new GameObject("Guild");
        GameObject landing = Child(guild, "Landing");
        landing.AddComponent<GuildDefaultPage>();
        GameObject details = Child(guild, "Details");
        details.AddComponent<GuildBaseMenu>();
        GameObject popup = Child(guild, "Popup");
        popup.AddComponent<GuildMessagePopup>();

        // GuildMenu is added after its pages exist, and on being added it hides all three and
        // registers itself with the menu system.
        GuildMenu menu = guild.AddComponent<GuildMenu>();

        Assert.Same(menu, menuSystem.GuildMenu);
        Assert.False(landing.activeSelf || details.activeSelf || popup.activeSelf);

        // ShowMenu activates only the page whose component is of the given type.
        menu.ShowMenu(typeof(GuildBaseMenu));
        Assert.True(details.activeSelf);
        Assert.False(landing.activeSelf || popup.activeSelf);

        // GetPage returns the page's game object, and null when no child carries that type.
        Assert.Same(popup, menu.GetPage<GuildMessagePopup>());
        Assert.Null(menu.GetPage<TipsMenu>());
    }

    [Fact]
    public void GuildMenuShowsItsLandingPageForNoTypeAndNoPageForATypeNoPageCarries()
    {
        TestSetup.FreshPlayer();
        MenuSystemWithoutSceneParts();
        var guild = new GameObject("Guild");
        GameObject landing = Child(guild, "Landing");
        landing.AddComponent<GuildDefaultPage>();
        GameObject details = Child(guild, "Details");
        details.AddComponent<GuildBaseMenu>();
        GuildMenu menu = guild.AddComponent<GuildMenu>();

        menu.ShowMenu(typeof(GuildBaseMenu));
        // A null type falls back to the landing page, the one with GuildDefaultPage.
        menu.ShowMenu(null);
        Assert.True(landing.activeSelf);
        Assert.False(details.activeSelf);

        // A type that no page carries hides every page.
        menu.ShowMenu(typeof(TipsMenu));
        Assert.False(landing.activeSelf || details.activeSelf);
    }

    static GuildMessagePopup MessagePopupUnder(GameObject canvas, out Text title, out Text message, out GameObject cancelButton)
    {
        GameObject popupObject = Child(canvas, "MessagePopup");
        // The popup starts hidden, with its texts and cancel button wired while it is inactive.
        popupObject.SetActive(false);
        var popup = popupObject.AddComponent<GuildMessagePopup>();
        title = Child(popupObject, "Title").AddComponent<Text>();
        message = Child(popupObject, "Message").AddComponent<Text>();
        cancelButton = Child(popupObject, "Cancel");
        TestSetup.Set(popup, "m_titleText", title);
        TestSetup.Set(popup, "m_messageText", message);
        TestSetup.Set(popup, "m_cancelButton", cancelButton);
        return popup;
    }

    [Fact]
    public void GuildMessagePopupShowsTheMessageAndItsOkCallsBackOnceHidden()
    {
        TestSetup.FreshPlayer();
        var canvas = new GameObject("MenuUI");
        GuildMessagePopup popup = MessagePopupUnder(canvas, out Text title, out Text message, out GameObject cancelButton);

        // Null means the callback never ran; otherwise it records whether the popup was already
        // hidden when it ran.
        bool? hiddenWhenCalledBack = null;
        GuildMessagePopup.Show(canvas, "Disband", "Are you sure?", GuildMessagePopup.EButtons.OkCancel,
            () => hiddenWhenCalledBack = !popup.gameObject.activeSelf);

        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("Disband", title.text);
        Assert.Equal("Are you sure?", message.text);
        Assert.True(cancelButton.activeSelf);

        // OK hides the popup before invoking the callback, so the callback sees it hidden.
        popup.OnOkClicked();
        Assert.True(hiddenWhenCalledBack);
        Assert.False(popup.gameObject.activeSelf);
    }

    [Fact]
    public void GuildMessagePopupCancelClosesWithoutCallingBackAndAnOkOnlyPopupHasNoCancel()
    {
        TestSetup.FreshPlayer();
        var canvas = new GameObject("MenuUI");
        GuildMessagePopup popup = MessagePopupUnder(canvas, out _, out _, out GameObject cancelButton);

        int calls = 0;
        GuildMessagePopup.Show(canvas, "Disband", "Are you sure?", GuildMessagePopup.EButtons.OkCancel, () => calls++);
        // Cancel hides the popup without invoking the callback.
        popup.OnCancelClicked();
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal(0, calls);

        // An Ok-only popup hides its cancel button, and OK still closes it with a null callback.
        GuildMessagePopup.Show(canvas, "Create", "A guild needs a name.", GuildMessagePopup.EButtons.Ok, null);
        Assert.False(cancelButton.activeSelf);
        popup.OnOkClicked();
        Assert.False(popup.gameObject.activeSelf);
    }

    [Fact]
    public void GuildProfileContextMenuOfAnOfflinePlayerShowsOnlyTheNoticeAndClosingCallsBack()
    {
        TestSetup.FreshPlayer();
        var canvas = new GameObject("MenuUI");
        GameObject menuObject = Child(canvas, "ProfileContextMenu");
        menuObject.SetActive(false);
        var menu = menuObject.AddComponent<GuildProfileContextMenu>();
        GameObject profileActions = Child(menuObject, "ProfileActions");
        GameObject offlineNotice = Child(menuObject, "OfflineNotice");
        TestSetup.Set(menu, "m_profileActions", profileActions);
        TestSetup.Set(menu, "m_offlineNotice", offlineNotice);

        // With a profile id the menu shows the profile actions and hides the offline notice.
        GuildProfileContextMenu.Show(canvas, "profile-42");
        Assert.True(profileActions.activeSelf);
        Assert.False(offlineNotice.activeSelf);
        menu.OnCloseClicked();

        int closed = 0;
        // A null id counts as an offline player: only the notice shows.
        GuildProfileContextMenu.Show(canvas, null, () => closed++);
        Assert.True(menuObject.activeSelf);
        Assert.False(profileActions.activeSelf);
        Assert.True(offlineNotice.activeSelf);

        menu.OnCloseClicked();
        // A second close does not call back again; the callback runs once per Show.
        menu.OnCloseClicked();
        Assert.False(menuObject.activeSelf);
        Assert.Equal(1, closed);
    }

    /// <summary>
    /// The page is built inactive and given the tips in the order they are passed; with no tips the
    /// array is empty.
    /// </summary>
    static TipsMenu TipsPage(out Text tipText, params string[] tips)
    {
        var page = new GameObject("Tips");
        page.SetActive(false);
        TipsMenu menu = page.AddComponent<TipsMenu>();
        tipText = Child(page, "Tip").AddComponent<Text>();
        TestSetup.Set(menu, "m_tipText", tipText);
        TestSetup.Set(menu, "m_tips", tips);
        return menu;
    }

    [Fact]
    public void TipsMenuShowsFromTheFirstTipAndNextWrapsAfterTheLast()
    {
        TestSetup.FreshPlayer();
        TipsMenu menu = TipsPage(out Text tipText, "Dodge", "Block", "Parry");

        menu.ShowTips();
        Assert.True(menu.gameObject.activeSelf);
        Assert.Equal("Dodge", tipText.text);

        // Next steps through the tips in order: Dodge → Block → Parry, then wraps back to Dodge.
        menu.OnNextButtonClicked();
        menu.OnNextButtonClicked();
        Assert.Equal("Parry", tipText.text);
        menu.OnNextButtonClicked();
        Assert.Equal("Dodge", tipText.text);

        menu.OnNextButtonClicked();
        // The menu is closed while showing Block, and reopening starts again from the first tip
        // rather than where it left off.
        menu.OnCloseButtonClicked();
        Assert.False(menu.gameObject.activeSelf);
        menu.ShowTips();
        Assert.Equal("Dodge", tipText.text);
    }

    [Fact]
    public void TipsMenuWithoutTipsShowsNothingAndNextStaysOnNothing()
    {
        TestSetup.FreshPlayer();
        TipsMenu menu = TipsPage(out Text tipText);

        menu.ShowTips();
        menu.OnNextButtonClicked();
        // With an empty tip list the label stays empty, even after Next.
        Assert.Equal(string.Empty, tipText.text);
    }

    [Fact]
    public void StateExitNotifierCallsItsOwnerEachTimeTheAnimatorLeavesItsState()
    {
        TestSetup.FreshPlayer();
        var leavingEvent = ScriptableObject.CreateInstance<StateExitNotifier>();
        TestSetup.Set(leavingEvent, "m_stateName", "Event");
        var controller = new RuntimeAnimatorController();
        // The notifier sits on the Event state, and triggers lead from each state to the other.
        controller.states.Add(new RuntimeAnimatorController.State { name = "Event", behaviours = { leavingEvent } });
        controller.states.Add(new RuntimeAnimatorController.State { name = "Home" });
        controller.transitions.Add(new RuntimeAnimatorController.Transition { from = "Event", to = "Home", trigger = "Home" });
        controller.transitions.Add(new RuntimeAnimatorController.Transition { from = "Home", to = "Event", trigger = "Event" });
        var animator = new GameObject("MenuAnimator").AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;

        // As the menu system does: the animator's own notifier, found by the state it names.
        StateExitNotifier notifier = animator.GetBehaviours<StateExitNotifier>().Single(n => n.StateName == "Event");
        int exits = 0;
        notifier.StateFct = () => exits++;

        // The animator starts in Event, the first state added, so nothing has exited yet.
        PlayerLoop.RunFrame();
        Assert.Equal(0, exits);
        animator.SetTrigger("Home");
        PlayerLoop.RunFrame();
        Assert.Equal(1, exits);
        // Going back to Event and leaving it again counts a second exit, one per departure.
        animator.SetTrigger("Event");
        PlayerLoop.RunFrame();
        animator.SetTrigger("Home");
        PlayerLoop.RunFrame();
        Assert.Equal(2, exits);
    }

    [Fact]
    public void CastleScreenRectangleHoldsTheNearFaceOfItsMeshAsTheMainCameraSeesIt()
    {
        TestSetup.FreshPlayer();
        var cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();

        // A 2x2x2 castle 10 units in front of the camera; Awake wants its canvas anchors as children 0 and 1.
        var castleObject = new GameObject("Castle");
        castleObject.transform.position = new Vector3(0f, 0f, 10f);
        Child(castleObject, "CastleCanvas");
        Child(castleObject, "QuestSelectionCanvas");
        castleObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(2f, 2f, 2f)) };
        MenuCastle castle = castleObject.AddComponent<MenuCastleStory>();

        // The rectangle comes back as viewport-space minimum and maximum corners.
        castle.GetTransform2D(out Vector2 cornerMin, out Vector2 cornerMax);

        // The face nearest the camera (z = 9) is the widest on screen and bounds the rectangle on every side.
        Vector3 nearCorner = camera.WorldToViewportPoint(new Vector3(1f, 1f, 9f));
        Assert.Equal(nearCorner.x, cornerMax.x, 4);
        Assert.Equal(nearCorner.y, cornerMax.y, 4);
        // The castle sits on the camera's axis, so the rectangle is symmetric about the viewport
        // centre: min = 1 - max on each axis.
        Assert.Equal(1f - nearCorner.x, cornerMin.x, 4);
        Assert.Equal(1f - nearCorner.y, cornerMin.y, 4);
    }

    // The energy popup of the menu scene, hidden, with the parts its set-up fills in.
    static EnergyPopup EnergyPopupOf(MightyMenuSystem menuSystem, out Text title)
    {
        GameObject popupObject = Child(menuSystem.gameObject, "EnergyPopup");
        popupObject.SetActive(false);
        EnergyPopup popup = popupObject.AddComponent<EnergyPopup>();
        title = Child(popupObject, "Title").AddComponent<Text>();
        TestSetup.Set(popup, "m_title", title);
        TestSetup.Set(popup, "m_bodyText", Child(popupObject, "Body").AddComponent<Text>());
        GameObject purchase = Child(popupObject, "Purchase");
        TestSetup.Set(popup, "m_purchaseButton", purchase.AddComponent<Button>());
        TestSetup.Set(popup, "m_purchaseButtonText", Child(purchase, "Cost").AddComponent<Text>());
        GameObject rewards = Child(popupObject, "Rewards");
        TestSetup.Set(popup, "m_rewardContainer", rewards);
        TestSetup.Set(popup, "m_reward1", new EnergyPopup.RewardDisplay { Value = Child(rewards, "Energy").AddComponent<Text>() });
        TestSetup.Set(popup, "m_reward2", new EnergyPopup.RewardDisplay { Value = Child(rewards, "RaidTickets").AddComponent<Text>() });
        // The menu system is pointed at this popup, so it is the popup opened when energy runs
        // short.
        TestSetup.Set(menuSystem, "m_energyPopup", popup);
        return popup;
    }

    // The briefing of the menu scene: its visual's texts, buttons and objective stars.
    static MenuStoryQuestBriefing StoryQuestBriefing()
    {
        var briefingObject = new GameObject("QuestBriefing");
        MenuStoryQuestBriefing briefing = briefingObject.AddComponent<MenuStoryQuestBriefing>();
        // Initialize runs only after MenuScene.Briefing has been applied to the object.
        MenuScene.Briefing(briefingObject);
        briefing.Initialize();
        return briefing;
    }

    [Fact]
    public void QuestBriefingStartWithTooLittleEnergyOpensTheEnergyPopupInsteadOfStarting()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        Gear sword = GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        profile.Stash.AddStuffToStash(sword);
        profile.Stash.EquipStuff(sword);
        MightyMenuSystem menuSystem = MenuSystemWithoutSceneParts();
        EnergyPopup energyPopup = EnergyPopupOf(menuSystem, out Text energyTitle);
        var quest = ScriptableObject.CreateInstance<QuestData>();
        // Every difficulty of the quest costs 6 energy.
        for (int difficulty = 0; difficulty < quest.DifficultiesData.Length; ++difficulty)
            quest.DifficultiesData[difficulty] = new QuestDifficultyData { EnergyCost = 6 };
        var castle = ScriptableObject.CreateInstance<CastleData>();
        castle.Guid = "castle.forest";
        castle.Quests.Add(quest);
        // The player's story progression, as the profile's save data holds it, has reached the castle.
        var saved = (PlayerProfileData)profile.GetSavableObject();
        var reached = new MightyStoryCastleProgressionData(castle.Guid);
        // One progression entry for each difficulty, from 0 up to COUNT.
        for (byte difficulty = 0; difficulty < (byte)StoryCastleDifficulty.COUNT; ++difficulty)
            reached.m_CastleDifficultyProgressionData.Add(difficulty, new MightyStoryCastleDifficultyProgressionData());
        saved.m_storyProgressionData.m_CastleProgressionData.Add(castle.Guid, reached);
        MenuStoryQuestBriefing briefing = StoryQuestBriefing();
        // Shows quest 0 of the castle at NORMAL difficulty.
        briefing.Refresh(castle, 0, StoryCastleDifficulty.NORMAL);

        EnergyManager energy = profile.Energy;
        // Energy is spent down to 5, one below the cost; the error callback fails the test if the
        // spending is refused.
        energy.RequestConsumeEnergy(energy.CurrentEnergy - 5, null, e => Assert.Fail(e.ToString()));
        Assert.Equal(5, energy.CurrentEnergy);

        // Pressing play with 5 energy against a cost of 6 opens the energy popup and spends
        // nothing.
        briefing.PlayButton.onClick.Invoke();

        Assert.True(energyPopup.gameObject.activeSelf);
        Assert.Equal("Out of energy!", energyTitle.text);
        Assert.Equal(5, energy.CurrentEnergy);
    }
}
