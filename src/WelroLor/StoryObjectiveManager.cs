/*
 * Tracks per-dungeon statistics for story objectives and grants objective rewards when a story
 * dungeon ends. Initialize zeroes every tracked value, seeds the remaining-enemy and
 * remaining-chest counts from the dungeon's spawn stats, initializes the level's objectives and
 * subscribes to game events. The event handlers then update the counters and the per-flag kill
 * table that conditions read. Deinitialize must remove the subscriptions before Initialize runs
 * again. At the end of a story dungeon, objectives 0 to 2 are checked, and objectives met for the
 * first time add their drops to the run's reward pack.
 */
using System.Collections.Generic;
using UnityEngine;

using Rendavio;

namespace WelroLor
{
    [System.Serializable]
    public class StoryObjectiveManager
    {
        /// <summary>
        /// ValueCheckCondition reads this dictionary through its indexer, and Initialize writes a
        /// value for every StoryTrackedValueType.
        /// </summary>
        private SerializableDictionary<StoryTrackedValueType, float> m_trackedValues = new SerializableDictionary<StoryTrackedValueType, float>();
        public SerializableDictionary<StoryTrackedValueType, float> TrackedValues { get { return m_trackedValues; } }

        /// <summary>
        /// Maps an OR-ed enemy flag mask to the number of non-spawned kills carrying exactly that
        /// combination of flags.
        /// </summary>
        private SerializableDictionary<int, int> m_enemyKilledByFlag = new SerializableDictionary<int, int>();
        public SerializableDictionary<int, int> EnemyKilled { get { return m_enemyKilledByFlag; } }

        public const int c_objectivesNumber = 3;
        [SerializeField]
        private List<StoryObjective> m_currentObjectives = new List<StoryObjective>(c_objectivesNumber);
        public List<StoryObjective> CurrentObjectives { get { return m_currentObjectives; } }

        public void Initialize(EmptyMightyLevel currentLevel)
        {
            List<StoryObjective> objectiveList = currentLevel.LevelObjectives;
            string dungeonQuestId = currentLevel.QuestId;

            m_enemyKilledByFlag.Clear();
            System.Array valuesArray = System.Enum.GetValues(typeof(StoryTrackedValueType));
            for (int i = 0; i < valuesArray.Length; i++)
            {
                m_trackedValues[(StoryTrackedValueType)valuesArray.GetValue(i)] = 0;
            }

            m_currentObjectives.Clear();
            for (int i = 0; i < objectiveList.Count; ++i)
            {
                m_currentObjectives.Add(objectiveList[i]);

                // Initialize conditions if possible
                if (m_currentObjectives[i] != null && dungeonQuestId != "DefaultQuestId")
                {
                    m_currentObjectives[i].Initialize(dungeonQuestId, currentLevel.ObjectiveRewards[i]);
                }
            }

            // Runs after the reset, so the spawn counts replace the 0 written above for
            // EnemiesNotKilled and ChestNotOpened. It reads MightyBaseGame's current level rather
            // than the argument.
            CountElements();

            GameEventSystem g = SingletonMonoBehaviour<WelroLorSystem>.Instance.GameEvent;
            // += adds another handler on each call, so calling Initialize twice without
            // Deinitialize in between would count every event twice.
            g.d_OnEnemyDeath += EnemyDeath;
            g.d_OnPlayerDeath += CharacterDeath;
            g.d_OnPropsActivated += OnRewardingPropActivated;
        }

        private void CountElements()
        {
            EmptyMightyLevel l = MightyBaseGame.Instance.CurrentLevel;
            System.Collections.Generic.IDictionary<GameplayElementType, uint> spawnStats = l.Dungeon.GameplayElementsCount;

            m_trackedValues[StoryTrackedValueType.EnemiesNotKilled] = spawnStats[GameplayElementType.Enemy];
            m_trackedValues[StoryTrackedValueType.ChestNotOpened] = spawnStats[GameplayElementType.Chest];
        }

        public void Deinitialize()
        {
            GameEventSystem g = SingletonMonoBehaviour<WelroLorSystem>.Instance.GameEvent;
            g.d_OnEnemyDeath -= EnemyDeath;
            g.d_OnPlayerDeath -= CharacterDeath;
            g.d_OnPropsActivated -= OnRewardingPropActivated;
        }

        public void NotifyEndDungeon()
        {
            DungeonFinished();
        }

        /// <summary>
        /// Counts the dungeon as finished first, so conditions on DungeonFinished see it. The
        /// castle "DefaultCastleId" gets no objective processing. Otherwise objectives 0 to 2 are
        /// checked, so m_currentObjectives needs at least three entries (c_objectivesNumber).
        /// </summary>
        public void NotifyEndStoryDungeon()
        {
            NotifyEndDungeon();

            MightyBaseGame b = MightyBaseGame.Instance;
            EmptyMightyLevel level = b.CurrentLevel;
            string castleId = level.CastleId;
            if (castleId != "DefaultCastleId")
            {
                MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;

                this.ComputeStoryQuest(playerProfile, castleId, level.CastleDifficulty, level.QuestIndex, 0);
                this.ComputeStoryQuest(playerProfile, castleId, level.CastleDifficulty, level.QuestIndex, 1);
                this.ComputeStoryQuest(playerProfile, castleId, level.CastleDifficulty, level.QuestIndex, 2);
            }
        }

        /// <summary>
        /// The unlocked state is read before SetStoryQuestObjectiveUnlocked writes it, so drops are
        /// granted only the first time an objective is met for that castle, difficulty and quest.
        /// Later completions still set the previous-state flag and mark the profile dirty.
        /// </summary>
        private void ComputeStoryQuest(MightyPlayerProfile playerProfile, string castle, StoryCastleDifficulty difficulty, int questIndex, int objectiveKey)
        {
            StoryObjective tmpObjective = m_currentObjectives[objectiveKey];
            if (tmpObjective != null && tmpObjective.GetCompletion())
            {
                bool bAlreadyUnlocked = playerProfile.IsStoryQuestObjectiveUnlocked(
                                   castle,
                                   difficulty,
                                   questIndex,
                                   objectiveKey);

                SingletonMonoBehaviour<WelroLorSystem>.Instance.RewardPack.SetObjectivePrevState(objectiveKey, true);
                if (!bAlreadyUnlocked)
                {
                    for (int i = 0, l = tmpObjective.ObjectiveDrops.Count; i < l; i++)
                    {
                        SingletonMonoBehaviour<WelroLorSystem>.Instance.RewardPack.GatherDrop(tmpObjective.ObjectiveDrops[i]);
                    }
                }

                playerProfile.SetStoryQuestObjectiveUnlocked(
                                castle,
                                difficulty,
                                questIndex,
                                objectiveKey);

                playerProfile.IsDirty = true;
            }
        }

        public bool IsObjectiveCompleted(int objectiveIndex)
        {
            return m_currentObjectives[objectiveIndex].GetCompletion();
        }

        // objective function to register

        private void EnemyDeath(EnemyData eData, bool isSpawnedEnemy)
        {
            // Enemies with isSpawnedEnemy set are not counted in any statistic.
            if (isSpawnedEnemy)
            {
                return;
            }

            m_trackedValues[StoryTrackedValueType.EnemiesKilled]++;
            m_trackedValues[StoryTrackedValueType.EnemiesNotKilled]--;

            int key = 0;
            // An enemy without flags still counts in the kill totals but gets no entry in the
            // per-flag table.
            if (eData.m_EnemyFlags != null)
            {
                for (int i = 0; i < eData.m_EnemyFlags.Length; i++)
                {
                    key |= (int)eData.m_EnemyFlags[i];
                }

                if (!m_enemyKilledByFlag.ContainsKey(key))
                {
                    m_enemyKilledByFlag[key] = 1;
                }
                else
                {
                    m_enemyKilledByFlag[key]++;
                }
            }
        }

        /// <summary>
        /// Sums every recorded key that contains all the requested bits. Example: asking for 0b011
        /// with counts {0b011: 2, 0b111: 1, 0b001: 4} gives 3. A mask of 0 matches every key.
        /// </summary>
        public int GetKillCountByFlag(int enemyFlags)
        {
            int killCount = 0;
            foreach (KeyValuePair<int, int> pair in m_enemyKilledByFlag)
            {
                if ((pair.Key & enemyFlags) == enemyFlags)
                {
                    killCount += pair.Value;
                }
            }
            return killCount;
        }

        private void CharacterDeath()
        {
            m_trackedValues[StoryTrackedValueType.DungeonDeathCount]++;
        }

        private void DungeonFinished()
        {
            m_trackedValues[StoryTrackedValueType.DungeonFinished]++;
        }

        private void OnRewardingPropActivated(RewardingProp.RewardingPropType t)
        {
            switch (t)
            {
                case RewardingProp.RewardingPropType.Chest:
                    m_trackedValues[StoryTrackedValueType.ChestOpenned]++;
                    m_trackedValues[StoryTrackedValueType.ChestNotOpened]--;
                    break;

                case RewardingProp.RewardingPropType.Destructible:
                    m_trackedValues[StoryTrackedValueType.DestructibleDestroyed]++;
                    break;

                // COUNT throws, and values without a case leave every counter unchanged.
                case RewardingProp.RewardingPropType.COUNT:
                    throw new System.Exception("Unexpected prop type");
            }
        }
    }
}
