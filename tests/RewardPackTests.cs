/*
 * Feeds drops looked up by id into a story reward pack and checks where each one lands. It also
 * checks which watcher callbacks fire and with which values, and that Clear empties the pack along
 * with its remembered objective states.
 */
using System.Collections.Generic;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class RewardPackTests
{
    [Fact]
    public void DropsGatheredInADungeonLandInTheRewardPackAndReachItsCounters()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        var pack = new StoryRewardPack();
        Assert.True(pack.IsEmpty);
        pack.GatherDrop(Drop.GetDrop("Materials_A_1_Fire", 4));

        var materials = new List<int>();
        var gears = new List<int>();
        var coins = new List<int>();
        var experience = new List<int>();
        // The material, currency and experience watchers are each called once with 0 as they
        // register. The material watcher gets 0 even though a drop of 4 was already gathered. The
        // gear watcher is not called until a gear arrives.
        pack.RegisterMaterialDropWatcher(materials.Add);
        pack.RegisterGearDropWatcher(gears.Add);
        pack.RegisterCurrencyDropWatcher(coins.Add);
        pack.RegisterExperienceDropWatcher(experience.Add);
        Assert.Equal(new[] { 0 }, materials);
        Assert.Empty(gears);

        pack.GatherDrop(Drop.GetDrop("Gear_OneHandSword_SR_3_QU_1_Fire", 1));
        // The coin watcher sees running soft-currency totals: 120, then 120 + 30 = 150. The HC
        // drop goes to hard currency and does not call it.
        pack.GatherDrop(Drop.GetDrop("SC", 120));
        pack.GatherDrop(Drop.GetDrop("SC", 30));
        pack.GatherDrop(Drop.GetDrop("HC", 5));
        pack.GatherDrop(Drop.GetDrop("XP", 40));
        // Not every id resolves: GetDrop returns null for this one.
        Assert.Null(Drop.GetDrop("Chest_Key", 1));

        Assert.False(pack.IsEmpty);
        Assert.Equal(new[] { 0 }, gears);
        Assert.Equal(GearType.OneHandSword, pack.GearDrops[0].GearType);
        Assert.Equal(4u, pack.MaterialDrops[0].Quantity);
        Assert.Equal(new[] { 0, 120, 150 }, coins);
        Assert.Equal(5u, pack.Resources.HardCurrency);
        Assert.Equal(new[] { 0, 40 }, experience);
        Assert.Equal(40u, pack.Experience);

        // A later call for the same objective overwrites the earlier state. An objective whose
        // state was last set to false, or never set, reads false.
        pack.SetObjectivePrevState(2, true);
        pack.SetObjectivePrevState(0, true);
        pack.SetObjectivePrevState(0, false);
        Assert.True(pack.GetPrevObjectivesState(2));
        Assert.False(pack.GetPrevObjectivesState(0));
        pack.Clear();
        Assert.True(pack.IsEmpty);
        Assert.Empty(pack.GearDrops);
        Assert.Equal(0u, pack.Resources.SoftCurrency);
        Assert.False(pack.GetPrevObjectivesState(2));
    }
}
