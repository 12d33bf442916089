/*
 * Checks that a player profile saved under an older save version is migrated when it is loaded.
 * Each test installs a default profile with an equipped pet and builds an old profile in the
 * global data. It then calls SavedAtVersionThenLoaded, which takes the profile's savable object,
 * stamps it with the older version number and writes it to the profile's save path with
 * BinaryFormatter. The helper then loads that file into a new profile through
 * SaveManager.Instance. The assertions show what the load resets, takes from the defaults,
 * converts, or leaves empty.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class ProfileSaveMigrationTests
{
    [Fact]
    public void AnOlderProfileSaveIsBroughtUpToDateWhenLoaded()
    {
        TestSetup.FreshPlayer();
        MightyGlobalData data = GameDataBoot.GlobalData;
        // The helper loads through SaveManager.Instance, so a SaveManager component is created
        // before anything is loaded.
        new GameObject("SaveManager").AddComponent<SaveManager>();
        var defaults = new MightyPlayerProfile();
        var defaultPet = new Pet();
        // A later assertion expects this exact pet object in the loaded profile's Neutral preset.
        defaults.Stash.EquipPet(defaultPet);
        GameDataBoot.SetDefaultProfile(defaults);

        // A profile as saved by the version that brought the gear affix fix.
        MightyPlayerProfile old = data.PlayerProfile;
        old.SetupDefaultStash();
        Gear sword = GearGenerator.GenerateNewGear(0.5f, 3, 2, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        // The affix level is set to 1 so that the load bringing it back to 0 can be seen.
        sword.AffixLevel = 1;
        old.Stash.AddStuffToStash(sword);
#pragma warning disable 618
        // nonPublic true lets Activator use a non-public parameterless constructor. Warning 618,
        // for obsolete members, is silenced only around this use.
        var descriptor = (LevelDescriptor)Activator.CreateInstance(typeof(LevelDescriptor), true);
#pragma warning restore 618
        descriptor.GameMode = GameModes.Story;
        descriptor.CastleId = "castle-1";
        descriptor.QuestIndex = 2;
        descriptor.CastleDifficulty = StoryCastleDifficulty.HARD;
        // The load drops this descriptor but keeps its HARD castle difficulty in
        // LevelDescriptionData.
        old.LevelDescriptor = descriptor;
        // Tutorial layout before skill equip moved after dungeon selection: SkillEquip done, DungeonSelection not.
        old.TutorialProgression.m_primaryTutorialCompletions = new[] { true, true, true, true, false, false, false, false, false };
        MightyPlayerProfile loaded = SavedAtVersionThenLoaded(old, SaveManager.SaveVersionIndex.SV_0_4_1_RC7_FixGearAffixLevels);

        // Assert.Single also proves that the loaded stash holds the sword and nothing else.
        Gear loadedSword = Assert.Single(loaded.Stash.StashedGear);
        Assert.Equal(0, loadedSword.AffixLevel);
        Assert.Equal(0, loadedSword.AffixLevelMax);
        Assert.Same(defaultPet, loaded.Stash.GetEquippedPetByPreset(GearElement.Neutral));
        Assert.Null(loaded.LevelDescriptor);
        Assert.Equal(StoryCastleDifficulty.HARD, loaded.LevelDescriptionData.CastleDifficulty);
        Assert.True(loaded.TutorialProgression.IsTutorialCompleted(TutorialPrimary.SkillEquip));
        Assert.False(loaded.TutorialProgression.IsTutorialCompleted(TutorialPrimary.DungeonSelection));
        // Completions that say SkillEquip is done and DungeonSelection is not make
        // DungeonSelection the next primary tutorial.
        Assert.Equal(TutorialPrimary.DungeonSelection, loaded.TutorialProgression.GetNextPrimaryTutorial());
    }

    [Fact]
    public void AProfileSavedBeforeOffHandsLoadsWithItsOffHandEmptyWhenItsStashHoldsNone()
    {
        TestSetup.FreshPlayer();
        new GameObject("SaveManager").AddComponent<SaveManager>();
        var defaults = new MightyPlayerProfile();
        defaults.Stash.EquipPet(new Pet());
        GameDataBoot.SetDefaultProfile(defaults);

        // A profile as saved by the version before off-hands: a sword in hand and no off-hand gear.
        MightyPlayerProfile old = GameDataBoot.GlobalData.PlayerProfile;
        old.SetupDefaultStash();
        Gear sword = GearGenerator.GenerateNewGear(0.5f, 3, 0, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        old.Stash.AddStuffToStash(sword);
        old.Stash.EquipStuff(sword);
#pragma warning disable 618
        old.LevelDescriptor = (LevelDescriptor)Activator.CreateInstance(typeof(LevelDescriptor), true);
#pragma warning restore 618
        // The stash holds no off-hand gear, so the load must leave the off-hand slot empty while
        // keeping the sword in the main hand.
        MightyPlayerProfile loaded = SavedAtVersionThenLoaded(old, SaveManager.SaveVersionIndex.SV_0_4_1_RC7_2H_with_OffHand);

        Assert.Equal(GearType.OneHandSword, loaded.Stash.GetEquippedGear(GearSlot.MainHand).EquipmentType);
        Assert.Null(loaded.Stash.GetEquippedGear(GearSlot.OffHand));
    }

    /// <summary>Writes the profile's save file as the given older version wrote it, and loads it back into a new profile.</summary>
    static MightyPlayerProfile SavedAtVersionThenLoaded(MightyPlayerProfile old, SaveManager.SaveVersionIndex version)
    {
        // The savable data object is taken directly so its version can be overwritten before
        // writing.
        var saved = (PlayerProfileData)old.GetSavableObject();
        saved.m_saveVersion = (int)version;
        // The path comes from the SavableFileName attribute on MightyPlayerProfile, which is the
        // same file the load below reads for that type.
        string path = typeof(MightyPlayerProfile).GetCustomAttribute<SavableFileNameAttribute>().m_filePath;
        // File.Create does not create missing folders, so the directory is made first.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (FileStream file = File.Create(path))
            new BinaryFormatter().Serialize(file, saved);

        var loaded = new MightyPlayerProfile();
        // loadSavable must report success, so a failed load fails here rather than in the field
        // checks.
        Assert.True(SaveManager.Instance.loadSavable(loaded));
        return loaded;
    }
}
