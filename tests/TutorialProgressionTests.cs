/*
 * Tests MightyPlayerTutorialProgression: the next primary tutorial follows the enum order and
 * stops at Count, completions are kept per tutorial, disallowed tutorials read as complete, and an
 * older save layout is converted.
 */
using WelroLor;
using Xunit;

[Collection("GameData")]
public class TutorialProgressionTests
{
    [Fact]
    public void CompletingTheNextPrimaryTutorialMovesOnToTheFollowingOneUntilAllAreDone()
    {
        TestSetup.FreshPlayer();
        MightyPlayerTutorialProgression progression = GameDataBoot.GlobalData.PlayerProfile.TutorialProgression;
        Assert.Equal(TutorialPrimary.FirstDungeon, progression.GetNextPrimaryTutorial());

        progression.CompleteTutorial(TutorialPrimary.FirstDungeon);
        Assert.Equal(TutorialPrimary.FirstDungeonRewards, progression.GetNextPrimaryTutorial());

        // Each pass completes whatever comes next, so the loop covers every primary tutorial from
        // FirstDungeonRewards to the last one before Count.
        for (var t = TutorialPrimary.FirstDungeonRewards; t < TutorialPrimary.Count; t++)
        {
            Assert.False(progression.IsPrimaryTutorialCompleted());
            progression.CompleteTutorial(progression.GetNextPrimaryTutorial());
        }
        Assert.True(progression.IsPrimaryTutorialCompleted());
        Assert.Equal(TutorialPrimary.Count, progression.GetNextPrimaryTutorial());
        // Completing the primaries leaves the secondary ones open.
        Assert.False(progression.AreSecondaryTutorialsCompleted());
    }

    [Fact]
    public void OrderGapsDisallowedTutorialsAndTheOldSaveLayout()
    {
        TestSetup.FreshPlayer();
        var progression = new MightyPlayerTutorialProgression();

        // A later tutorial done out of order does not skip an earlier one.
        progression.CompleteTutorial(TutorialPrimary.DungeonSelection);
        // The next primary tutorial is the first one not completed, so having DungeonSelection
        // done does not move it.
        Assert.Equal(TutorialPrimary.FirstDungeon, progression.GetNextPrimaryTutorial());
        Assert.True(progression.IsTutorialCompleted(TutorialPrimary.DungeonSelection));

        // Disallowed tutorials all read as done.
        progression.m_areTutorialsAllowed = false;
        Assert.True(progression.IsPrimaryTutorialCompleted());
        Assert.True(progression.AreSecondaryTutorialsCompleted());
        progression.m_areTutorialsAllowed = true;
        progression.CompleteTutorial(TutorialSecondary.ShortcutEquip);
        // Completing ShortcutEquip alone completes the secondaries.
        Assert.True(progression.AreSecondaryTutorialsCompleted());

        // The first layout had ShortcutEquip among six primary tutorials: it moves to the secondary list.
        var save = new PlayerProfileData { m_tutorialProgression = new MightyPlayerTutorialProgression() };
        save.m_tutorialProgression.m_primaryTutorialCompletions = new[] { true, true, false, true, true, false };
        save.m_tutorialProgression.m_secondaryTutorialCompletions = new bool[3];
        // The conversion drops one true entry from the six primary flags and rebuilds the
        // secondary flags from three entries to one, holding true.
        progression.ConvertSaveTo_0_4_1_RC7_Tutorial_1(save);
        Assert.Equal(new[] { true, true, false, true, false }, save.m_tutorialProgression.m_primaryTutorialCompletions);
        Assert.Equal(new[] { true }, save.m_tutorialProgression.m_secondaryTutorialCompletions);
    }
}
