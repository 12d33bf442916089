using System.Linq;
using Rendavio;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelroLor;
using Xunit;

/// <summary>
/// A story quest played from the Menu: the Loading scene and the dungeon's game scene built as the engine
/// loads them, the quest's shipped dungeon, the hero's touches, its weapon's attacks and the goblins of the
/// dungeon's spawners.
/// </summary>
[Collection("Engine")]
public class DungeonRunTests : System.IDisposable
{
    public DungeonRunTests() { GameScene.BuildWhenLoaded(); }

    public void Dispose() { GameScene.Stop(); }

    static MightyGlobalData GlobalData { get { return SingletonMonoBehaviour<MightyGlobalData>.Instance; } }

    static WelroLorStates ModeState(MightyBaseGame game)
    {
        return TestSetup.Get<WelroLorStates>(TestSetup.Get<WelroLorModeLogic>(game, "m_gameModeFSM"), "m_CurrentStateIndex");
    }

    /// <summary>Play on the first castle's first quest in the Menu's briefing; runs frames until the game scene has started.</summary>
    internal static MightyBaseGame PlayTheFirstQuest(MightyMenuSystem menu)
    {
        var briefing = TestSetup.Get<GameObject>(menu, "m_menuQuestBriefingInstance").GetComponentInParent<MenuStoryQuestBriefing>();
        briefing.Initialize();
        briefing.Refresh(GlobalData.StoryData.GetCastle(0), 0, StoryCastleDifficulty.NORMAL);
        briefing.PlayButton.onClick.Invoke();
        for (int frame = 0; frame < 300 && !(MightyBaseGame.IsCreated() && MightyBaseGame.Instance.IsManualStartDone); frame++)
            PlayerLoop.RunFrame();
        Assert.Equal((int)ScenesIndex.Game_Story, SceneManager.GetActiveScene().buildIndex);
        return MightyBaseGame.Instance;
    }

    internal static void RunUntil(System.Func<bool> done, int frames = 900)
    {
        for (int frame = 0; frame < frames && !done(); frame++)
            PlayerLoop.RunFrame();
        Assert.True(done());
    }

    /// <summary>Runs the steps and asserts that the game logged no exception meanwhile.</summary>
    internal static void WithoutExceptions(System.Action steps)
    {
        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback collect = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
        Application.logMessageReceived += collect;
        try { steps(); }
        finally { Application.logMessageReceived -= collect; }
        Assert.Empty(exceptions);
    }

    static Vector2 ScreenCentre { get { return new Vector2(Screen.width / 2f, Screen.height / 2f); } }

    /// <summary>
    /// The player's finger: pressed on the screen, dragged toward the target as the camera shows it and held
    /// until done; while the game holds the controls (an intro) it is lifted, then pressed again.
    /// </summary>
    static void Drag(HumanGamePlayer hero, System.Func<Vector3> target, System.Func<bool> done)
    {
        Camera camera = Camera.main;
        bool pressed = false;
        Vector2 drag = Vector2.zero;
        for (int frame = 0; frame < 900 && !done(); frame++)
        {
            if (ControlManager.Instance.Lock)
                pressed = false;
            else if (!pressed)
            {
                Input.FeedTouch(0, ScreenCentre, TouchPhase.Began);
                pressed = true;
            }
            else
            {
                Vector3 from = camera.WorldToScreenPoint(hero.transform.position), to = camera.WorldToScreenPoint(target());
                drag = new Vector2(to.x - from.x, to.y - from.y).normalized * 100f;
                Input.FeedTouch(0, ScreenCentre + drag, TouchPhase.Moved);
            }
            PlayerLoop.RunFrame();
        }
        Input.FeedTouch(0, ScreenCentre + drag, TouchPhase.Ended);
        PlayerLoop.RunFrame();
    }

    /// <summary>Drags the hero until it is near the target, steering through the doors between its room and the
    /// target's as a player does: onto each room's exit, then a tile on through its door.</summary>
    static void WalkTo(HumanGamePlayer hero, Transform target, float distance)
    {
        MightyFloor floor = MightyBaseGame.Instance.CurrentLevel.CurrentFloor;
        for (int room = floor.GetRoomIndexUnder(hero.transform.position); room < floor.GetRoomIndexUnder(target.position); room++)
        {
            Transform exit = floor.Rooms[room].RoomExit.transform;
            foreach (Vector3 door in new[] { exit.position, exit.position + exit.forward * floor.Preset.GetTileSize().x })
                Drag(hero, () => door, () => Vector3.Distance(hero.transform.position, door) <= 0.5f);
        }
        Drag(hero, () => target.position, () => Vector3.Distance(hero.transform.position, target.position) <= distance);
        Assert.InRange(Vector3.Distance(hero.transform.position, target.position), 0f, distance);
    }

    /// <summary>A tap on the screen, then the frames of a blow.</summary>
    static void Tap()
    {
        Input.FeedTouch(0, ScreenCentre, TouchPhase.Began);
        PlayerLoop.RunFrame();
        Input.FeedTouch(0, ScreenCentre, TouchPhase.Ended);
        PlayerLoop.RunFrame();
    }

    /// <summary>Taps until the goblin dies; the hero's first tap swings its sword and the blow lands.</summary>
    static void Slay(HumanGamePlayer hero, Enemy goblin)
    {
        float health = goblin.CurrentStats.HP;
        Tap();
        Assert.Same(hero.Attacks[0], TestSetup.Get<MightyCharacterAction>(hero, "m_currentAction"));
        PlayerLoop.Run(30);
        Assert.True(goblin.CurrentStats.HP < health);
        for (int blow = 0; blow < 20 && goblin.IsAlive(); blow++)
        {
            Tap();
            PlayerLoop.Run(30);
        }
        Assert.False(goblin.IsAlive());
    }

    [Fact]
    public void AStoryQuestOpensInItsShippedDungeonAndOnceTheHeroHasSpawnedTheModePlaysWithTheControlsUnlocked()
    {
        MightyBaseGame game = PlayTheFirstQuest(StoryDataTests.BootToTheMenu());

        // The level is the quest's dungeon: its floor's rooms, a goblin from each of its two spawners.
        QuestData quest = GlobalData.CurrentLevelDesc.GetQuestData();
        DungeonInfo dungeon = game.CurrentLevel.Dungeon;
        Assert.Equal(quest.DungeonInfoGUID, dungeon.Guid);
        Assert.Equal(dungeon.Floors[0].Rooms.Select(r => r.Room.Name), game.CurrentLevel.CurrentFloor.Rooms.Select(r => r.name));
        Assert.NotNull(WelroLorEntitiesManager.Instance.PetCharacter);
        Assert.Equal(WelroLorStates.Pause, ModeState(game));
        Assert.True(ControlManager.Instance.Lock);

        PlayerLoop.Run(150);

        Assert.Equal(2, Object.FindObjectsOfType<Enemy>().Length);
        Assert.Equal(WelroLorStates.Gameplay, ModeState(game));
        Assert.False(ControlManager.Instance.Lock);
    }

    [Fact]
    public void AWaveOfTwoGoblinsSpawnsBothAtItsSpawnerInTheLastRoom()
    {
        MightyMenuSystem menu = StoryDataTests.BootToTheMenu();
        QuestData quest = GlobalData.StoryData.GetCastle(0).GetQuest(0);
        var dungeon = (DungeonInfo)MightyAssetDatabase.GetAsset(quest.DungeonInfoGUID, MightyAssetDatabase.c_objectResourcePath);
        // The last room's spawner, given a wave of two goblins: both appear at the spawner, none where the pool left it.
        SpawnerWaveInfo.ElementFactory lastRoomGoblins = dungeon.SpawnersNEW.GetFloor(0).GetRoomSpawners(2)[0].GetWaveFactoryElement(0, 0);
        lastRoomGoblins.Count = 2;
        try
        {
            MightyBaseGame game = PlayTheFirstQuest(menu);
            Assert.Same(dungeon, game.CurrentLevel.Dungeon);
            RunUntil(() => Object.FindObjectsOfType<Enemy>().Length == 3, 150);
            MightyFloor floor = game.CurrentLevel.CurrentFloor;
            Assert.Equal(new[] { 1, 2, 2 }, Object.FindObjectsOfType<Enemy>().Select(g => floor.GetRoomIndexUnder(g.transform.position)).OrderBy(r => r));
        }
        finally { lastRoomGoblins.Count = 1; }
    }

    [Fact]
    public void ASwipeInTheDungeonRollsTheHeroThroughItsShippedRollAction()
    {
        PlayTheFirstQuest(StoryDataTests.BootToTheMenu());
        RunUntil(() => !ControlManager.Instance.Lock);
        HumanGamePlayer hero = WelroLorEntitiesManager.Instance.HumanPlayer;
        Vector3 from = hero.transform.position;
        Transform hall = Object.FindObjectsOfType<Enemy>().OrderBy(g => g.transform.position.x).First().transform;
        Vector3 toward = Camera.main.WorldToScreenPoint(hall.position) - Camera.main.WorldToScreenPoint(from);

        // A quick flick on the screen toward the hall.
        foreach (var (length, phase) in new[] { (0f, TouchPhase.Began), (200f, TouchPhase.Moved), (400f, TouchPhase.Ended) })
        {
            Input.FeedTouch(0, ScreenCentre + new Vector2(toward.x, toward.y).normalized * length, phase);
            PlayerLoop.RunFrame();
        }
        Assert.Same(hero.RollAction, TestSetup.Get<MightyCharacterAction>(hero, "m_currentAction"));
        // The roll state reports its time to the action (its effect's VFX data too) while the hero moves.
        PlayerLoop.Run(30);
        Assert.True(Vector3.Distance(from, hero.transform.position) > 2f);
    }

    [Fact]
    public void ATapWhoseFingerSlipsAFewPixelsSwingsTheSwordWithoutRolling()
    {
        PlayTheFirstQuest(StoryDataTests.BootToTheMenu());
        RunUntil(() => !ControlManager.Instance.Lock);
        HumanGamePlayer hero = WelroLorEntitiesManager.Instance.HumanPlayer;

        // A quick tap lifted a frame later 30 pixels aside, inside the dead zone that makes a drag a move.
        Input.FeedTouch(0, ScreenCentre, TouchPhase.Began);
        PlayerLoop.RunFrame();
        Input.FeedTouch(0, ScreenCentre + new Vector2(30f, 0f), TouchPhase.Ended);
        PlayerLoop.RunFrame();
        Assert.Same(hero.Attacks[0], TestSetup.Get<MightyCharacterAction>(hero, "m_currentAction"));
    }

    [Fact]
    public void TheHeroDraggedBackPastTheTeleporterItSpawnedOnIsStoppedByTheRoomsWallsEvenHeldInACornerAndStillWalksThroughItsDoor()
    {
        MightyBaseGame game = PlayTheFirstQuest(StoryDataTests.BootToTheMenu());
        RunUntil(() => !ControlManager.Instance.Lock);
        HumanGamePlayer hero = WelroLorEntitiesManager.Instance.HumanPlayer;
        Transform hall = Object.FindObjectsOfType<Enemy>().OrderBy(g => g.transform.position.x).First().transform;
        Vector3 back = (hero.transform.position - hall.position).normalized;
        Vector3 behind = hero.transform.position + back * 10f, corner = behind + new Vector3(-back.z, 0f, back.x) * 10f;
        WithoutExceptions(() =>
        {
            int frames = 0;
            Drag(hero, () => behind, () => ++frames > 90);
            Assert.Equal(0, game.CurrentLevel.CurrentFloor.GetRoomIndexUnder(hero.transform.position));
            // Held against the back wall and slid along it into a corner for ten seconds.
            frames = 0;
            Drag(hero, () => corner, () => ++frames > 300);
            Assert.Equal(0, game.CurrentLevel.CurrentFloor.GetRoomIndexUnder(hero.transform.position));
            WalkTo(hero, hall, 3f);
            Assert.Equal(1, game.CurrentLevel.CurrentFloor.GetRoomIndexUnder(hero.transform.position));
        });
    }

    [Fact]
    public void TheAffixCheatsGearWornByTheHeroPlugsItsAffixAndAKillFillsTheNextSkillsCooldown()
    {
        PlayTheFirstQuest(StoryDataTests.BootToTheMenu(profile =>
        {
            SROptions.Current.AddAffixesStuffToStash();
            profile.Stash.EquipStuff(profile.Stash.StashedGear.Last(g => g.EquipmentType == GearType.Helmet));
        }));
        RunUntil(() => !ControlManager.Instance.Lock);
        HumanGamePlayer hero = WelroLorEntitiesManager.Instance.HumanPlayer;
        Enemy goblin = Object.FindObjectsOfType<Enemy>().OrderBy(g => g.transform.position.x).First();
        Assert.False(hero.CharacterConsumableEventsComponent.AnyConsumableEventData(CharacterConsumableEventType.StartActionCooldown));

        WalkTo(hero, goblin.transform, 3f);
        Slay(hero, goblin);

        Assert.True(hero.CharacterConsumableEventsComponent.AnyConsumableEventData(CharacterConsumableEventType.StartActionCooldown));
    }

    [Fact]
    public void FromTheMenuTheFirstQuestIsPlayedThroughItsDungeonToTheLevelCompleteScreenAndItsRewardsAreSaved()
    {
        MightyMenuSystem menu = StoryDataTests.BootToTheMenu(profile =>
        {
            for (TutorialPrimary tutorial = TutorialPrimary.FirstDungeonRewards; tutorial < TutorialPrimary.Count; tutorial++)
                SingletonMonoBehaviour<MightyTutorialManager>.Instance.CompleteTutorial(tutorial);
        });
        MightyPlayerProfile player = GlobalData.PlayerProfile;
        uint experience = player.Experience.CurrentExperience, soft = player.Resources.SoftCurrency, hard = player.Resources.HardCurrency;
        int stashed = player.Stash.StashedGear.Count;
        var kills = (Kill_X_Enemies)GlobalData.ProgressionMonitor.CurrentDailyQuests[0];
        WithoutExceptions(() =>
        {
            MightyBaseGame game = PlayTheFirstQuest(menu);
            RunUntil(() => !ControlManager.Instance.Lock);
            HumanGamePlayer hero = WelroLorEntitiesManager.Instance.HumanPlayer;
            RewardPack run = WelroLorSystem.Instance.RewardPack;

            // The hall's goblin, then the last room's (walking into that room plays the boss intro first): each
            // dies through its brain, leaves its loot for the pet to gather into the run's pack and counts as a kill.
            Enemy[] goblins = Object.FindObjectsOfType<Enemy>().OrderBy(g => g.transform.position.x).ToArray();
            for (int i = 0; i < goblins.Length; i++)
            {
                uint coins = run.Resources.SoftCurrency;
                WalkTo(hero, goblins[i].transform, 3f);
                // The goblin's brain takes the hero as its target, closes in and its blow lands.
                float health = hero.CurrentStats.HP;
                RunUntil(() => hero.CurrentStats.HP < health, 300);
                Assert.Same(hero.GetTargetable(), goblins[i].TargetComponent.AITarget);
                Slay(hero, goblins[i]);
                RunUntil(() => !goblins[i].gameObject.activeInHierarchy && run.Resources.SoftCurrency > coins);
                Assert.Equal(i + 1, kills.CurrentValue);
            }

            // The last room is cleared: the level completes, and its end goes back to the Menu with the run's pack.
            RunUntil(() => ModeState(game) == WelroLorStates.PrepareEndGame, 300);
            RunUntil(() => SceneManager.GetActiveScene().buildIndex == (int)ScenesIndex.Menu);
            RewardPack pack = Assert.Single(player.RewardPacks);
            Assert.True(pack.Experience > 0 && pack.Resources.SoftCurrency > 0);
            Assert.NotEmpty(pack.GearDrops);
            experience += pack.Experience;
            soft += pack.Resources.SoftCurrency;
            hard += pack.Resources.HardCurrency;
            stashed += pack.GearDrops.Count;

            // The level-complete screen opens the pack, counts its rewards up and waits for Next.
            LevelCompleteUI levelComplete = MightyMenuSystem.Instance.LevelCompleteUI;
            RunUntil(() => levelComplete.gameObject.activeSelf);
            PlayerLoop.Run(300);
            TestSetup.Get<UnityEngine.UI.Button>(levelComplete, "m_nextButton").onClick.Invoke();
            PlayerLoop.Run(360);

            var saved = new MightyPlayerProfile();
            Assert.True(SingletonMonoBehaviour<SaveManager>.Instance.loadSavable(saved));
            Assert.Empty(saved.RewardPacks);
            Assert.Equal(experience, saved.Experience.CurrentExperience);
            Assert.Equal(soft, saved.Resources.SoftCurrency);
            Assert.Equal(hard, saved.Resources.HardCurrency);
            Assert.Equal(stashed, saved.Stash.StashedGear.Count);
        });
    }
}
