/*
 * Packs one castle's quest progress into the bits of a single serialized int. Each quest owns a
 * block of five bits: bit 0 is unlocked, bit 1 is completed, and bits 2 to 4 hold its three
 * objectives. The bit for quest q, slot s is therefore q * 5 + s. The public setters and getters
 * only compute that index and pass it to the private bit helpers at the end.
 */
using UnityEngine;
using System;

namespace WelroLor
{
    [Serializable]
    public sealed class DailyLimitedCastleProgressionSaveData
    {
        private const int           SAVE_PROGRESSION_VALUE_DEFAULT      = 0;
        private const uint          SAVE_QUEST_COUNT                    = 5;
        /// <summary>
        /// Width of one quest's block. With five quests, the highest bit used is 4 * 5 + 2 + 2 =
        /// 24, which fits in the int.
        /// </summary>
        private const uint          SAVE_QUEST_DATA_BIT_COUNT           = 5;
        private const uint          SAVE_QUEST_DATA_BIT_INDEX_UNLOCKED  = 0;
        private const uint          SAVE_QUEST_DATA_BIT_INDEX_FINISHED  = 1;
        private const uint          SAVE_QUEST_DATA_BIT_INDEX_OBJECTIVES = 2;
        private const uint          SAVE_QUEST_OBJECTIVE_COUNT          = 3;

        /// <summary>
        /// Starts at 0, so a new record has nothing unlocked or completed until SetQuestUnlocked is
        /// called on it.
        /// </summary>
        [SerializeField]
        private int     m_progression;

        public DailyLimitedCastleProgressionSaveData()
        {

        }

        public void SetQuestUnlocked(uint questIndex)
        {
            SetOneAt(questIndex * SAVE_QUEST_DATA_BIT_COUNT + SAVE_QUEST_DATA_BIT_INDEX_UNLOCKED);
        }

        public bool IsQuestUnlocked(uint questIndex)
        {
            return GetValueAt(questIndex * SAVE_QUEST_DATA_BIT_COUNT + SAVE_QUEST_DATA_BIT_INDEX_UNLOCKED);
        }

        public void SetQuestCompleted(uint questIndex)
        {
            SetOneAt(questIndex * SAVE_QUEST_DATA_BIT_COUNT + SAVE_QUEST_DATA_BIT_INDEX_FINISHED);
        }

        public bool IsQuestCompleted(uint questIndex)
        {
            return GetValueAt(questIndex * SAVE_QUEST_DATA_BIT_COUNT + SAVE_QUEST_DATA_BIT_INDEX_FINISHED);
        }

        public void SetQuestObjectiveComplete(uint questIndex, uint questObjectiveIndex)
        {
            // Example: quest 1, objective 2 gives 1 * 5 + 2 + 2 = 9, which is mask 512.
            SetOneAt(questIndex * SAVE_QUEST_DATA_BIT_COUNT + SAVE_QUEST_DATA_BIT_INDEX_OBJECTIVES + questObjectiveIndex);
        }

        /// <summary>
        /// Each true flag sets its objective bit. A false flag leaves that bit as it was.
        /// </summary>
        public void SetQuestObjectivesComplete(uint questIndex, bool questObjectCompleteA, bool questObjectCompleteB, bool questObjectCompleteC)
        {
            if (questObjectCompleteA)
            {
                SetQuestObjectiveComplete(questIndex, 0);
            }
            if (questObjectCompleteB)
            {
                SetQuestObjectiveComplete(questIndex, 1);
            }
            if (questObjectCompleteC)
            {
                SetQuestObjectiveComplete(questIndex, 2);
            }
        }

        public bool IsQuestObjectiveComplete(uint questIndex, uint questObjectiveIndex)
        {
            return GetValueAt(questIndex * SAVE_QUEST_DATA_BIT_COUNT + SAVE_QUEST_DATA_BIT_INDEX_OBJECTIVES + questObjectiveIndex);
        }

        public int GetCompletedObjectiveCount(uint questIndex)
        {
            int questObjectivesCompletedCount = 0;

            // Counts over the three objective slots the layout holds, not over the castle asset's
            // objective list.
            for (uint questObjectiveIndex = 0; questObjectiveIndex < SAVE_QUEST_OBJECTIVE_COUNT; ++questObjectiveIndex)
            {
                if (IsQuestObjectiveComplete(questIndex, questObjectiveIndex))
                {
                    ++questObjectivesCompletedCount;
                }
            }

            return questObjectivesCompletedCount;
        }

        // ---

        private void SetOneAt(uint index)
        {
            m_progression |= GetByteValue(index);
        }

        private void SetZeroAt(uint index)
        {
            m_progression &= ~GetByteValue(index);
        }

        private bool GetValueAt(uint index)
        {
            // A set bit yields its own mask value from the AND, so > 0 reads it as true.
            return (m_progression & GetByteValue(index)) > 0 ? true : false;
        }

        private int GetByteValue(uint index)
        {
            // Turns a bit index into its mask. Example: index 6 gives 64.
            return 1 << (int)index;
        }
    }
}
