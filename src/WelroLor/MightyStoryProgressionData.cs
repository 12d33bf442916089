/*
 * Stores story progress as castle ids mapped to per-difficulty records, where each record packs a
 * difficulty's quest flags into one Int32 bit field. Every quest takes five bits: unlocked,
 * completed, then three objective bits, so quest q starts at bit 5q and five quests use bits 0 to
 * 24. The save converter registered here patches older save data in place.
 */
using System;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[System.Serializable]
	public class MightyStoryProgressionData : ISaveConverter
	{
		/// <summary>
		/// Keyed by castle Guid; the presence of a key is what marks a castle as unlocked.
		/// </summary>
		public SerializableDictionary<string, MightyStoryCastleProgressionData> m_CastleProgressionData = new SerializableDictionary<string, MightyStoryCastleProgressionData>();

		void ISaveConverter.RegisterSaveConverters(SaveManager saveManager)
		{
			saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_Castle_1_DungeonCount_3, ConvertSaveTo_0_4_1_RC7_Castle_1_DungeonCount_3);
		}

		/// <summary>
		/// Does nothing if the castle keyed by the first id is already present or the one keyed by
		/// the second id is absent. If quests 0 to 2 of the second castle's NORMAL difficulty are
		/// all completed, the first castle is added with a record for every difficulty and NORMAL
		/// quest 0 unlocked. In either case, quest 0 of the second castle's HARD difficulty is then
		/// unlocked.
		/// </summary>
		private static void ConvertSaveTo_0_4_1_RC7_Castle_1_DungeonCount_3(SavableData source)
		{
			var l_playerProfileData = source as PlayerProfileData;
			if (l_playerProfileData.m_storyProgressionData.m_CastleProgressionData.ContainsKey("843f1d3b56def62448aa12bdd8207d40"))
				return;

			if (!l_playerProfileData.m_storyProgressionData.m_CastleProgressionData.ContainsKey("578433300dcc4fc4ea7d13df53399b50"))
				return;

         MightyStoryCastleProgressionData l_nightmareCastleVolcanoProgressionData = l_playerProfileData.m_storyProgressionData.m_CastleProgressionData["578433300dcc4fc4ea7d13df53399b50"];

         // Find if we complete all the quest of the Normal Mode
         MightyStoryCastleDifficultyProgressionData l_normalDifficulty = l_nightmareCastleVolcanoProgressionData.m_CastleDifficultyProgressionData[(byte)StoryCastleDifficulty.NORMAL];
         bool l_normaleDifficultyCompleted = true;
         for(int i = 0; i < 3;  ++i)
         {
            l_normaleDifficultyCompleted &= l_normalDifficulty.IsQuestCompleted(i);
         }

         if (l_normaleDifficultyCompleted)
         {
            MightyStoryCastleProgressionData l_newNightmareCastleVolcanoProgressionData = new MightyStoryCastleProgressionData("843f1d3b56def62448aa12bdd8207d40");

            for( byte i = 0; i < (byte)StoryCastleDifficulty.COUNT; ++i )
            {
               MightyStoryCastleDifficultyProgressionData l_difficultyProgressionData  = new MightyStoryCastleDifficultyProgressionData();
               if( i == (byte)StoryCastleDifficulty.NORMAL )
               {
                  // Unlock the first quest of the normal mode
                  l_difficultyProgressionData.SetQuestUnlocked(0);
               }
               l_newNightmareCastleVolcanoProgressionData.m_CastleDifficultyProgressionData.Add( i, l_difficultyProgressionData );
            }

            l_playerProfileData.m_storyProgressionData.m_CastleProgressionData.Add("843f1d3b56def62448aa12bdd8207d40", l_newNightmareCastleVolcanoProgressionData);
         }

         // Unlock the first quest of the NightMare mode
         l_nightmareCastleVolcanoProgressionData.m_CastleDifficultyProgressionData[(byte)StoryCastleDifficulty.HARD].SetQuestUnlocked(0);
      }
   }

   [System.Serializable]
   public class MightyStoryCastleProgressionData : IEquatable<MightyStoryCastleProgressionData>
	{
      /// <summary>
      /// Equality compares only this id; the difficulty records are ignored.
      /// </summary>
      public string m_castleId;
		public SerializableDictionary<byte, MightyStoryCastleDifficultyProgressionData> m_CastleDifficultyProgressionData = new SerializableDictionary<byte, MightyStoryCastleDifficultyProgressionData>();

		public MightyStoryCastleProgressionData(string id)
		{
         m_castleId = id;
      }

      public bool Equals(MightyStoryCastleProgressionData other)
      {
         return other != null && m_castleId == other.m_castleId;
      }
	}

   [System.Serializable]
   public class MightyStoryCastleDifficultyProgressionData
	{
		/// <summary>
		/// Bit field holding all quest and objective flags of one difficulty; 0 means nothing is
		/// unlocked or completed.
		/// </summary>
		public Int32 m_progressionData;

      public const int     c_nbQuest             = 5;
      public const int     c_nbObjective         = 3;

      /// <summary>
      /// Bits per quest; with five quests, the highest bit used is 24.
      /// </summary>
      private const int    c_QuestLength         = 5; // Unlock - Completed - Objective 1 - Objective 2 - Objective 3

      public void Initialize()
		{
			m_progressionData = 0;
		}

      private void SetOneAt(int index)
      {
         int l_setOneValue = 1 << index;
         m_progressionData = m_progressionData | l_setOneValue;
      }

      /// <summary>
      /// Binary text of a bit field; for example, 5 gives "101".
      /// </summary>
      public static string GetDisplayBitField( int source )
      {
         return Convert.ToString(source, 2);
      }

      /// <summary>
      /// Clears the bit by subtraction, guarded by the test so an already clear bit leaves the
      /// value unchanged.
      /// </summary>
      private void SetZeroAt(int index)
      {
         int l_setZeroValue = ( 1 << index );
         if( ( m_progressionData & l_setZeroValue ) > 0 )
         {
            m_progressionData -= l_setZeroValue;
         }
      }

      private bool GetValueAt(int index)
      {
         int l_testValue = ( 1 << index );
         return (m_progressionData & l_testValue) > 0;
      }

      /// <summary>
      /// Sets bit questIndex * 5; for example, quest 2 uses bit 10.
      /// </summary>
      public void SetQuestUnlocked(int questIndex)
      {
         SetOneAt(questIndex * c_QuestLength);
      }

      public bool IsQuestUnlocked(int questIndex)
      {
         return GetValueAt(questIndex * c_QuestLength);
      }

      /// <summary>
      /// Sets bit questIndex * 5 + 1, the bit right after the quest's unlock bit.
      /// </summary>
      public void SetQuestCompleted(int questIndex)
		{
         SetOneAt(questIndex * c_QuestLength + 1);
      }

      public bool IsQuestCompleted(int questIndex)
      {
         return GetValueAt(questIndex * c_QuestLength + 1);
      }

      /// <summary>
      /// Sets bit questIndex * 5 + 2 + objectiveIndex; for example, quest 2, objective 1 is bit 13.
      /// objectiveIndex must be 0 to 2, since larger values address the next quest's bits.
      /// </summary>
      public void SetObjectiveComplete(int questIndex, int objectiveIndex)
		{
         SetOneAt(questIndex*c_QuestLength + 2 + objectiveIndex);
      }

      public bool IsObjectiveComplete(int questIndex, int objectiveIndex)
      {
         return GetValueAt(questIndex * c_QuestLength + 2 + objectiveIndex);
      }

      /// <summary>
      /// Counts the three objective bits of one quest, whether or not that quest is unlocked or
      /// completed.
      /// </summary>
      public int GetObjectivesCompletedCount(int questIndex)
      {
         int l_completedObjectivesCount = 0;
         for (int i = 0; i < c_nbObjective; ++i)
         {
            if (IsObjectiveComplete(questIndex, i))
            {
               ++l_completedObjectivesCount;
            }
         }
         return l_completedObjectivesCount;
      }
	}
}
