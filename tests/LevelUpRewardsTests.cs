/*
 * Tests how the level-up manager turns a table of per-level rewards into skill and game-mode
 * unlock levels, reward previews and granted currencies. Most tests build that table in code
 * through Asset(), and the first test loads the shipped one. The last test drives the level-up
 * popup in a booted menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, and these share the global player profile
/// that FreshPlayer resets.
/// </summary>
[Collection("GameData")]
public class LevelUpRewardsTests
{
    /// <summary>
    /// Holds the skill that Asset() puts at level 2, so tests can compare the previewed skills with
    /// it; each call to Asset() replaces it.
    /// </summary>
    static SkillData s_skill;

    // The asset as the engine loads it: its serializable form set, then OnAfterDeserialize.
    static MightyLevelUpsData Asset()
    {
        // The tests read list positions as levels: 0 is null, 1 has no rewards, 2 has two
        // soft-currency rewards and a skill, and 3 unlocks the Rift mode.
        s_skill = ScriptableObject.CreateInstance<SkillData>();
        var form = new MightyLevelUpsDataSerializable();
        form.LevelUps.Add(null);
        form.LevelUps.Add(new MightyLevelUpDataSerializable());
        var level2 = new MightyLevelUpDataSerializable();
        level2.CurrencyRewardsData.Add(new MightyCurrencyRewardData { CurrencyType = MightyCurrencyType.Soft, CurrencyQuantity = 50 });
        level2.CurrencyRewardsData.Add(new MightyCurrencyRewardData { CurrencyType = MightyCurrencyType.Soft, CurrencyQuantity = 25 });
        level2.SkillRewardsData.Add(new MightySkillRewardData { SkillData = s_skill });
        form.LevelUps.Add(level2);
        var level3 = new MightyLevelUpDataSerializable();
        level3.GameModeRewardsData.Add(new WelroLorModeRewardData { GameModeId = GameModeId.Rift });
        form.LevelUps.Add(level3);

        var asset = ScriptableObject.CreateInstance<MightyLevelUpsData>();
        // The private serializable form is set first, because OnAfterDeserialize builds the
        // asset's runtime data from it, as on an engine load.
        TestSetup.Set(asset, "m_serializable", form);
        asset.OnAfterDeserialize();
        return asset;
    }

    [Fact]
    public void TheShippedLevelUpsUnlockASkillAtEachSlotsLevelThenModesAndCurrencies()
    {
        TestSetup.FreshPlayer();
        // SaveLevelUpRewards saves the profile, so these tests need a SaveManager first; the third
        // test never saves and creates none.
        new GameObject("SaveManager").AddComponent<Rendavio.SaveManager>();
        var manager = new MightyLevelUpManager(Resources.Load<MightyLevelUpsData>("Data/LevelUps/LevelUpsData"));

        var skills = new List<MightyLevelUpManager.RichSkillData>();
        manager.GetSkills(ref skills);
        Assert.Equal(new[] { 1, 2, 3 }, skills.ConvertAll(skill => skill.UnlockLevel));
        foreach (MightyLevelUpManager.RichSkillData skill in skills)
        {
            // Each shipped skill's own level must agree with the level whose rewards hold it.
            Assert.Equal(skill.UnlockLevel, skill.SkillData.m_level);
            skill.SkillData.Load();
            Assert.NotNull(new MightyCharacterAction(skill.SkillData.ActionData).ActionEffectLogic);
        }
        Assert.Equal(4, manager.GetGameMode(GameModeId.Rift).UnlockLevel);
        Assert.Equal(5, manager.GetGameMode(GameModeId.Guild).UnlockLevel);

        MightyResourcesPack wallet = GameDataBoot.GlobalData.PlayerProfile.Resources;
        uint soft = wallet.SoftCurrency;
        manager.SaveLevelUpRewards(2);
        // The shipped level 2 grants 500 soft currency.
        Assert.Equal(soft + 500, wallet.SoftCurrency);
    }

    [Fact]
    public void ALevelsRewardsArePreviewedThenItsCurrenciesGrantedAndSaved()
    {
        TestSetup.FreshPlayer();
        new GameObject("SaveManager").AddComponent<Rendavio.SaveManager>();
        var manager = new MightyLevelUpManager(Asset());
        var currencies = new uint[MightyResourcesPack.CurrencyCount];
        var skills = new List<SkillData>();
        // Guild is put in beforehand, and the empty result shows that the preview clears the list
        // rather than appending to it.
        var modes = new List<GameModeId> { GameModeId.Guild };

        manager.GetLevelUpRewards(2, currencies, skills, modes);

        // Rewards of the same currency are summed: 50 + 25 = 75.
        Assert.Equal(75u, currencies[(int)MightyCurrencyType.Soft]);
        Assert.Equal(new[] { s_skill }, skills);
        Assert.Empty(modes);

        MightyResourcesPack wallet = GameDataBoot.GlobalData.PlayerProfile.Resources;
        uint soft = wallet.SoftCurrency;
        manager.SaveLevelUpRewards(2);
        Assert.Equal(soft + 75, wallet.SoftCurrency);
        Assert.True(Rendavio.SaveManager.Instance.IsSaveExisting<MightyPlayerProfile>());
    }

    [Fact]
    public void SkillAndGameModeUnlockLevelsAndLevelsWithoutRewards()
    {
        TestSetup.FreshPlayer();
        var manager = new MightyLevelUpManager(Asset());

        Assert.True(manager.HasUnlockedSkill(2));
        Assert.False(manager.HasUnlockedSkill(3));
        var skills = new List<MightyLevelUpManager.RichSkillData>();
        manager.GetSkills(ref skills);
        Assert.Single(skills);
        Assert.Equal(2, skills[0].UnlockLevel);

        Assert.Equal(3, manager.GetGameMode(GameModeId.Rift).UnlockLevel);
        // A mode that no level unlocks reports int.MaxValue as its unlock level.
        Assert.Equal(int.MaxValue, manager.GetGameMode(GameModeId.Guild).UnlockLevel);

        // A level past the table gives the last one's rewards; an empty level gives nothing here.
        var currencies = new uint[MightyResourcesPack.CurrencyCount];
        var modes = new List<GameModeId>();
        manager.GetLevelUpRewards(9, currencies, new List<SkillData>(), modes);
        Assert.Equal(new[] { GameModeId.Rift }, modes);
        manager.GetLevelUpRewards(1, currencies, new List<SkillData>(), modes);
        Assert.Empty(modes);
        // The currency array is reused from the level 9 call, and neither level 3 nor level 1
        // grants soft currency, so it stays 0.
        Assert.Equal(0u, currencies[(int)MightyCurrencyType.Soft]);
    }

    [Fact]
    public void TwoLevelsGainedAtOnceShowOneAfterTheOtherThenTheFooterComesBack()
    {
        MightyMenuSystem menu = StoryDataTests.BootToTheMenu();
        LevelUpPopup popup = menu.LevelUpPopup;
        GameObject footer = menu.transform.Find("Footer").gameObject;
        Text level = popup.transform.Find("Level").GetComponent<Text>();

        // The second level-up waits behind the first; each Next tap shows the next queued level,
        // and the footer stays hidden until the queue is empty.
        popup.LevelUp(5);
        popup.LevelUp(6);
        Assert.Equal("5", level.text);
        Assert.False(footer.activeSelf);
        popup.NextButton.onClick.Invoke();
        Assert.Equal("6", level.text);
        popup.NextButton.onClick.Invoke();

        Assert.True(popup.IsStable);
        Assert.True(footer.activeSelf);
    }
}
