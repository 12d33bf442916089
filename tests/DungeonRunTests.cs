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
    static MightyBaseGame PlayTheFirstQuest(MightyMenuSystem menu)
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
}
