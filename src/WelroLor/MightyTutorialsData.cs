/*
 * Keeps the tuning values for all tutorials in one asset: a common group of prefabs, plus one
 * serializable group per primary tutorial. Each group is created by its field initializer, so a
 * new object starts with every group present.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace WelroLor
{
    public class MightyTutorialsData: MightyScriptableObject
    {
        public MightyTutorialsData_Common Common = new MightyTutorialsData_Common();

        public MightyTutorialsData_FirstDungeon Primary_FirstDungeon = new MightyTutorialsData_FirstDungeon();

        public MightyTutorialsData_InventoryEquip Primary_InventoryEquip = new MightyTutorialsData_InventoryEquip();

        /// <summary>
        /// Read by the skill-equip tutorial for its message text and slot index.
        /// </summary>
        public MightyTutorialsData_SkillEquip Primary_SkillEquip = new MightyTutorialsData_SkillEquip();

        public MightyTutorialsData_DungeonSelection Primary_DungeonSelection = new MightyTutorialsData_DungeonSelection();

        public MightyTutorialsData_InventoryUpgrade Primary_InventoryUpgrade = new MightyTutorialsData_InventoryUpgrade();

        public MightyTutorialsData_DailyQuest   Primary_DailyQuest  = new MightyTutorialsData_DailyQuest();

        public MightyTutorialsData_OpenGacha    Primary_OpenGacha   = new MightyTutorialsData_OpenGacha();

    }
    [System.Serializable]
    public class MightyTutorialsData_Common
    {
        public GameObject TutorialInputLayerPrefab;

        public GameObject TutorialButtonPrefab;

        public GameObject TutorialContextualMessagePrefab;
    }
    [System.Serializable]
    public class MightyTutorialsData_FirstDungeon
    {
        #region (Serialized) Members.

        public CastleData Castle;
        /// <summary>
        /// Stored as a byte, so the quest index ranges from 0 to 255.
        /// </summary>
        public byte QuestIndex;

        /// <summary>
        /// Initializer values are only defaults for a new object; values saved in the asset replace
        /// them.
        /// </summary>
        public UInt16 FirstEnemyId = 2;
        public UInt16 EnemyPackLeaderId = 4;
        public UInt16 BossId = 10;

        public AfflictionData CooldownResetAffliction;
        public AfflictionData CooldownElapsedAffliction;
        public string RewardSourceGUID;
        /// <summary>
        /// Starts empty rather than null on a new object.
        /// </summary>
        public List<SerializedDrop> Rewards = new List<SerializedDrop>();

        public float MaximumInactivity = 5f;
        public float MoveDuration = 2f;
        public float AttackDuration = 3f;
        public float DodgeAnimationDuration = 2.5f;

        #endregion
    }
    [System.Serializable]
    public class MightyTutorialsData_InventoryEquip
    {
        public string Message_EquipNewGear;
        public int WeaponIndex = 1;
    }
    [System.Serializable]
    public class MightyTutorialsData_SkillEquip
    {
        public string Message_EquipNewSkill;
        /// <summary>
        /// Indexes CollectionSkillButtons, SelectionSkillButtons and EquippedSkills; the default 1
        /// selects the second entry of each.
        /// </summary>
        public int SkillSlotIndex = 1;
    }
    [System.Serializable]
    public class MightyTutorialsData_DungeonSelection
    {
        public int CastleIndex;
        public int QuestIndex;
        public string Message_PlayNotCompletedDungeon;
        public float MessageDefaultDuration = 5f;
    }
    [System.Serializable]
    public class MightyTutorialsData_InventoryUpgrade
    {
        public int GearIndex;
        public int QuestIndex = 1;
    }
    [System.Serializable]
    public class MightyTutorialsData_DailyQuest
    {
        public string Message_OpenDailyQuestMenu;
        public string Message_ClaimRewards;
        /// <summary>
        /// Has no initializer, unlike MessageDefaultDuration, so it starts at 0.
        /// </summary>
        public float Message_ClaimRewardsDuration;
    }
    [System.Serializable]
    public class MightyTutorialsData_OpenGacha
    {
        public GachaShopPack FreeGachaShopPack;
        public GachaShopPack CurrencyGachaShopPack;
        public GameObject    CurrencyGachaPopupPrefab;
    }
}
