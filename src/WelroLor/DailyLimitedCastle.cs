/*
 * Binds one daily castle event to its saved quest progress and to its castle asset. SetupFromSave
 * looks up the progress record under the event's CastleGUID, creating one with quest 0 unlocked on
 * first run, and keeps a reference to it so later writes land in the shared save object.
 * LoadCastleData loads the castle asset on demand. InitializeUI calls it before handing the event
 * to the daily castle menu, and ReleaseCastleData drops it. Quest queries read progress bits,
 * while CompleteQuest records a result, unlocks the following quest and writes the save through
 * the manager.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class DailyLimitedCastle : DailyLimitedEvent<DailyLimitedCastleData>
    {
        private DailyLimitedCastleProgressionSaveData   m_dailyLimitedCastleProgression;

        private CastleData                              m_castleData;

        public DailyLimitedCastle(DailyLimitedCastleData dailyLimitedEventData) : base(dailyLimitedEventData)
        {
        }

        public CastleData CastleData { get { return m_castleData; } }

        public override void SetupFromSave(TimeLimitedEventSave timeLimitedEventSave)
        {
            DailyLimitedCastleSaveData dailyLimitedCastleProgression = timeLimitedEventSave.TimeLimitedEventSaveData.DailyLimitedCastle;

            string castleId = m_dailyLimitedEventData.CastleGUID;
            // Only a castle without a record gets a new one. An existing record is left as it is,
            // so reloading keeps earlier progress.
            if (!dailyLimitedCastleProgression.HasSaveData(castleId))
            {
                DailyLimitedCastleProgressionSaveData progression = dailyLimitedCastleProgression.CreateDailyLimitedCastleProgression(castleId);

                // Unlock first quest
                progression.SetQuestUnlocked(0);
            }

            // Fetched after the optional creation so both paths end holding the stored instance.
            // The manager's ResetSave calls this method again to rebind every event to a fresh
            // save.
            m_dailyLimitedCastleProgression = dailyLimitedCastleProgression.GetDailyLimitedCastleProgression(castleId);
        }

        public void LoadCastleData()
        {
            // The asset is looked up by the event's CastleGUID and cast to CastleData. Quest
            // counts and objective counts below read from this asset, so it must be loaded before
            // they are used.
            m_castleData = (CastleData)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(m_dailyLimitedEventData.CastleGUID, "Data/AssetDatabase");
        }

        public void ReleaseCastleData()
        {
            m_castleData = null;
        }

        public bool IsCastleDataLoaded()
        {
            return m_castleData != null;
        }

        public override void InitializeUI()
        {
            if (!IsCastleDataLoaded())
            {
                LoadCastleData();
            }

            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
            menuSystem.MenuTimeLimitedEvent.MenuDailyLimitedCastle.AddCastle(this);
        }

        /// <summary>
        /// The bound comes from the loaded asset's quest list, not from the save layout, so castle
        /// data must be loaded before calling this.
        /// </summary>
        public bool HasQuest(uint questIndex)
        {
            return questIndex < CastleData.Quests.Count;
        }

        public bool IsQuestUnlocked(uint questIndex)
        {
            return m_dailyLimitedCastleProgression.IsQuestUnlocked(questIndex);
        }

        public bool IsQuestCompleted(uint questIndex)
        {
            return m_dailyLimitedCastleProgression.IsQuestCompleted(questIndex);
        }

        public int GetQuestObjectiveCount(uint questIndex)
        {
            return CastleData.Quests[(int)questIndex].DungeonObjectives.Count;
        }

        public bool IsQuestObjectiveCompleted(uint questIndex, uint questObjectiveIndex)
        {
            return m_dailyLimitedCastleProgression.IsQuestObjectiveComplete(questIndex, questObjectiveIndex);
        }

        /// <summary>
        /// The three flags map to objective slots 0, 1 and 2. A false flag sets nothing, so an
        /// objective already marked complete stays complete.
        /// </summary>
        public void CompleteQuest(uint questIndex, bool questObjectiveCompleteA, bool questObjectiveCompleteB, bool questObjectiveCompleteC)
        {
            m_dailyLimitedCastleProgression.SetQuestCompleted(questIndex);
            m_dailyLimitedCastleProgression.SetQuestObjectivesComplete(questIndex, questObjectiveCompleteA, questObjectiveCompleteB, questObjectiveCompleteC);

            // Example: finishing quest 2 unlocks quest 3 if the asset lists at least four quests.
            // Finishing the last quest unlocks nothing.
            uint questUnlockedIndex = questIndex + 1;
            if (HasQuest(questUnlockedIndex))
            {
                if (!IsQuestUnlocked(questUnlockedIndex))
                {
                    m_dailyLimitedCastleProgression.SetQuestUnlocked(questUnlockedIndex);
                }
            }

            TimeLimitedEventManager.Instance.Save();
        }
    }
}
