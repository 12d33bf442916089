/*
 * Checks story progression on a player profile. It covers unlocking castles, unlocking and
 * completing quests per difficulty, setting objectives, and the counts and progression fractions
 * read back, including the packed bits of MightyStoryCastleDifficultyProgressionData. The last
 * test shows the first castle of a new element copying that element's equipment preset from the
 * default profile. Castle builds a minimal CastleData with only a guid and an element.
 */
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class StoryProgressionTests
{
    static CastleData Castle(string guid, GearElement element)
    {
        var castle = ScriptableObject.CreateInstance<CastleData>();
        castle.Guid = guid;
        castle.Element = element;
        return castle;
    }

    [Fact]
    public void UnlockingACastleThenPlayingItsQuestsFillsItsProgression()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.ProfileWithSaves();
        Assert.False(profile.IsStoryCastleUnlocked("castle-1"));

        // UnlockStoryCastle returns the castle's guid.
        Assert.Equal("castle-1", profile.UnlockStoryCastle(Castle("castle-1", GearElement.Neutral)));
        Assert.True(profile.IsStoryCastleUnlocked("castle-1"));
        // The difficulty is not available yet; after the quest steps below it is.
        Assert.False(profile.IsStoryCastleDifficultyAvailable(StoryCastleDifficulty.NORMAL));

        profile.UnlockStoryQuest("castle-1", StoryCastleDifficulty.NORMAL, 0);
        profile.SetStoryQuestObjectiveUnlocked("castle-1", StoryCastleDifficulty.NORMAL, 0, 0);
        profile.SetStoryQuestObjectiveUnlocked("castle-1", StoryCastleDifficulty.NORMAL, 0, 2);
        profile.CompleteStoryQuest("castle-1", StoryCastleDifficulty.NORMAL, 0);

        Assert.True(profile.IsStoryQuestUnlocked("castle-1", StoryCastleDifficulty.NORMAL, 0));
        Assert.True(profile.IsStoryQuestCompleted("castle-1", StoryCastleDifficulty.NORMAL, 0));
        Assert.False(profile.IsStoryQuestUnlocked("castle-1", StoryCastleDifficulty.NORMAL, 1));
        Assert.False(profile.IsStoryQuestUnlocked("castle-1", StoryCastleDifficulty.HARD, 0));
        Assert.True(profile.IsStoryQuestObjectiveUnlocked("castle-1", StoryCastleDifficulty.NORMAL, 0, 2));
        Assert.False(profile.IsStoryQuestObjectiveUnlocked("castle-1", StoryCastleDifficulty.NORMAL, 0, 1));
        Assert.True(profile.IsStoryCastleDifficultyAvailable(StoryCastleDifficulty.NORMAL));
        Assert.False(profile.IsStoryCastleDifficultyAvailable(StoryCastleDifficulty.HARD));
        Assert.Equal(2, profile.GetStoryCastleObjectivesCompletedCount("castle-1", StoryCastleDifficulty.NORMAL));
        // The divisor is 15 for a difficulty, so two completed objectives of an unlocked quest
        // give 2/15.
        Assert.Equal(2f / 15f, profile.GetStoryCastleDifficultyProgression("castle-1", StoryCastleDifficulty.NORMAL), 5);
        Assert.Equal(1, profile.GetStoryQuestsCompletedCount());
    }

    [Fact]
    public void QuestBitsStayApartAndOnlyUnlockedQuestsCountTowardProgression()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.ProfileWithSaves();
        profile.UnlockStoryCastle(Castle("castle-2", GearElement.Neutral));

        // The last quest's last objective is the top bit; it marks nothing else.
        var difficulty = new MightyStoryCastleDifficultyProgressionData();
        difficulty.SetObjectiveComplete(4, 2);
        // The exact match means the call set no bit other than bit 24, neither the quest's unlock
        // bit nor another objective's.
        Assert.Equal(1 << 24, difficulty.m_progressionData);
        Assert.False(difficulty.IsQuestUnlocked(4));
        // The objective counts for quest 4 only, not for its neighbour, quest 3.
        Assert.Equal(1, difficulty.GetObjectivesCompletedCount(4));
        Assert.Equal(0, difficulty.GetObjectivesCompletedCount(3));

        // An objective of a quest still locked counts in the objective total but not in the progression.
        profile.SetStoryQuestObjectiveUnlocked("castle-2", StoryCastleDifficulty.HARD, 1, 1);
        Assert.Equal(1, profile.GetStoryCastleObjectivesCompletedCount("castle-2", StoryCastleDifficulty.HARD));
        Assert.Equal(0f, profile.GetStoryCastleDifficultyProgression("castle-2", StoryCastleDifficulty.HARD));
        profile.UnlockStoryQuest("castle-2", StoryCastleDifficulty.HARD, 1);
        // Once quest 1 is unlocked, its objective counts: 1/15.
        Assert.Equal(1f / 15f, profile.GetStoryCastleDifficultyProgression("castle-2", StoryCastleDifficulty.HARD), 5);

        // A castle not unlocked has no objectives and refuses quest queries.
        Assert.Equal(0, profile.GetStoryCastleObjectivesCompletedCount("castle-x", StoryCastleDifficulty.NORMAL));
        Assert.ThrowsAny<System.Exception>(() => profile.IsStoryQuestUnlocked("castle-x", StoryCastleDifficulty.NORMAL, 0));
    }

    [Fact]
    public void TheFirstCastleOfANewElementUnlocksItsEquipmentPresetFromTheDefaultProfile()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.ProfileWithSaves();
        var defaults = new MightyPlayerProfile();
        Gear fireHelmet = GearGenerator.GenerateNewGear(0.5f, 3, 0, GearType.Helmet, "Stuff_Helmet_Fire", GearElement.Fire);
        var defaultSets = TestSetup.Get<MightyStuffSets>(defaults.Stash, "m_stuffSets");
        // Stuff set arrays are indexed by slot value minus one.
        defaultSets.Fire[(int)GearSlot.Helmet - 1] = fireHelmet;
        GameDataBoot.SetDefaultProfile(defaults);
        // Before the fire element is discovered, its preset cannot be selected.
        Assert.False(profile.Stash.SetEquipmentPreset(GearElement.Fire));
        var neutralPet = new Pet();
        profile.Stash.EquipPet(neutralPet);

        // Unlocking the first fire castle discovers the element, adds the default fire helmet to
        // the stash and makes the fire preset usable.
        profile.UnlockStoryCastle(Castle("fire-castle", GearElement.Fire));

        Assert.True(profile.HasDiscoveredElement(GearElement.Fire));
        Assert.Contains(fireHelmet, profile.Stash.StashedGear);
        Assert.True(profile.Stash.SetEquipmentPreset(GearElement.Fire));
        Assert.Same(fireHelmet, profile.Stash.GetEquippedGear(GearSlot.Helmet));
        // The helmet is equipped only in the fire preset, and the neutral preset keeps an empty
        // helmet slot.
        Assert.Null(profile.Stash.GetEquippedGearByPreset(GearSlot.Helmet, GearElement.Neutral));

        // The new preset starts with the neutral pet; a pet equipped there stays in that preset.
        Assert.Same(neutralPet, profile.Stash.EquippedPet);
        var firePet = new Pet();
        profile.Stash.EquipPet(firePet);
        Assert.Same(firePet, profile.Stash.EquippedPet);
        // Equipping a pet now changes only the fire preset's pet.
        Assert.Same(neutralPet, profile.Stash.GetEquippedPetByPreset(GearElement.Neutral));
    }
}
