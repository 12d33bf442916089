/*
 * A scriptable asset that stores rewards per level and hands them out through callbacks. At
 * runtime LevelUpsData holds one entry per level, each with a list of mixed reward types.
 * OnBeforeSerialize copies this into m_serializable, sorting rewards by class name into separate
 * currency, game mode and skill lists. OnAfterDeserialize rebuilds LevelUpsData from that copy and
 * points each reward back at this asset. When a level's rewards are fetched, each reward calls the
 * matching Provide method, which passes it to every watcher of that kind. Watchers stay attached
 * until ClearWatchers, so callers register, fetch, then clear.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
    [Serializable]
    public sealed class MightyLevelUpsData : MightyScriptableObject
    {
        #region Variables

        //Public
        [NonSerialized]
        public LevelUpsData<MightyLevelUpRewardData> LevelUpsData;

        //Private
        private const string SERIALIZATION_CLASS_REWARD_CURRENCY_DATA = "MightyCurrencyRewardData";
        /// <summary>
        /// Each of these constants is compared with a reward's runtime class name, without
        /// namespace. If a reward class is renamed and its constant is not updated,
        /// OnBeforeSerialize leaves that class's rewards out of the saved copy.
        /// </summary>
        private const string SERIALIZATION_CLASS_REWARD_GAMEMODE_DATA = "WelroLorModeRewardData";
        private const string SERIALIZATION_CLASS_REWARD_SKILL_DATA = "MightySkillRewardData";

        /// <summary>
        /// Only this field carries the level rewards through serialization; LevelUpsData is rebuilt
        /// from it on load.
        /// </summary>
        [SerializeField]
        private MightyLevelUpsDataSerializable m_serializable;

        [NonSerialized]
        private List<GetCurrencyReward> m_CurrencyRewardWatchers = new List<GetCurrencyReward>();
        [NonSerialized]
        private List<GetSkillReward> m_SkillRewardWatchers = new List<GetSkillReward>();
        [NonSerialized]
        private List<GetGameModeReward> m_GameModeRewardWatchers = new List<GetGameModeReward>();

        #endregion

        #region Watchers

        /// <summary>
        /// Duplicates are kept, so a watcher registered twice receives each reward twice.
        /// </summary>
        public void RegisterCurrencyRewardWatcher(GetCurrencyReward watcher)
        {
            m_CurrencyRewardWatchers.Add(watcher);
        }

        public void RegisterSkillRewardWatcher(GetSkillReward watcher)
        {
            m_SkillRewardWatchers.Add(watcher);
        }

        public void RegisterGameModeRewardWatcher(GetGameModeReward watcher)
        {
            m_GameModeRewardWatchers.Add(watcher);
        }

        /// <summary>
        /// Removes every watcher of all three kinds, whoever registered it.
        /// </summary>
        public void ClearWatchers()
        {
            m_CurrencyRewardWatchers.Clear();
            m_SkillRewardWatchers.Clear();
            m_GameModeRewardWatchers.Clear();
        }

        #endregion

        #region CurrencyReward

        public void ProvideCurrencyReward(int level, MightyCurrencyType currencyType, uint currencyQuantity)
        {
            // The count is read once before the loop, so a watcher added by a callback is not
            // called during this round.
            int count = m_CurrencyRewardWatchers.Count;
            for (int i = 0; i < count; ++i)
            {
                m_CurrencyRewardWatchers[i].Invoke(level, currencyType, currencyQuantity);
            }
        }

        #endregion

        #region SkillReward

        public void ProvideSkillReward(int level, SkillData skillData)
        {
            int count = m_SkillRewardWatchers.Count;
            for (int i = 0; i < count; ++i)
            {
                m_SkillRewardWatchers[i].Invoke(level, skillData);
            }
        }

        #endregion

        #region GameModeReward

        public void ProvideGameModeReward(int level, GameModeId gameModeId)
        {
            int count = m_GameModeRewardWatchers.Count;
            for (int i = 0; i < count; ++i)
            {
                m_GameModeRewardWatchers[i].Invoke(level, gameModeId);
            }
        }

        #endregion

        /// <summary>
        /// Visits indexes 0 to Length - 1, so the level numbers passed to watchers are array
        /// indexes. LevelUpsData must already be set, which OnAfterDeserialize does when saved data
        /// exists.
        /// </summary>
        public void GetAllRewards()
        {
            int count = LevelUpsData.LevelUps.Length;
            for (int i = 0; i < count; ++i)
            {
                GetRewards(i);
            }
        }

        public void GetRewards(int level)
        {
            LevelUpsData.GetRewards(level);
        }

        /// <summary>
        /// Points every reward of every non-null level back at this asset, which the GetReward
        /// overrides need to reach the Provide methods.
        /// </summary>
        private void SetReferenceInRewards()
        {
            int levelUpsCount = LevelUpsData.LevelUps.Length;

            for (int i = 0; i < levelUpsCount; ++i)
            {
                LevelUpData<MightyLevelUpRewardData> levelUpData = LevelUpsData.LevelUps[i];

                if (levelUpData == null)
                {
                    continue;
                }

                List<MightyLevelUpRewardData> rewards = levelUpData.Rewards;
                int count = rewards.Count;
                for (int y = 0; y < count; ++y)
                {
                    rewards[y].MightyLevelUpDataReference = this;
                }
            }
        }

        #region Editor

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();

            // When nothing was built at runtime, the previous m_serializable is left as it is, so
            // the saved data is kept.
            if (LevelUpsData == null)
            {
                return;
            }

            // A fresh container is built on each save, so it mirrors LevelUpsData exactly.
            // Capacity is set to the level count before the adds.
            m_serializable = new MightyLevelUpsDataSerializable();
            m_serializable.LevelUps.Capacity = LevelUpsData.LevelUps.Length;

            foreach (LevelUpData<MightyLevelUpRewardData> levelUpData in LevelUpsData.LevelUps)
            {
                if (levelUpData == null)
                {
                    // A null placeholder keeps each later level at its own index.
                    m_serializable.LevelUps.Add(null);
                    continue;
                }

                MightyLevelUpDataSerializable mightyLUDS = new MightyLevelUpDataSerializable();

                foreach (LevelUpRewardData reward in levelUpData.Rewards)
                {
                    // Rewards whose class name matches none of the three constants are not saved.
                    // After a reload, each level's rewards come back grouped: currency first, then
                    // game mode, then skill.
                    switch (reward.GetType().Name)
                    {
                        case SERIALIZATION_CLASS_REWARD_CURRENCY_DATA:
                            mightyLUDS.CurrencyRewardsData.Add(reward as MightyCurrencyRewardData);
                            break;
                        case SERIALIZATION_CLASS_REWARD_GAMEMODE_DATA:
                            mightyLUDS.GameModeRewardsData.Add(reward as WelroLorModeRewardData);
                            break;
                        case SERIALIZATION_CLASS_REWARD_SKILL_DATA:
                            mightyLUDS.SkillRewardsData.Add(reward as MightySkillRewardData);
                            break;
                    }
                }

                m_serializable.LevelUps.Add(mightyLUDS);
            }
        }
    
        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            // With no saved data, the current LevelUpsData, which may be null, is left unchanged.
            if (m_serializable == null || m_serializable.LevelUps == null)
            {
                return;
            }

            int lvlUpsDataCount = m_serializable.LevelUps.Count;

            // An existing instance is reused only when its array holds exactly this many levels.
            if (LevelUpsData == null || LevelUpsData.LevelUps.Length != lvlUpsDataCount)
            {
                LevelUpsData = new LevelUpsData<MightyLevelUpRewardData>(lvlUpsDataCount);
            }

            for (int i = 0; i < lvlUpsDataCount; ++i)
            {
                MightyLevelUpDataSerializable mightyLUDS = m_serializable.LevelUps[i];

                if (mightyLUDS == null)
                {
                    // A null saved level leaves its slot untouched. That slot is null in a new
                    // array, but keeps the earlier level when the array was reused.
                    continue;
                }

                // Each reward gets its back-reference before being added, so its GetReward can
                // call this asset's Provide methods.
                LevelUpData<MightyLevelUpRewardData> LUD = new LevelUpData<MightyLevelUpRewardData>();

                foreach (MightyCurrencyRewardData currencyReward in mightyLUDS.CurrencyRewardsData)
                {
                    currencyReward.MightyLevelUpDataReference = this;

                    LUD.Rewards.Add(currencyReward);
                }

                foreach (WelroLorModeRewardData gameModeReward in mightyLUDS.GameModeRewardsData)
                {
                    gameModeReward.MightyLevelUpDataReference = this;

                    LUD.Rewards.Add(gameModeReward);
                }

                foreach (MightySkillRewardData skillReward in mightyLUDS.SkillRewardsData)
                {
                    skillReward.MightyLevelUpDataReference = this;

                    LUD.Rewards.Add(skillReward);
                }

                LevelUpsData.LevelUps[i] = LUD;
            }
        }

        #endregion
    }

    #region Serializable Data

    /// <summary>
    /// Closes the generic base over the per-level record type, so m_serializable has a concrete
    /// class to hold.
    /// </summary>
    [Serializable]
    public sealed class MightyLevelUpsDataSerializable : LevelUpsDataSerializable<MightyLevelUpDataSerializable>
    {

    }
    #endregion
}
