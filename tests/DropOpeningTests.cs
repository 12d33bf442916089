using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

/// <summary>Chests and reward packs opened in the running Menu scene, through to the opening's end.</summary>
[Collection("Engine")]
public class DropOpeningTests
{
    static MightyGlobalData GlobalData { get { return SingletonMonoBehaviour<MightyGlobalData>.Instance; } }

    [Fact]
    public void AChestBoughtInTheShopAfterAnEarlierOpeningOpensThroughToItsEndAndIsSaved()
    {
        int stashed = 0;
        // A player past the tutorials, with gems and a pack the menu's start opens.
        MightyMenuSystem menu = StoryDataTests.BootToTheMenu(profile =>
        {
            for (TutorialPrimary tutorial = TutorialPrimary.FirstDungeonRewards; tutorial < TutorialPrimary.Count; tutorial++)
                SingletonMonoBehaviour<MightyTutorialManager>.Instance.CompleteTutorial(tutorial);
            profile.Resources.AddCurrency(MightyCurrencyType.Hard, 50);
            var pack = new GachaRewardPack();
            pack.Initialize("RewardSource_Gacha");
            pack.GatherDrop(Drop.GetDrop("Gear_OneHandSword_SR_3_QU_1_Fire", 1));
            pack.GatherDrop(Drop.GetDrop("SC", 100));
            profile.RewardPacks.Add(pack);
            stashed = profile.Stash.StashedGear.Count + 1;
        }, 360);
        Assert.Empty(GlobalData.PlayerProfile.RewardPacks);

        // The player goes to the shop, picks the chest and buys it; it opens at once.
        menu.FooterButtonReferences.ShopButton.onClick.Invoke();
        PlayerLoop.Run(45);
        menu.MenuShop.GetComponentInChildren<GUISmallPack>().m_button.onClick.Invoke();
        menu.MenuShop.PurchaseInfoPopup.Button1.onClick.Invoke();
        PlayerLoop.Run(360);

        var saved = new MightyPlayerProfile();
        Assert.True(SingletonMonoBehaviour<SaveManager>.Instance.loadSavable(saved));
        foreach (MightyPlayerProfile profile in new[] { GlobalData.PlayerProfile, saved })
        {
            Assert.Empty(profile.RewardPacks);
            Assert.Equal(0u, profile.Resources.HardCurrency);
            Assert.Single(profile.Stash.StashedGear.GetRange(stashed, profile.Stash.StashedGear.Count - stashed));
        }
        Assert.All(MightyDropOpening.Instance.MightyCardButtons, card => Assert.Equal(CardType.Full, card.CardType));
    }

    [Fact]
    public void ADungeonsRewardPackOpensThroughTheLevelCompleteScreenIntoTheSavedProfile()
    {
        MightyMenuSystem menu = StoryDataTests.BootToTheMenu(profile =>
        {
            for (TutorialPrimary tutorial = TutorialPrimary.FirstDungeonRewards; tutorial < TutorialPrimary.Count; tutorial++)
                SingletonMonoBehaviour<MightyTutorialManager>.Instance.CompleteTutorial(tutorial);
        });
        MightyPlayerProfile player = GlobalData.PlayerProfile;
        uint experience = player.Experience.CurrentExperience, soft = player.Resources.SoftCurrency, hard = player.Resources.HardCurrency;
        int stashed = player.Stash.StashedGear.Count;
        // The player plays the first castle's first quest.
        var briefing = TestSetup.Get<GameObject>(menu, "m_menuQuestBriefingInstance").GetComponentInParent<MenuStoryQuestBriefing>();
        briefing.Initialize();
        briefing.Refresh(GlobalData.StoryData.GetCastle(0), 0, StoryCastleDifficulty.NORMAL);
        briefing.PlayButton.onClick.Invoke();
        PlayerLoop.Run(90);

        // As the dungeon's end does (MightyBaseGame.OnGameComplete): the run's pack, from the dungeon's reward
        // source, queued with a fresh seed and saved, then back to the menu.
        var pack = new StoryRewardPack();
        pack.Initialize("RewardSource_Dungeon");
        pack.GatherDrop(Drop.GetDrop("Gear_OneHandSword_SR_2_QU_2_Neutral", 1));
        pack.GatherDrop(Drop.GetDrop("SC", 120));
        pack.GatherDrop(Drop.GetDrop("HC", 5));
        pack.GatherDrop(Drop.GetDrop("XP", 40));
        pack.RngSeed = MightyGlobals.GenerateRngSeed();
        player.RewardPacks.Add(pack);
        SingletonMonoBehaviour<SaveManager>.Instance.Save(player, true);
        MainProcess.Instance.StartTransitionGameplayToMenu();

        // The Menu opens the pack: its level-complete screen counts the rewards up, then waits for Next.
        PlayerLoop.Run(300);
        LevelCompleteUI levelComplete = MightyMenuSystem.Instance.LevelCompleteUI;
        Assert.True(levelComplete.gameObject.activeSelf);
        TestSetup.Get<UnityEngine.UI.Button>(levelComplete, "m_nextButton").onClick.Invoke();
        PlayerLoop.Run(360);

        var saved = new MightyPlayerProfile();
        Assert.True(SingletonMonoBehaviour<SaveManager>.Instance.loadSavable(saved));
        Assert.Empty(saved.RewardPacks);
        Assert.Equal(experience + 40, saved.Experience.CurrentExperience);
        Assert.Equal(soft + 120, saved.Resources.SoftCurrency);
        Assert.Equal(hard + 5, saved.Resources.HardCurrency);
        Assert.Equal(GearType.OneHandSword, Assert.Single(saved.Stash.StashedGear.GetRange(stashed, saved.Stash.StashedGear.Count - stashed)).EquipmentType);
    }
}
