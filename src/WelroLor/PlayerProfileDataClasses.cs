/*
 * Serialized player-profile data for summons and for tutorial progress. The progression stores one
 * completion flag per primary and per secondary tutorial id, answers which primary tutorial comes
 * next, and treats every tutorial as completed when tutorials are disallowed. It also registers
 * save converters with SaveManager. Each converter rewrites the stored flag arrays from one enum
 * layout to the next, copying each flag from its old index to its new one, with nested enums
 * freezing both layouts. One converter instead resets progress and rebuilds a first-dungeon reward
 * pack for profiles that finished the first primary tutorial but not the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// The data describing a summon.
	/// Will contains gear, skill, etc..
	/// </summary>
	[Serializable]
    public class SummonData
	{
        [SerializeField]
        private Gear[] m_summonEquippedStuff;
        public Gear[] SummonEquippedStuff { get { return this.m_summonEquippedStuff; } }

        [SerializeField]
        private string m_summonName = "Summon Veil";
        public string SummonName { get { return this.m_summonName; } }

        [SerializeField]
        private short m_summonLevel = 1;
        public short SummonLevel { get { return this.m_summonLevel; } }

        public void RefreshMetascore()
        {
            if (this.m_summonEquippedStuff == null)
            {
                return;
            }
        }

        /// <summary>
        /// Sums the Metascore of every equipped gear. A null array gives 0.
        /// </summary>
        public float GetMetascore()
        {
            if (this.m_summonEquippedStuff == null)
            {
                return 0;
            }

            float score = 0;
            for (int i = 0; i < this.m_summonEquippedStuff.Length; i++)
            {
                score += this.m_summonEquippedStuff[i].Metascore;
            }
            return score;
        }
    }

	/// <summary>
	/// Handle the tutorial for the MightyPlayerProfile.
	/// </summary>
	[System.Serializable]
    public class MightyPlayerTutorialProgression : ISaveConverter
    {
		/// <summary>
		/// When false, both IsTutorialCompleted overloads return true for every id, so
		/// GetNextPrimaryTutorial returns Count and every tutorial reads as done.
		/// </summary>
		public bool m_areTutorialsAllowed = true;
		/// <summary>
		/// Arrays are indexed by the enum's int value and sized by its Count member. An array saved
		/// from an older layout has a different length and order, which is why the converters below
		/// rebuild them.
		/// </summary>
		public bool[] m_primaryTutorialCompletions = new bool[(int)TutorialPrimary.Count];
        public bool[] m_secondaryTutorialCompletions = new bool[(int)TutorialSecondary.Count];

        /// <summary>
        /// Returns whether or not the Primary tutorial(s) are completed.
        /// </summary>
        /// <returns></returns>
        public bool IsPrimaryTutorialCompleted()
        {
            // Done when no primary id is left unfinished, that is, when the search returns the
            // Count sentinel.
            return TutorialPrimary.Count == GetNextPrimaryTutorial_Unsafe();
        }

        /// <summary>
        /// Returns whether or not the Secondary tutorial(s) are completed.
        /// </summary>
        /// <returns></returns>
        public bool AreSecondaryTutorialsCompleted()
        {
            // Stops at the first unfinished secondary id and returns false. It returns true only
            // after every id from 0 to Count-1 passes.
            for (int i = 0, l = (int)TutorialSecondary.Count; i < l; i++)
            {
                if (!IsTutorialCompleted((TutorialSecondary)i))
                {
                    return false;
                }
            }
            return true;
        }
        
    public bool IsTutorialCompleted(TutorialPrimary tutorialId)
    {
        // Indexing with Count or any out-of-range id throws IndexOutOfRangeException. The
        // exception is when tutorials are disallowed, since || returns before the array read.
        return !m_areTutorialsAllowed || m_primaryTutorialCompletions[(int)tutorialId];
    }

    public bool IsTutorialCompleted(TutorialSecondary tutorialId)
    {
        return !m_areTutorialsAllowed || m_secondaryTutorialCompletions[(int)tutorialId];
    }

    /// <summary>
    /// Only sets the flag. Saving is left to the caller; MightyTutorialManager saves right after
    /// calling this.
    /// </summary>
    public void CompleteTutorial(TutorialPrimary tutorialId)
    {
        m_primaryTutorialCompletions[(int)tutorialId] = true;
    }

    public void CompleteTutorial(TutorialSecondary tutorialId)
    {
        m_secondaryTutorialCompletions[(int)tutorialId] = true;
    }

    public TutorialPrimary GetNextPrimaryTutorial()
    {
        var t = GetNextPrimaryTutorial_Unsafe();
        return t;
    }

    /// <summary>
    /// Scans ids in enum order and returns the first unfinished one. For example, completions
    /// [true, true, false, …] return id 2. When all are done, or tutorials are disallowed, it
    /// returns TutorialPrimary.Count. The stored array needs at least Count entries.
    /// </summary>
    private TutorialPrimary GetNextPrimaryTutorial_Unsafe()
    {
        for (int i = 0, l = (int)TutorialPrimary.Count; i < l; i++)
        {
            if (!IsTutorialCompleted((TutorialPrimary)i))
            {
                return (TutorialPrimary)i;
            }
        }
        return TutorialPrimary.Count;
    }

    /// <summary>
    /// Each converter expects the layout written by the one before it; for example, Tutorial_2's
    /// Previous enum equals Tutorial_1's new enum. They give correct results only when applied in
    /// this version order.
    /// </summary>
    public void RegisterSaveConverters(SaveManager saveManager)
    {
        saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_Tutorial_1, ConvertSaveTo_0_4_1_RC7_Tutorial_1);
        saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_Tutorial_2, ConvertSaveTo_0_4_1_RC7_Tutorial_2);
        saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_Tutorial_3, ConvertSaveTo_0_4_1_RC7_Tutorial_3);
        saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_Tutorial_4, ConvertSaveTo_0_4_1_RC7_Tutorial_4);
        saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_Tutorial_5, ConvertSaveTo_0_4_1_RC7_Tutorial_5);
        saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_6_1_RC2_Tutorial_Skill, ConvertSaveTo_0_6_1_RC2_Tutorial_Skill);
    }

    /// <summary>
    /// Removes ShortcutEquip (old index 4) from the primary list and makes it secondary index 0.
    /// InventoryUpgrade shifts from old index 5 to new index 4. Any earlier secondary flags are
    /// dropped, because a fresh one-entry array replaces them.
    /// </summary>
    public void ConvertSaveTo_0_4_1_RC7_Tutorial_1(SavableData source)
    {
        PlayerProfileData profileData = (PlayerProfileData)source;

        bool[] primaryCompletions_Old = profileData.m_tutorialProgression.m_primaryTutorialCompletions;
        // Sizes 5 and 1 match the Count members of the new enums below.
        bool[] primaryCompletions_New = new bool[5];
        bool[] secondaryCompletions_New = new bool[1];

        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary.FirstDungeon] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary_Previous.FirstDungeon];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary.FirstDungeonRewards] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary_Previous.FirstDungeonRewards];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary.InventoryEquip] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary_Previous.InventoryEquip];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary.DungeonSelection] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary_Previous.DungeonSelection];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary.InventoryUpgrade] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary_Previous.InventoryUpgrade];

        secondaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialSecondary.ShortcutEquip] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_1.TutorialPrimary_Previous.ShortcutEquip];

        profileData.m_tutorialProgression.m_primaryTutorialCompletions = primaryCompletions_New;
        profileData.m_tutorialProgression.m_secondaryTutorialCompletions = secondaryCompletions_New;
    }

    /// <summary>
    /// Frozen layouts for this step: the old primary order with ShortcutEquip at 4, the new primary
    /// order without it, and the new one-entry secondary list.
    /// </summary>
    public class Constants_0_4_1_RC7_Tutorial_1
    {
        public enum TutorialPrimary
        {
            FirstDungeon,
            FirstDungeonRewards,
            InventoryEquip,
            DungeonSelection,
            InventoryUpgrade,
            Count
        }

        public enum TutorialPrimary_Previous
        {
            FirstDungeon,
            FirstDungeonRewards,
            InventoryEquip,
            DungeonSelection,
            ShortcutEquip,
            InventoryUpgrade,
            Count
        }

        public enum TutorialSecondary
        {
            ShortcutEquip,
            Count
        }

        public enum TutorialSecondary_Previous
        {
            FreeGacha,
            ElementalSystem,
            InventorySell,
            InventoryRankUp,
            Count
        }
    }

    /// <summary>
    /// Inserts SkillEquip at index 3, so DungeonSelection moves from 3 to 4 and InventoryUpgrade
    /// from 4 to 5. The new SkillEquip flag starts false. The secondary array is left untouched.
    /// </summary>
    public void ConvertSaveTo_0_4_1_RC7_Tutorial_2(SavableData source)
    {
        PlayerProfileData profileData = (PlayerProfileData)source;

        bool[] primaryCompletions_Old = profileData.m_tutorialProgression.m_primaryTutorialCompletions;
        bool[] primaryCompletions_New = new bool[6];

        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary.FirstDungeon] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary_Previous.FirstDungeon];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary.FirstDungeonRewards] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary_Previous.FirstDungeonRewards];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary.InventoryEquip] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary_Previous.InventoryEquip];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary.DungeonSelection] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary_Previous.DungeonSelection];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary.InventoryUpgrade] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_2.TutorialPrimary_Previous.InventoryUpgrade];

        profileData.m_tutorialProgression.m_primaryTutorialCompletions = primaryCompletions_New;
    }

    public class Constants_0_4_1_RC7_Tutorial_2
    {
        public enum TutorialPrimary
        {
            FirstDungeon,
            FirstDungeonRewards,
            InventoryEquip,
            SkillEquip,
            DungeonSelection,
            InventoryUpgrade,
            Count
        }

        public enum TutorialPrimary_Previous
        {
            FirstDungeon,
            FirstDungeonRewards,
            InventoryEquip,
            DungeonSelection,
            InventoryUpgrade,
            Count
        }
    }

    /// <summary>
    /// Grows the secondary list from 1 to 2 entries. ShortcutEquip keeps index 0, and the new
    /// DailyQuest at index 1 starts false. The primary array is left untouched.
    /// </summary>
    public void ConvertSaveTo_0_4_1_RC7_Tutorial_3(SavableData source)
    {
        PlayerProfileData profileData = (PlayerProfileData)source;

        bool[] secondaryCompletions_Old = profileData.m_tutorialProgression.m_secondaryTutorialCompletions;
        bool[] secondaryCompletions_New = new bool[2];

        secondaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_3.TutorialSecondary.ShortcutEquip] = secondaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_3.TutorialSecondary_Previous.ShortcutEquip];

        profileData.m_tutorialProgression.m_secondaryTutorialCompletions = secondaryCompletions_New;
    }

    public class Constants_0_4_1_RC7_Tutorial_3
    {
        public enum TutorialSecondary
        {
            ShortcutEquip,
            DailyQuest,
            Count
        }

        public enum TutorialSecondary_Previous
        {
            ShortcutEquip,
            Count
        }
    }

    /// <summary>
    /// Applies only when tutorials are allowed, the first primary flag (index 0) is set, the second
    /// (index 1) is not, and no reward pack is pending. In every layout here those indices are
    /// FirstDungeon and FirstDungeonRewards. Such a profile has experience and resources reset,
    /// unequipped stashed gear removed and a new reward pack rebuilt from the first-dungeon quest.
    /// Completion flags are not changed.
    /// </summary>
    public void ConvertSaveTo_0_4_1_RC7_Tutorial_4(SavableData source)
    {
        PlayerProfileData profileData = (PlayerProfileData)source;
        if (!profileData.m_tutorialProgression.m_areTutorialsAllowed)
        {
            return;
        }

        bool[] primaryCompletions = profileData.m_tutorialProgression.m_primaryTutorialCompletions;
        if (primaryCompletions[0] && !primaryCompletions[1] && profileData.m_rewardPacks.Count == 0)
        {
            // reset experience
            // reset resources
            // reset stash faster

            MightyTutorialManager tutorialManager = MightyTutorialManager.Instance;
            // Reads the data loaded by the manager singleton, so MightyTutorialManager must have
            // run Awake before this conversion.
            MightyTutorialsData tutorialsData = tutorialManager.TutorialsData;

            CastleData castleData = tutorialsData.Primary_FirstDungeon.Castle;

            QuestData questData = castleData.Quests[(int)tutorialsData.Primary_FirstDungeon.QuestIndex];

            profileData.m_experience.Reset();
            profileData.m_resources.Reset();
            for (int i = (int)GearSlot.Helmet, l = (int)GearSlot.GearSlots; i < l; i++)
            {
                List<Gear> gears = profileData.m_stash.GetStashedGears((GearSlot)i, profileData.m_stash.EquipmentPreset, true);
                // Only unequipped gear is removed from the stash.
                for (int gearCount = gears.Count, gearIndex = 0; gearIndex < gearCount; gearIndex++)
                {
                    Gear gear = gears[gearIndex];
                    if (!profileData.m_stash.IsStuffEquipped(gear, true))
                    {
                        profileData.m_stash.RemoveStuffFromStash(gear);
                    }
                }
            }

            RewardPack rewardPack = new RewardPack();
            rewardPack.Initialize(tutorialsData.Primary_FirstDungeon.RewardSourceGUID);

            // Gathers only drop-table entries marked TutorialNotFinished, following nested tables
            // through RecursiveGetDropsFromId. The dictionary is cleared before each definition so
            // entries from the previous definition are not gathered again.
            MightyDropDefinition[] dropDefinitions = questData.GetDropDefinitions(StoryCastleDifficulty.NORMAL);
            Dictionary<string, Dictionary<DropDescription, int>> dropTablesDic = new Dictionary<string, Dictionary<DropDescription, int>>();

            for (int i = 0; i < dropDefinitions.Length; i++)
            {
                dropTablesDic.Clear();
                MightyDropTable.RecursiveGetDropsFromId(dropDefinitions[i].DropTableName, ref dropTablesDic);

                foreach (KeyValuePair<string, Dictionary<DropDescription, int>> pair in dropTablesDic)
                {
                    foreach (KeyValuePair<DropDescription, int> dropTablePair in pair.Value)
                    {
                        DropDescription description = dropTablePair.Key;
                        if (description.ConditionalRule == DropTableConditionalRule.TutorialNotFinished)
                        {
                            Drop actualDrop = Drop.GetDrop(description.ID, description.Amount);
                            if (actualDrop != null)
                            {
                                rewardPack.GatherDrop(actualDrop);
                            }
                        }
                    }
                }
            }

            // Adds one reward per dungeon objective, matching each objective index to the
            // NORMAL-difficulty reward list. The pack is then queued on the profile.
            List<StoryObjective> objectives = questData.DungeonObjectives;
            for (int i = 0, l = objectives.Count; i < l; i++)
            {
                SerializedDrop drop = questData.GetObjectiveRewards(StoryCastleDifficulty.NORMAL)[i];
                Drop actualDrop = Drop.GetDrop(drop.ID, drop.Amount);
                if (actualDrop != null)
                {
                    rewardPack.GatherDrop(actualDrop);
                }
            }

            profileData.m_rewardPacks.Add(rewardPack);
        }
    }

    /// <summary>
    /// Frozen layouts for the fifth step. DailyQuest, OpenGachaFree and OpenGachaCurrency join the
    /// primary list at indices 6 to 8, and the secondary list shrinks back to ShortcutEquip alone.
    /// </summary>
    public class Constants_0_4_1_RC7_Tutorial_5
    {
        public enum TutorialPrimary
        {
            FirstDungeon,
            FirstDungeonRewards,
            InventoryEquip,
            SkillEquip,
            DungeonSelection,
            InventoryUpgrade,
            DailyQuest,
            OpenGachaFree,
            OpenGachaCurrency,
            Count
        }

        public enum TutorialPrimary_Previous
        {
            FirstDungeon,
            FirstDungeonRewards,
            InventoryEquip,
            SkillEquip,
            DungeonSelection,
            InventoryUpgrade,
            Count
        }

        public enum TutorialSecondary
        {
            ShortcutEquip,
            Count
        }

        public enum TutorialSecondary_Previous
        {
            ShortcutEquip,
            DailyQuest,
            Count
        }
    }

    /// <summary>
    /// Copies the six older primary flags to the same indices and moves DailyQuest from secondary
    /// index 1 to primary index 6, keeping its flag. OpenGachaFree (7) and OpenGachaCurrency (8)
    /// start false.
    /// </summary>
    public void ConvertSaveTo_0_4_1_RC7_Tutorial_5(SavableData source)
    {
        PlayerProfileData profileData = (PlayerProfileData)source;

        bool[] primaryCompletions_Old = profileData.m_tutorialProgression.m_primaryTutorialCompletions;
        bool[] secondaryCompletions_Old = profileData.m_tutorialProgression.m_secondaryTutorialCompletions;
        bool[] primaryCompletions_New = new bool[9];
        bool[] secondaryCompletions_New = new bool[1];

        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary.FirstDungeon] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary_Previous.FirstDungeon];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary.FirstDungeonRewards] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary_Previous.FirstDungeonRewards];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary.InventoryEquip] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary_Previous.InventoryEquip];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary.SkillEquip] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary_Previous.SkillEquip];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary.DungeonSelection] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary_Previous.DungeonSelection];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary.InventoryUpgrade] = primaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary_Previous.InventoryUpgrade];

        secondaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialSecondary.ShortcutEquip] = secondaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialSecondary_Previous.ShortcutEquip];
        primaryCompletions_New[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialPrimary.DailyQuest] = secondaryCompletions_Old[(int)Constants_0_4_1_RC7_Tutorial_5.TutorialSecondary_Previous.DailyQuest];

        profileData.m_tutorialProgression.m_primaryTutorialCompletions = primaryCompletions_New;
        profileData.m_tutorialProgression.m_secondaryTutorialCompletions = secondaryCompletions_New;
    }

    /// <summary>
    /// Both layouts hold the same nine ids, but DungeonSelection and SkillEquip trade places: the
    /// old order has SkillEquip at 3, and the new order has DungeonSelection at 3 and SkillEquip at
    /// 4.
    /// </summary>
    public class Constants_0_6_1_RC2_Tutorial_Skill
    {
        public enum TutorialPrimary
        {
            FirstDungeon,
            FirstDungeonRewards,
            InventoryEquip,
            DungeonSelection,
            SkillEquip,
            InventoryUpgrade,
            DailyQuest,
            OpenGachaFree,
            OpenGachaCurrency,
            Count
        }

        public enum TutorialPrimary_Previous
        {
            FirstDungeon,
            FirstDungeonRewards,
            InventoryEquip,
            SkillEquip,
            DungeonSelection,
            InventoryUpgrade,
            DailyQuest,
            OpenGachaFree,
            OpenGachaCurrency,
            Count
        }
    }

    /// <summary>
    /// Example: an old array [T,T,T,F,T,F,…], with SkillEquip false at 3 and DungeonSelection true
    /// at 4, becomes [T,T,T,T,F,F,…], with DungeonSelection true at 3 and SkillEquip false at 4.
    /// Every other flag keeps its index.
    /// </summary>
    public void ConvertSaveTo_0_6_1_RC2_Tutorial_Skill(SavableData source)
    {
        PlayerProfileData profileData = (PlayerProfileData)source;

        bool[] primaryCompletions_Old = profileData.m_tutorialProgression.m_primaryTutorialCompletions;
        bool[] primaryCompletions_New = new bool[9];

        primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.FirstDungeon] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.FirstDungeon];
        primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.FirstDungeonRewards] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.FirstDungeonRewards];
        primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.InventoryEquip] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.InventoryEquip];
        primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.DungeonSelection] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.DungeonSelection];
        primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.InventoryUpgrade] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.InventoryUpgrade];
		primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.DailyQuest] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.DailyQuest];
		primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.OpenGachaFree] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.OpenGachaFree];
        primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.OpenGachaCurrency] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.OpenGachaCurrency];
        primaryCompletions_New[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary.SkillEquip] = primaryCompletions_Old[(int)Constants_0_6_1_RC2_Tutorial_Skill.TutorialPrimary_Previous.SkillEquip];

        profileData.m_tutorialProgression.m_primaryTutorialCompletions = primaryCompletions_New;
    }
  }
}
