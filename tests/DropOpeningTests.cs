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
}
