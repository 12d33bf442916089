/*
 * Story castle catalogue: an ordered castle list plus an id-to-castle map that Initialize builds,
 * used to find the level after a given one. Initialize must run once after CastleList is filled. A
 * duplicate id, or a second call on a non-empty list, makes Dictionary.Add throw. GetNextLevel
 * steps to the next quest, or to quest 0 of the next castle, and picks the highest difficulty
 * unlocked at or below the one requested.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor 
{
	public class StoryData
	{
		private List<CastleData> m_castleList;
		public List<CastleData> CastleList { get { return m_castleList; } }

		private bool m_isInitialized;
		private Dictionary<String, CastleData> m_mapCastleIdToCastleData;
		
		public StoryData()
		{
			m_castleList = new List<CastleData>();
			m_mapCastleIdToCastleData = new Dictionary<string, CastleData>();
		}
		
		public void Initialize()
		{
			foreach(CastleData castle in m_castleList) 
			{
				m_mapCastleIdToCastleData.Add(castle.CastleId,castle);
			}
			
			m_isInitialized = true;
		}
		
		public CastleData GetCastle(int index)
		{
			// Example: index 5 with 3 castles throws, saying 5 is not in [0; 2].
			if(0 > index || m_castleList.Count <= index)
			{
				throw new System.ArgumentOutOfRangeException("index", "Invalid castle index : " + index.ToString() +" not in [0; "+(m_castleList.Count-1).ToString()+"] range!");
			}
			
			return m_castleList[index];
		}
		
		public CastleData GetCastle(string castleGUID)
		{
			// Unknown ids give null, and before Initialize every id does; a null id throws in
			// ContainsKey.
			return (m_mapCastleIdToCastleData.ContainsKey(castleGUID)? m_mapCastleIdToCastleData[castleGUID] : null);
		}
		
		public LevelDescriptionData GetNextLevel(LevelDescriptionData currentLevel) 
		{
			if(!m_isInitialized)
			{
				throw new Exception("Not initialized!");
			}
			
			if(false == m_mapCastleIdToCastleData.ContainsKey(currentLevel.CastleID))
			{
				return default(LevelDescriptionData);
			}
			
			LevelDescriptionData retVal = GetNextLevel(m_mapCastleIdToCastleData[currentLevel.CastleID], currentLevel.QuestIndex, currentLevel.CastleDifficulty);
			
			// A result that is not Initialized, such as after the last quest of the last castle,
			// falls back to the current level.
			if(false == retVal.Initialized)
			{
				retVal = currentLevel;
			}
			return retVal ;
		}
			
		public LevelDescriptionData GetNextLevel(CastleData castle, byte questIndex, StoryCastleDifficulty difficulty)
		{
			if(null == castle)
			{
				return default(LevelDescriptionData);
			}
			
			// Example: in a castle with 3 quests, index 2 becomes 3, which moves to the next
			// castle at index 0; as a byte, 255 wraps to 0.
			questIndex ++;
			if (questIndex >= castle.Quests.Count)
			{
				castle = GetNextCastle(castle);
				
				if(null == castle)
				{
					return default(LevelDescriptionData);
				}
				else
				{
					questIndex = 0;
				}
			}

			// Difficulty is chosen for the target castle, so moving to a castle where the
			// requested level is not unlocked gives a lower one.
			StoryCastleDifficulty highestDifficulty = FindHighestDifficulty(castle, difficulty);
			
			LevelDescriptionData retValue = new LevelDescriptionData(castle.CastleId, questIndex, GameModes.Story, HealPotionData.GetPotionData(GameModes.Story, highestDifficulty), highestDifficulty);
			
			return retValue;
		}
		
		public CastleData GetNextCastle(CastleData currentCastle)
		{
			// A castle not in the list gives -1, so the first castle is returned.
			int index = m_castleList.IndexOf(currentCastle);
			
			index++;
			if(m_castleList.Count <= index) 
			{
				return null;
			}
			
			return m_castleList[index];
		}
		
		private StoryCastleDifficulty FindHighestDifficulty(CastleData castle, StoryCastleDifficulty difficulty)
		{
			MightyPlayerProfile pp = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			if (!pp.IsStoryCastleUnlocked(castle.CastleId))
			{
				return StoryCastleDifficulty.NORMAL;
			}
			
			int currentDifficulty = (int)difficulty;
			// Steps down from the requested difficulty until quest 0 is unlocked there. For
			// example, a request of 2 with only 1 unlocked returns 1, and Max clamps to 0 if
			// nothing is unlocked.
			while(currentDifficulty >= 0 && !pp.IsStoryQuestUnlocked(castle.CastleId, (StoryCastleDifficulty)currentDifficulty, 0))
			{
				currentDifficulty --;
			}
			return (StoryCastleDifficulty)Mathf.Max(0, currentDifficulty);
		}
		
		public StoryCastleDifficulty FindHighestDifficultyUnlocked()
		{
			int i = 0;
			int cnt = m_castleList.Count;
			StoryCastleDifficulty hardestDifficulty = StoryCastleDifficulty.NORMAL;
			// Stops early once VERYHARD is found, since nothing ranks higher; enums compare by
			// their underlying int.
			while (i < cnt && hardestDifficulty != StoryCastleDifficulty.VERYHARD)
			{
				CastleData castle = m_castleList[i];
				StoryCastleDifficulty castleHardestDifficulty = FindHighestDifficulty(castle, StoryCastleDifficulty.VERYHARD);
				hardestDifficulty = (castleHardestDifficulty > hardestDifficulty ? castleHardestDifficulty : hardestDifficulty);

				++i;
			}
			return hardestDifficulty;
		}
	}
}
