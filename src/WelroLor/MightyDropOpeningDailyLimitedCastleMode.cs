using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// End-of-run screen of a daily castle quest: quests come from the castle of the event that
    /// was played, always in normal difficulty, and next or retry reopen the daily castle
    /// briefing. The level played is taken by the constructor like the other modes' callers pass
    /// it; every answer is computed from the level handed to each call.
    /// </summary>
    public sealed class MightyDropOpeningDailyLimitedCastleMode : MightyDropOpeningMode
    {
        private const StoryCastleDifficulty DIFFICULTY = StoryCastleDifficulty.NORMAL;

        private readonly DailyLimitedCastle m_dailyLimitedCastle;

        public MightyDropOpeningDailyLimitedCastleMode(DailyLimitedCastle dailyLimitedCastle, LevelDescriptionData playedLevel)
        {
            m_dailyLimitedCastle = dailyLimitedCastle;
        }

        public override CastleData GetCastleData(LevelDescriptionData levelDescriptor)
        {
            return m_dailyLimitedCastle.CastleData;
        }

        public override void RedirectToNextQuest(LevelDescriptionData levelDescriptor)
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowDailyLimitedCastleQuestBriefing(GetNextLevel(levelDescriptor));
        }

        /// <summary>
        /// The next quest of the castle once it is unlocked; otherwise, and after the last quest,
        /// the same level, which means no next level.
        /// </summary>
        public override LevelDescriptionData GetNextLevel(LevelDescriptionData levelDescriptor)
        {
            uint nextQuestIndex = (uint)levelDescriptor.QuestIndex + 1;
            if (!m_dailyLimitedCastle.HasQuest(nextQuestIndex) || !m_dailyLimitedCastle.IsQuestUnlocked(nextQuestIndex))
            {
                return levelDescriptor;
            }

            return new LevelDescriptionData(m_dailyLimitedCastle.CastleData.CastleId,
                                            (byte)nextQuestIndex,
                                            GameModes.DailyLimitedCastle,
                                            HealPotionData.GetPotionData(GameModes.DailyLimitedCastle, DIFFICULTY),
                                            DIFFICULTY);
        }

        /// <summary>
        /// A quest can be replayed only while its castle's day lasts.
        /// </summary>
        public override bool IsRetryLevelAllowed(LevelDescriptionData levelDescriptor)
        {
            return m_dailyLimitedCastle.IsActive();
        }

        public override void RetryLevel(LevelDescriptionData levelDescriptor)
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowDailyLimitedCastleQuestBriefing(levelDescriptor);
        }

        public override void GetQuestObjectives(LevelDescriptionData levelDescriptor, ref List<MenuQuestObjectives.QuestObjectiveReport> questObjectives)
        {
            uint questIndex = levelDescriptor.QuestIndex;
            List<StoryObjective> objectives = m_dailyLimitedCastle.CastleData.Quests[(int)questIndex].DungeonObjectives;
            for (int i = 0; i < objectives.Count; ++i)
            {
                MenuQuestObjectives.QuestObjectiveReport objective;
                objective.Objective = objectives[i];
                objective.IsCompleted = m_dailyLimitedCastle.IsQuestObjectiveCompleted(questIndex, (uint)i);
                questObjectives.Add(objective);
            }
        }
    }
}
