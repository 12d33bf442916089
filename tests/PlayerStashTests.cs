/*
 * Exercises the player's gear stash through the shared game-data fixture. Each test resets the
 * player, builds gear, adds it to the stash, equips or unequips it, and then checks slot, preset,
 * element-filter, pet and capacity rules. Chest makes neutral chest pieces that differ only in how
 * many upgrades they got, so their metascores can be ordered. Because the tests are in the
 * "GameData" collection, xUnit never runs them alongside other tests in that collection.
 */
using WelroLor;
using Xunit;

[Collection("GameData")]
public class PlayerStashTests
{
    /// <summary>
    /// Upgrade runs the requested number of times, and UpdateGearScores runs only after that. The
    /// first test then relies on three upgrades giving a higher Metascore than none.
    /// </summary>
    static Gear Chest(int upgrades)
    {
        Gear gear = GearGenerator.GenerateNewGear(0.5f, 3, 0, GearType.Chest, "Stuff_Chest_Ice", GearElement.Neutral);
        for (int i = 0; i < upgrades; ++i)
            gear.Upgrade();
        gear.UpdateGearScores();
        return gear;
    }

    [Fact]
    public void EquippingAndOptimizingPutTheBestStashedGearInItsSlotOfTheActivePresetOnly()
    {
        TestSetup.FreshPlayer();
        MightyPlayerStash stash = GameDataBoot.GlobalData.PlayerProfile.Stash;
        Gear weak = Chest(0), strong = Chest(3);
        // This guards the test's premise: without a real score gap, the optimization checks below
        // would prove nothing.
        Assert.True(strong.Metascore > weak.Metascore);
        stash.AddStuffToStash(weak);
        stash.AddStuffToStash(strong);

        stash.EquipStuff(weak);
        Assert.Same(weak, stash.GetEquippedGear(GearSlot.Chest));
        Assert.True(stash.IsStuffEquipped(weak));
        // Equipping fills the chest slot of the active preset only, so the Fire preset's chest
        // slot stays empty.
        Assert.Null(stash.GetEquippedGearByPreset(GearSlot.Chest, GearElement.Fire));
        // The weaker piece is in the slot and a stronger one is stashed, so both checks report
        // room for improvement. Asking does not change what is equipped, as the next assertion
        // confirms.
        Assert.True(stash.IsBetterStuffEquipped(GearSlot.Chest));
        Assert.True(stash.HasAnyBetterUnequippedGear());
        Assert.Same(weak, stash.GetEquippedGear(GearSlot.Chest));

        // This returns true because it swapped the chest. The last call returns false because
        // nothing better is left.
        Assert.True(stash.OptimizeEquipedStuff());

        Assert.Same(strong, stash.GetEquippedGear(GearSlot.Chest));
        Assert.False(stash.IsStuffEquipped(weak, false));
        Assert.Equal(strong.Metascore, stash.GetEquippedGearMetascore());
        Assert.False(stash.HasAnyBetterUnequippedGear());
        Assert.False(stash.OptimizeEquipedStuff());
    }

    [Fact]
    public void StashRulesFiltersUnequipPresetsAndPets()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        profile.SetupDefaultStash();
        MightyPlayerStash stash = profile.Stash;
        Gear fireSword = GearGenerator.GenerateNewGear(0.5f, 3, 0, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        Gear chest = Chest(0);
        stash.AddStuffToStash(fireSword);
        stash.AddStuffToStash(chest);

        // Element filters: Neutral lets every element through, another element only its own.
        Assert.Contains(fireSword, stash.GetStashedGears(GearSlot.MainHand, GearElement.Neutral));
        Assert.Contains(fireSword, stash.GetStashedGears(GearSlot.MainHand, GearElement.Fire));
        Assert.Empty(stash.GetStashedGears(GearSlot.MainHand, GearElement.Ice));
        // Passing false as the third argument drops the element filter, so the fire sword is
        // listed even for an Ice query.
        Assert.Contains(fireSword, stash.GetStashedGears(GearSlot.MainHand, GearElement.Ice, false));

        // Unequipping empties the slot; an empty slot is bettered by any candidate.
        stash.EquipStuff(chest);
        stash.UnequipStuff(chest);
        Assert.Null(stash.GetEquippedGear(GearSlot.Chest));
        // The unequipped chest is still stashed, so the empty chest slot counts as improvable. The
        // helmet slot, for which this test stashed nothing, reports false.
        Assert.True(stash.IsBetterStuffEquipped(GearSlot.Chest));
        Assert.False(stash.IsBetterStuffEquipped(GearSlot.Helmet));

        // A preset of an undiscovered element is refused.
        Assert.False(profile.HasDiscoveredElement(GearElement.Fire));
        // On a fresh profile Fire is undiscovered, so switching to that preset is refused. Neutral
        // is accepted and becomes EquipmentPreset.
        Assert.False(stash.SetEquipmentPreset(GearElement.Fire));
        Assert.True(stash.SetEquipmentPreset(GearElement.Neutral));
        Assert.Equal(GearElement.Neutral, stash.EquipmentPreset);

        // A pet is equipped in the active preset only.
        var pet = new Pet();
        stash.AddPetToStash(pet);
        stash.EquipPet(pet);
        Assert.True(stash.IsPetEquipped(pet));
        // The pet went into the active Neutral preset, so the Fire preset has none.
        Assert.Null(stash.GetEquippedPetByPreset(GearElement.Fire));
        stash.RemovePetFromStash(pet);
        // Removing an equipped pet still leaves StashedPets empty.
        Assert.Empty(stash.StashedPets);

        // The stash is full at its cap.
        while (stash.StashCount < MightyPlayerStash.MightyStashMaxSize)
        {
            Assert.False(stash.IsFull);
            // Each pass adds one chest until StashCount reaches MightyStashMaxSize, and IsFull
            // stays false until then.
            stash.AddStuffToStash(Chest(0));
        }
        Assert.True(stash.IsFull);
    }
}
