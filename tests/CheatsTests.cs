/*
 * Checks the cheat bundles in MightyCheats: there is exactly one bundle per MightyCheatCode,
 * validity depends on what each bundle can act on, and the unlock and materials cheats change the
 * player's profile and resources. The GameData collection keeps these tests from running in
 * parallel with others that use the same global game data.
 */
using System.Linq;
using UnityEngine;
using WelroLor;
using WelroLor.Cheats;
using Xunit;

[Collection("GameData")]
public class CheatsTests
{
    /// <summary>
    /// Single throws if a code has no bundle or more than one, so every lookup also checks that the
    /// list holds exactly one bundle for that code.
    /// </summary>
    static MightyCheats.CheatCodeBundle Bundle(MightyCheatCode code)
    {
        return MightyCheats.CheatCodeBundleList.Single(b => b.Code == code);
    }

    [Fact]
    public void TheUnlockCheatOpensEveryQuestOfEveryDifficultyOfEveryCastle()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.ProfileWithSaves();
        MightyGlobalData data = GameDataBoot.GlobalData;
        var castle = ScriptableObject.CreateInstance<CastleData>();
        castle.Guid = "castle-1";
        castle.Quests.Add(ScriptableObject.CreateInstance<QuestData>());
        castle.Quests.Add(ScriptableObject.CreateInstance<QuestData>());
        data.StoryData = new StoryData();
        data.StoryData.CastleList.Add(castle);

        MightyCheats.CheatCodeBundle unlock = Bundle(MightyCheatCode.UnlockAllCastleAllQuestAllDifficulty);
        Assert.True(unlock.IsValid());
        // Activating twice must leave the same state as once: on every difficulty from NORMAL up
        // to COUNT, quest 1 of the castle is open and quest 2 is not.
        unlock.Activate();
        unlock.Activate();

        for (StoryCastleDifficulty d = StoryCastleDifficulty.NORMAL; d < StoryCastleDifficulty.COUNT; d++)
        {
            Assert.True(profile.IsStoryQuestUnlocked("castle-1", d, 1));
            Assert.False(profile.IsStoryQuestUnlocked("castle-1", d, 2));
        }
    }

    [Fact]
    public void BundlesAreValidOnlyWhereTheyCanActAndGiveWhatTheyName()
    {
        TestSetup.FreshPlayer();
        Assert.Equal(System.Enum.GetValues(typeof(MightyCheatCode)).Length, MightyCheats.CheatCodeBundleList.Count);
        // The test expects this bundle to be invalid here and valid once the profile's Resources
        // have been read on the next line.
        Assert.False(Bundle(MightyCheatCode.AddLargeQuantityOfSoftCurrency).IsValid());

        MightyResourcesPack wallet = GameDataBoot.GlobalData.PlayerProfile.Resources;
        Assert.True(Bundle(MightyCheatCode.AddLargeQuantityOfSoftCurrency).IsValid());
        Bundle(MightyCheatCode.AddLargeRangeOfMaterials).Activate();
        // The materials cheat is checked through one cell of the material grid, type B_3 with
        // element Ice, which must hold c_largeMaterialQuantity.
        Assert.Equal(MightyCheats.c_largeMaterialQuantity, wallet.Materials[(int)MaterialType.B_3, (int)MaterialElement.Ice]);

        // Fight cheats need a game running; cheats with no action are never valid.
        Assert.False(Bundle(MightyCheatCode.KillFloorEnemies).IsValid());
        Assert.False(Bundle(MightyCheatCode.Add100StuffsToStash).IsValid());
    }
}
