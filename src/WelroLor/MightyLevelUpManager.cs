/*
 * Queries level-up rewards by briefly attaching callbacks to a MightyLevelUpsData. Each query
 * registers watchers, asks the data to emit the rewards of one level or of all levels, then calls
 * ClearWatchers, which removes every reward watcher on that data, including those added by other
 * callers. The queries fill caller-supplied collections for preview, grant currency to the player
 * profile and save it, list skills with their unlock level, find a game mode's unlock level, or
 * report whether a level gives a skill. Results of GetSkills and GetGameMode pass through fields
 * that each call overwrites, so one query must finish before the next starts. A separate pair of
 * watcher lists is notified when the level-up menu is shown or hidden.
 */
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public sealed class MightyLevelUpManager
    {
        #region Variables

        private MightyLevelUpsData m_levelUpsData;

        //Skills
        private bool m_hasUnlockedRewards;
        /// <summary>
        /// Set only while GetSkills runs, so AddSkillData knows which list to fill. It is null at
        /// all other times.
        /// </summary>
        private List<RichSkillData> m_skillsDataReference;

        //GameModes
        private RichGameModeData m_gameModeData;   

        //LevelUp menu watchers
        private List<OnLevelUpMenuTransitionCompleted> m_levelUpMenuAppearedWatchers = new List<OnLevelUpMenuTransitionCompleted>();
        private List<OnLevelUpMenuTransitionCompleted> m_levelUpMenuHiddenWatchers = new List<OnLevelUpMenuTransitionCompleted>();

        #endregion

        public struct RichSkillData
        {
            public int UnlockLevel;
            public SkillData SkillData;
        }

        public struct RichGameModeData
        {
            public int UnlockLevel;
            public GameModeId GameModeId;
        }

        public MightyLevelUpManager(MightyLevelUpsData mightyLevelUpsData)
        {
            m_levelUpsData = mightyLevelUpsData;
        }

        /// <summary>
        /// This preview level up rewards in order to appears in the level up menus.
        /// </summary>
        public void GetLevelUpRewards(int level, uint[] currencies, List<SkillData> skills, List<GameModeId> gameModes)
        {
            //Clear the data
            for (int i = 7; i >= 0; --i)
            {
                // Only indexes 0 through 7 are reset, so currencies needs at least eight elements.
                // A currency type whose int value is 8 or more is not reset and throws
                // IndexOutOfRangeException if the array is too short.
                currencies[i] = 0;
            }

            // Clearing makes the results replace, not extend, whatever the caller passed in.
            skills.Clear();
            gameModes.Clear();

            m_levelUpsData.RegisterCurrencyRewardWatcher((_level, currencyType, currencyQuantity) =>
            {
                // Adds instead of assigning, so two rewards of the same currency in one level sum.
                // For example, rewards of 50 and 25 leave 75 in that slot.
                currencies[(int)currencyType] += currencyQuantity;
            });

            m_levelUpsData.RegisterSkillRewardWatcher((_level, skillData) =>
            {
                skills.Add(skillData);
            });

            m_levelUpsData.RegisterGameModeRewardWatcher((_level, gameModeId) =>
            {
                gameModes.Add(gameModeId);
            });

            // The level's rewards reach the three lambdas while GetRewards runs. ClearWatchers
            // then detaches them, so later queries cannot write into the caller's collections.
            m_levelUpsData.GetRewards(level);
            m_levelUpsData.ClearWatchers();
        }

        /// <summary>
        /// Grants only currency: skill and game mode rewards of the level are still emitted, but no
        /// watcher is registered for them here.
        /// </summary>
        public void ApplyLevelUpRewards(int level)
        {
            m_levelUpsData.RegisterCurrencyRewardWatcher(RewardCurrency);
            m_levelUpsData.GetRewards(level);
            m_levelUpsData.ClearWatchers();
        }

        /// <summary>
        /// Applies first, so the added currency is in the profile when it is marked dirty and
        /// saved.
        /// </summary>
        public void SaveLevelUpRewards(int level)
        {
            ApplyLevelUpRewards(level);
            SaveRewards();
        }

        public void ShowLevelUpMenu(int level)
        {
            InitializeContent(level);
            OnLevelUpMenuAppeared();
        }

        public void HideLevelUpMenu()
        {
            OnLevelUpMenuHidden();
        }

        private void RewardCurrency(int level, MightyCurrencyType currencyType, uint currencyQuantity)
        {
            MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
            playerProfile.Resources.AddCurrency(currencyType, currencyQuantity);
        }

        private void SaveRewards()
        {
            MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
            playerProfile.IsDirty = true;
            SaveManager.Instance.Save(playerProfile);
        }

        /// <summary>
        /// The caller's list is cleared and refilled in place. It gets one entry per skill reward
        /// across all levels, in ascending level order, each tagged with the level index that
        /// emitted it.
        /// </summary>
        public void GetSkills(ref List<RichSkillData> skillsData)
        {
            m_skillsDataReference = skillsData;
            m_skillsDataReference.Clear();

            m_levelUpsData.RegisterSkillRewardWatcher(AddSkillData);

            m_levelUpsData.GetAllRewards();
            m_levelUpsData.ClearWatchers();

            // Released so the manager keeps no reference to the caller's list after the call.
            m_skillsDataReference = null;
        }

        private void AddSkillData(int level, SkillData skillData)
        {
            RichSkillData richSkillData = new RichSkillData()
            {
                UnlockLevel = level,
                SkillData = skillData
            };

            m_skillsDataReference.Add(richSkillData);
        }

        /// <summary>
        /// Example: if level 5 has one skill reward, the flag turns true during GetRewards(5) and
        /// true is returned. A level with only currency or game mode rewards returns false.
        /// </summary>
        public bool HasUnlockedSkill(int level)
        {
            m_hasUnlockedRewards = false;
            m_levelUpsData.RegisterSkillRewardWatcher(MarkSkillUnlocked);
            
            m_levelUpsData.GetRewards(level);
            
            m_levelUpsData.ClearWatchers();

            return m_hasUnlockedRewards;
        }

        private void MarkSkillUnlocked(int level, SkillData skillData)
        {
            m_hasUnlockedRewards = true;
        }

        /// <summary>
        /// UnlockLevel starts at int.MaxValue to mark the mode as not found. All levels are scanned
        /// in ascending order and each match overwrites the level, so if the mode appears at
        /// several levels the highest one is returned.
        /// </summary>
        public RichGameModeData GetGameMode(GameModeId gameModeId)
        {
            m_gameModeData = new RichGameModeData()
            {
                UnlockLevel = int.MaxValue,
                GameModeId = gameModeId
            };

            m_levelUpsData.RegisterGameModeRewardWatcher(AddGameModeData);

            m_levelUpsData.GetAllRewards();
            m_levelUpsData.ClearWatchers();

            return m_gameModeData;
        }

        private void AddGameModeData(int level, GameModeId gameModeId)
        {
            if (m_gameModeData.GameModeId == gameModeId)
            {
                m_gameModeData = new RichGameModeData()
                {
                    UnlockLevel = level,
                    GameModeId = gameModeId
                };
            }
        }

        private void InitializeContent(int level)
        {
        }      

        public void RegisterLevelUpMenuAppearedWatcher(OnLevelUpMenuTransitionCompleted watcher)
        {
            m_levelUpMenuAppearedWatchers.Add(watcher);
        }

        public void RegisterLevelUpMenuHiddenWatcher(OnLevelUpMenuTransitionCompleted watcher)
        {
            m_levelUpMenuHiddenWatchers.Add(watcher);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, so a watcher registered twice is still
        /// called once after one unregister.
        /// </summary>
        public void UnregisterLevelUpMenuAppearedWatcher(OnLevelUpMenuTransitionCompleted watcher)
        {
            m_levelUpMenuAppearedWatchers.Remove(watcher);
        }

        public void UnregisterLevelUpMenuHiddenWatcher(OnLevelUpMenuTransitionCompleted watcher)
        {
            m_levelUpMenuHiddenWatchers.Remove(watcher);
        }

        /// <summary>
        /// Clears only the menu watchers; the reward watchers belong to MightyLevelUpsData.
        /// </summary>
        public void ClearWatchers()
        {
            m_levelUpMenuAppearedWatchers.Clear();
            m_levelUpMenuHiddenWatchers.Clear();
        }

        private void OnLevelUpMenuAppeared()
        {
            // The watchers are copied first, so ones added or removed during the callbacks do
            // not change this round.
            OnLevelUpMenuTransitionCompleted[] watchers = m_levelUpMenuAppearedWatchers.ToArray();
            int count = watchers.Length;
            for (int i = 0; i < count; ++i)
            {
                watchers[i].Invoke();
            }
        }

        private void OnLevelUpMenuHidden()
        {
            OnLevelUpMenuTransitionCompleted[] watchers = m_levelUpMenuHiddenWatchers.ToArray();
            int count = watchers.Length;
            for (int i = 0; i < count; ++i)
            {
                watchers[i].Invoke();
            }
        }
    }
}
