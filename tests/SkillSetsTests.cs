/*
 * Checks how the player profile's equipped skills map to the saved skill sets. A skill is saved as
 * its id and read back as the very same asset. The test also covers skill-changed watcher
 * registration and the range check in MightySkillSets.GetSet.
 */
using System;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class SkillSetsTests
{
    [Fact]
    public void TheActivePresetsSkillsAreEquippedAndSavedAsTheirIds()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        var fireball = ScriptableObject.CreateInstance<SkillData>();
        fireball.Guid = "skill-fireball";

        // A fresh profile has no skill equipped; filling slot 0 alone is enough for
        // HasAllSkillsEquipped to become true.
        Assert.False(profile.HasAllSkillsEquipped());
        profile.EquippedSkills[0] = fireball;
        Assert.True(profile.HasAllSkillsEquipped());

        // The saved skill sets are an array of id arrays indexed by (int)GearElement, each
        // SetCount long. The equipped skills go into the Neutral set, empty slots are saved as
        // null, and the other elements' sets stay empty.
        var saved = (PlayerProfileData)profile.GetSavableObject();
        Assert.Equal("skill-fireball", saved.m_skillSets[(int)GearElement.Neutral][0]);
        Assert.Null(saved.m_skillSets[(int)GearElement.Neutral][1]);
        Assert.Null(saved.m_skillSets[(int)GearElement.Fire][0]);
        Assert.Equal(MightySkillSets.SetCount, saved.m_skillSets[(int)GearElement.Ice].Length);
    }

    [Fact]
    public void AnEquippedShippedSkillIsReadBackFromItsIdThroughTheAssetDatabase()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        // Only a shipped asset can be found again from its id when loading, which a skill created
        // with CreateInstance would not allow.
        var spin = (SkillData)MightyAssetDatabase.GetAsset("Skill_Spin", MightyAssetDatabase.c_objectResourcePath);
        profile.EquippedSkills[0] = spin;

        var loaded = new MightyPlayerProfile();
        // The round trip goes through a separate profile, so nothing is shared with the original
        // except what GetSavableObject writes.
        loaded.SetupFromSavableObject(profile.GetSavableObject());

        Assert.Equal("Skill_Spin", loaded.EquippedSkills[0].Guid);
        // The skills menu finds an equipped skill among the level-up rewards by reference: the same asset.
        Assert.Same(spin, loaded.EquippedSkills[0]);
        Assert.Null(loaded.EquippedSkills[1]);
    }

    [Fact]
    public void SkillWatchersAreCalledOnceEachUntilUnregisteredAndSetsExistOnlyForTheFourElements()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        int calls = 0;
        Action watcher = () => calls++;
        profile.RegisterSkillChangedWatcher(watcher);
        // Registering the same delegate twice still produces one call per notification.
        profile.RegisterSkillChangedWatcher(watcher);
        profile.NotifySkillChanged();
        Assert.Equal(1, calls);
        profile.UnregisterSkillChangedWatcher(watcher);
        profile.NotifySkillChanged();
        Assert.Equal(1, calls);

        var sets = new MightySkillSets();
        // GearElement.Count lies past the last element, so asking for its set is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => sets.GetSet(GearElement.Count));
    }
}
