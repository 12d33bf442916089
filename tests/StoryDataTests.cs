using Example;
using Rendavio;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelroLor;
using Xunit;

/// <summary>
/// The shipped story data through the start: the castles and quests the asset database names, the
/// default profile of scene 0, the daily quests and the daily castle.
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
}
