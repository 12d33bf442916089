/*
 * Generates gear from drop descriptions through the shared gear generator against the loaded game
 * data. It checks the fields copied from the drop, that two generators seeded alike produce equal
 * random results, and that a drop with no matching visual throws.
 */
using System;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class RewardChestGearTests
{
    [Fact]
    public void AChestGearDropBecomesAGearOfItsTypeElementAndRanksWithAMatchingVisualTheSameForTheSameSeed()
    {
        Assert.NotNull(GameDataBoot.GlobalData);
        // The second and third arguments come back below as RankLevelMax and AffixLevelMax, and
        // the current rank starts at 1.
        var drop = new GearDrop(GearType.Chest, 2, 0, GearElement.Ice, DropRarity.Common);

        Gear gear = Singleton<GearGenerator>.Instance.GenerateNewGear(drop, new Random(7), null);
        Gear again = GearGenerator.Instance.GenerateNewGear(drop, new Random(7), null);

        Assert.Equal(GearType.Chest, gear.EquipmentType);
        Assert.Equal(GearElement.Ice, gear.Element);
        Assert.Equal(2, gear.RankLevelMax);
        Assert.Equal(1, gear.RankLevel);
        Assert.Equal(0, gear.AffixLevelMax);
        // The visual id is built from the gear type and element, here Chest and Ice.
        Assert.Equal("Stuff_Chest_Ice", gear.VisualGUID);
        Assert.True(gear.Stats.HP > 0);
        Assert.Equal(gear.Alignment, again.Alignment);
        Assert.Equal(gear.Stats.HP, again.Stats.HP);
    }

    [Fact]
    public void ADropNoVisualMatchesIsRefused()
    {
        Assert.NotNull(GameDataBoot.GlobalData);
        var drop = new GearDrop(GearType.Boots, 6, 0, GearElement.Fire, DropRarity.Common);
        // Assert.Throws matches the exact type, so the generator must throw a plain Exception and
        // not a subclass of it.
        Assert.Throws<Exception>(() => GearGenerator.Instance.GenerateNewGear(drop, new Random(1), null));
    }
}
