/*
 * Checks the stat totals of CharacterEquipmentComponent as gear is equipped, replaced and removed.
 * It also checks the rules of FilterGearsPopup.GearFilters for stars, element and slot. Make
 * builds gear from a type, a star count and an element, so tests compare references and stat sums
 * rather than fixed numbers.
 */
using WelroLor;
using Xunit;
using static HeroScaffold;

[Collection("GameData")]
public class GearEquipAndFilterTests
{
    /// <summary>
    /// The visual name joins type and element. For example, OneHandSword and Fire give
    /// Stuff_OneHandSword_Fire.
    /// </summary>
    static Gear Make(GearType type, byte stars, GearElement element) =>
        GearGenerator.GenerateNewGear(0.5f, stars, 1, type, "Stuff_" + type + "_" + element, element);

    [Fact]
    public void EquippedGearAddsUpIntoTheCharactersEquipmentStats()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        var equipment = new CharacterEquipmentComponent(Hero());
        Gear sword = Make(GearType.OneHandSword, 3, GearElement.Fire);
        Gear helmet = Make(GearType.Helmet, 2, GearElement.Neutral);

        // A null entry is accepted and adds nothing: the totals below count only the sword and the
        // helmet.
        equipment.EquipStuff(new[] { sword, null, helmet });

        Assert.Same(sword, equipment.GearEquipment[GearSlot.MainHand]);
        // Sums are compared to three decimal places, since they come from float additions.
        Assert.Equal(sword.Stats.STR + helmet.Stats.STR, equipment.EquipmentStats.STR, 3);
        Assert.Equal(sword.Stats.HP + helmet.Stats.HP, equipment.EquipmentStats.HP, 3);
        // CHC is not a sum over the gear: the total must equal GearGenerator.GetCHC().
        Assert.Equal(GearGenerator.GetCHC(), equipment.EquipmentStats.CHC);
        Assert.True(equipment.EquipmentStats.STR > 0f);
    }

    [Fact]
    public void EquipmentRules()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        var equipment = new CharacterEquipmentComponent(Hero());
        Gear sword = Make(GearType.OneHandSword, 3, GearElement.Fire);
        Gear axe = Make(GearType.OneHandAxe, 5, GearElement.Ice);
        Gear helmet = Make(GearType.Helmet, 2, GearElement.Neutral);
        equipment.EquipStuff(new[] { sword, helmet });

        // A second weapon replaces the first in its slot: totals are rebuilt, not added on top.
        equipment.EquipStuff(new[] { axe });
        Assert.Same(helmet, equipment.GearEquipment[GearSlot.Helmet]);
        Assert.Equal(axe.Stats.STR + helmet.Stats.STR, equipment.EquipmentStats.STR, 3);

        // Taking off a piece removes its share and leaves the slot empty.
        equipment.UnEquipSlot(GearSlot.Helmet);
        Assert.Null(equipment.GearEquipment[GearSlot.Helmet]);
        Assert.Equal(axe.Stats.HP, equipment.EquipmentStats.HP, 3);
        equipment.UnEquipSlot(GearSlot.MainHand);
        // With both pieces removed, STR must be exactly 0, with no float residue left from the
        // removals.
        Assert.Equal(0f, equipment.EquipmentStats.STR);
    }

    [Fact]
    public void TheGearListFilterKeepsOnlyGearMatchingEverySetFilter()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        Gear fireSword = Make(GearType.OneHandSword, 3, GearElement.Fire);
        Gear neutralHelmet = Make(GearType.Helmet, 3, GearElement.Neutral);
        Gear fireHelmet = Make(GearType.Helmet, 4, GearElement.Fire);
        Gear[] stash = { fireSword, neutralHelmet, fireHelmet };

        // Keep applies IsGearValid to each piece and keeps stash order, so the expected arrays
        // list gear in that order.
        Gear[] Keep(FilterGearsPopup.GearFilters f) => System.Array.FindAll(stash, f.IsGearValid);

        Assert.Equal(stash, Keep(FilterGearsPopup.DefaultGearFilters));
        // The arguments are stars, element and slot, with -1 meaning any. Stars 3 keeps the two
        // 3-star pieces and drops the 4-star helmet.
        Assert.Equal(new[] { fireSword, neutralHelmet }, Keep(new FilterGearsPopup.GearFilters(3, -1, -1)));
        Assert.Equal(new[] { fireHelmet }, Keep(new FilterGearsPopup.GearFilters(-1, (int)GearElement.Fire, (int)GearSlot.Helmet)));
        // Neutral is an element like the others, and the slot None means any slot.
        Assert.Equal(new[] { neutralHelmet }, Keep(new FilterGearsPopup.GearFilters(0, (int)GearElement.Neutral, (int)GearSlot.None)));
        var filters = FilterGearsPopup.DefaultGearFilters;
        filters.SetGearSlot((int)GearSlot.MainHand);
        filters.SetStarsCount(4);
        // MainHand with 4 stars matches nothing: the only main-hand piece has 3 stars, and the
        // only 4-star piece is a helmet.
        Assert.Empty(Keep(filters));
    }
}
