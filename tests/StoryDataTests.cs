using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Example;
using Rendavio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;
using Xunit;

/// <summary>
/// The shipped story data through the start: the castles and quests the asset database names, the
/// default profile of scene 0, the daily quests and the daily castle, the Menu scene and the dungeon camera.
/// </summary>
public class StoryDataTests
{
    static void Boot(int frames)
    {
        BootScene.Build();
        PlayerLoop.Run(frames);
    }

    static MightyGlobalData GlobalData { get { return SingletonMonoBehaviour<MightyGlobalData>.Instance; } }

    [Fact]
    public void APlayerWhoFinishedTheFirstDungeonKeepsItsSavesOnTheNextBootAndGoesToTheMenu()
    {
        TestSetup.FreshPlayer();
        Boot(5);
        MightyTutorialManager tutorials = SingletonMonoBehaviour<MightyTutorialManager>.Instance;
        MightyPlayerProfile profile = GlobalData.PlayerProfile;
        // As the tutorial dungeon does: its castle unlocked, the dungeon done, some gold won.
        CastleData castle = tutorials.TutorialsData.Primary_FirstDungeon.Castle;
        profile.UnlockStoryCastle(castle);
        tutorials.CompleteTutorial(TutorialPrimary.FirstDungeon);
        profile.Resources.AddCurrency(MightyCurrencyType.Soft, 1234);
        uint soft = profile.Resources.SoftCurrency;
        SingletonMonoBehaviour<SaveManager>.Instance.Save(profile, true);

        PlayerLoop.Reset();
        Boot(90);

        Assert.True(GlobalData.PlayerProfile.IsStoryCastleUnlocked("Castle_01"));
        Assert.Equal(soft, GlobalData.PlayerProfile.Resources.SoftCurrency);
        Assert.Equal((int)ScenesIndex.Menu, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void ACastleQuestsDropsComeFromItsTablesRankedByItsBestDrops()
    {
        TestSetup.FreshPlayer();
        Boot(5);
        GlobalData.SetLevelToLoad(new LevelDescriptionData("Castle_01", 0, GameModes.Story,
            HealPotionData.GetPotionData(GameModes.Story, StoryCastleDifficulty.NORMAL), StoryCastleDifficulty.NORMAL));
        QuestData quest = GlobalData.CurrentLevelDesc.GetQuestData();

        // As the dungeon's system starts: the quest's tables loaded, the drops generated.
        var drops = new StoryDropManager();
        drops.Initialize();
        drops.LoadDropTables(quest.GetDropDefinitions(StoryCastleDifficulty.NORMAL));
        drops.GenerateDrops();

        string[] bestGear = quest.GetBestGearDrops(StoryCastleDifficulty.NORMAL);
        Drop gear = Assert.Single(drops.UndistributedDrops[(int)DropType.Gear]);
        int rank = System.Array.IndexOf(bestGear, gear.ToString());
        Assert.True(rank >= 0, gear + " is not among the castle's gear");
        // The best of three is a third of the way up the list: uncommon; the others common.
        Assert.Equal(rank == 0 ? DropRarity.Uncommon : DropRarity.Common, gear.DropRarity);
        Assert.NotEmpty(drops.UndistributedDrops[(int)DropType.Coins]);
        // The coins table holds coins alone, which a card shows (it shows no shards).
        Assert.All(drops.GetDropTable("Story_Coins").m_lootDescriptions, d => Assert.Equal(DropType.Coins, Drop.GetDrop(d.ID, 1).GetDropType()));
        Assert.All(drops.UndistributedDrops[(int)DropType.Material],
            m => Assert.Contains(m.ToString(), quest.GetBestMaterialDrops(StoryCastleDifficulty.NORMAL)));
    }

    [Fact]
    public void TheBootListsTheShippedDailyQuestsAndTheDailyCastleWithItsFirstQuestOpen()
    {
        TestSetup.FreshPlayer();
        Boot(5);

        List<ProgressionObjective> daily = GlobalData.ProgressionMonitor.CurrentDailyQuests;
        Assert.Equal(new[] { "Daily_KillEnemies", "Daily_UseSkills" }, daily.Select(q => q.QuestGUID));
        Assert.Equal(20, Assert.IsType<Kill_X_Enemies>(daily[0]).TargetValue);

        var events = TestSetup.Get<List<TimeLimitedEvent>>(TimeLimitedEventManager.Instance, "m_timeLimitedEvents");
        var castle = Assert.IsType<DailyLimitedCastle>(Assert.Single(events));
        castle.LoadCastleData();
        Assert.Equal("DailyCastle_01", castle.CastleData.CastleId);
        Assert.Equal(2, castle.CastleData.Quests.Count);
        Assert.True(castle.IsQuestUnlocked(0));
        Assert.False(castle.IsQuestUnlocked(1));
    }

    [Fact]
    public void TheDungeonCameraOfTheCastlesLastQuestStartsBehindTheHeroFollowsItAndHoldsTheEpicBossIntro()
    {
        TestSetup.FreshPlayer();
        GameDataBoot.GlobalData.SetLevelToLoad(new LevelDescriptionData("Castle_01", 2, GameModes.Story,
            HealPotionData.GetPotionData(GameModes.Story, StoryCastleDifficulty.NORMAL), StoryCastleDifficulty.NORMAL));
        // The dungeon scene: its game and its camera (the hero's scaffold adds the data manager).
        var game = new GameObject("Game").AddComponent<MightyBaseGame>();
        var cameraObject = new GameObject("DungeonCamera");
        cameraObject.SetActive(false);
        cameraObject.AddComponent<Camera>();
        var camera = cameraObject.AddComponent<MightyCameraManager>();
        TestSetup.Set(camera, "m_basicIntroParameters", new BossIntroCamera.BasicBossIntroParam());
        var epicIntro = new GameObject("EpicIntro", typeof(Animator), typeof(BossIntroEpicHolder));
        epicIntro.SetActive(false);
        new GameObject(BossIntroEpicCamera.c_cameraBoneName).transform.SetParent(epicIntro.transform, false);
        TestSetup.Set(camera, "m_epicIntroPrefab", epicIntro);
        cameraObject.SetActive(true);
        HumanGamePlayer hero = HeroScaffold.Hero<HumanGamePlayer>();
        hero.transform.position = new Vector3(4f, 0f, -2f);

        // As the dungeon's entities start: the camera follows the hero once it exists.
        camera.Initialize(hero.gameObject);

        // The quest's data asks for the epic boss intro: its animation waits, hidden, under the game.
        Assert.True(GameDataBoot.GlobalData.CurrentLevelDesc.GetQuestData().EpicBossIntro);
        Assert.False(Assert.Single(game.GetComponentsInChildren<BossIntroEpicHolder>(true)).gameObject.activeSelf);
        var offset = new Vector3(9.5f, 12.6f, 8.7f);
        Assert.Equal(hero.transform.position + offset, cameraObject.transform.position);
        hero.transform.position += new Vector3(3f, 0f, 0f);
        PlayerLoop.Run(90);
        Assert.True(Vector3.Distance(hero.transform.position + offset, cameraObject.transform.position) < 0.1f,
            "the camera is at " + cameraObject.transform.position);
    }

    /// <summary>
    /// A player past the first dungeon boots into the Menu scene, which the engine builds as it loads;
    /// nothing on the way logs an exception.
    /// </summary>
    internal static MightyMenuSystem BootToTheMenu(System.Action<MightyPlayerProfile> beforeSave = null, int frames = 90)
    {
        TestSetup.FreshPlayer();
        Boot(5);
        SingletonMonoBehaviour<MightyTutorialManager>.Instance.CompleteTutorial(TutorialPrimary.FirstDungeon);
        beforeSave?.Invoke(GlobalData.PlayerProfile);
        SingletonMonoBehaviour<SaveManager>.Instance.Save(GlobalData.PlayerProfile, true);
        PlayerLoop.Reset();
        MenuScene.BuildWhenLoaded();
        var exceptions = new List<string>();
        Application.LogCallback collect = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
        Application.logMessageReceived += collect;
        try { Boot(frames); }
        finally { Application.logMessageReceived -= collect; }
        Assert.Empty(exceptions);
        Assert.Equal((int)ScenesIndex.Menu, SceneManager.GetActiveScene().buildIndex);
        return MightyMenuSystem.Instance;
    }

    [Fact]
    public void TheMenuStartsOpensTheFirstCastleShowsTheDefaultPetAndListsTheDailyCastle()
    {
        MightyMenuSystem menu = BootToTheMenu();

        // The start ran to its end: its pages made their cards and entries, the stash button its marker.
        Assert.Equal(150, menu.StashMenu.GetComponentsInChildren<MightyCard>(true).Length);
        Assert.Equal(menu.DailyQuestMenu.DailySection.NbInstances, menu.DailyQuestMenu.DailySection.QuestEntries.Count);
        Assert.NotNull(TestSetup.Get<GameObject>(TestSetup.Get<Button>(menu, "m_stashButton").GetComponent<StashButton>(), "m_betterMarker"));

        // The first castle and its first quest are opened and saved at once.
        var saved = new MightyPlayerProfile();
        Assert.True(SingletonMonoBehaviour<SaveManager>.Instance.loadSavable(saved));
        Assert.True(saved.IsStoryQuestUnlocked("Castle_01", StoryCastleDifficulty.NORMAL, 0));
        // The default profile's pet stands on its spot, in its visual.
        Assert.NotNull(menu.Pet);
        Assert.Equal("Pet_01_Visual(Clone)", menu.Pet.transform.GetChild(0).name);
        // The daily castle has its button on the events map.
        var dailyCastles = TestSetup.Get<List<MenuDailyLimitedCastleButton>>(menu.MenuTimeLimitedEvent.MenuDailyLimitedCastle, "m_menuCastles");
        Assert.Equal("DailyCastle_01", Assert.Single(dailyCastles).TimeLimitedEvent.CastleData.CastleId);
    }

    [Fact]
    public void PlayInTheQuestBriefingSpendsTheQuestsEnergyAndLoadsItsDungeon()
    {
        MightyMenuSystem menu = BootToTheMenu();
        EnergyManager energy = GlobalData.PlayerProfile.Energy;
        int before = energy.CurrentEnergy;
        CastleData castle = GlobalData.StoryData.GetCastle(0);
        // As the quest menu opens the briefing of the castle's first quest.
        var briefing = TestSetup.Get<GameObject>(menu, "m_menuQuestBriefingInstance").GetComponentInParent<MenuStoryQuestBriefing>();
        briefing.Initialize();
        briefing.Refresh(castle, 0, StoryCastleDifficulty.NORMAL);

        briefing.PlayButton.onClick.Invoke();
        PlayerLoop.Run(90);

        Assert.Equal(before - castle.GetQuest(0).GetEnergyCost(StoryCastleDifficulty.NORMAL), energy.CurrentEnergy);
        Assert.Equal((int)ScenesIndex.Loading, SceneManager.GetActiveScene().buildIndex);
        LevelDescriptionData level = GlobalData.CurrentLevelDesc;
        Assert.Equal("Castle_01", level.CastleID);
        Assert.Equal(GameModes.Story, level.GameMode);
        Assert.Equal(0, level.QuestIndex);
        // The Loading scene then loads the quest's preset variation, as it does before the dungeon.
        string preset = level.GetQuestData().PresetVariationInfoGUID;
        IEnumerator load = MightyAssetBundleManager.Instance.LoadPresetVariation(preset, null, null, null, null);
        while (load.MoveNext()) { }
        Assert.Equal(preset, MightyAssetBundleManager.Instance.GetPresetVariation(preset).Guid);
    }

    [Fact]
    public void AQueuedRewardPackOpensInTheMenuIntoTheStashLeavesTheQueueAndIsSaved()
    {
        uint soft = 0, fire = 0;
        int stashed = 0;
        // A gacha pack queued before the menu boots: the menu's start opens it, the opening runs its shots.
        MightyMenuSystem menu = BootToTheMenu(profile =>
        {
            var pack = new GachaRewardPack();
            pack.Initialize("RewardSource_Gacha");
            pack.GatherDrop(Drop.GetDrop("Gear_OneHandSword_SR_3_QU_1_Fire", 1));
            pack.GatherDrop(Drop.GetDrop("Materials_A_1_Fire", 2));
            pack.GatherDrop(Drop.GetDrop("SC", 100));
            profile.RewardPacks.Add(pack);
            soft = profile.Resources.SoftCurrency;
            fire = profile.Resources.Materials[(int)MaterialType.A_1, (int)MaterialElement.Fire];
            stashed = profile.Stash.StashedGear.Count;
        }, 360);

        Assert.Equal(3, MightyDropOpening.Instance.MightyCardButtons.Count);
        Assert.All(MightyDropOpening.Instance.MightyCardButtons, card => Assert.Equal(CardType.Full, card.CardType));
        var saved = new MightyPlayerProfile();
        Assert.True(SingletonMonoBehaviour<SaveManager>.Instance.loadSavable(saved));
        foreach (MightyPlayerProfile profile in new[] { GlobalData.PlayerProfile, saved })
        {
            Assert.Empty(profile.RewardPacks);
            Gear sword = Assert.Single(profile.Stash.StashedGear.GetRange(stashed, profile.Stash.StashedGear.Count - stashed));
            Assert.Equal(GearType.OneHandSword, sword.EquipmentType);
            Assert.Equal(GearElement.Fire, sword.Element);
            Assert.Equal(fire + 2, profile.Resources.Materials[(int)MaterialType.A_1, (int)MaterialElement.Fire]);
            Assert.Equal(soft + 100, profile.Resources.SoftCurrency);
        }
    }
}
