/*
 * Describes one daily quest and turns it into a live progression objective. InstaciateQuest picks
 * an objective class from m_questType and sizes its target with GetNumberedTarget. GetReward and
 * IsUnlocked read the same player level or profile to pick a reward tier and to decide
 * availability. Each method first checks that the global data exists, and otherwise returns null,
 * zero, the first reward or false.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Extension;

namespace WelroLor
{
	[System.Serializable]
	public class DailyQuestDescriptor: MightyScriptableObject
	{
		[SerializeField]public ImplementedWatcher m_questType;
		[Header("Parameters")]
		[SerializeField]public List<DailyQuestObjective> m_objectivesList;
		[SerializeField]public MightyScriptableObject m_ScriptableParameter;
		[SerializeField]public List<DailyQuestRewardDescriptor> m_questRewardsList;

		[SerializeField]public QuestUnlockMethod m_unlockMethod;
		[SerializeField]public int m_unlockIntParameter;

		[SerializeField]public QuestRedirectMethod m_redirectMethod;

		public string m_questDescriptionLabel = "{0}";

		[SerializeField]public bool m_forcedLastDisplay;

		/// <summary>
		/// Returns null while the global data is not created, and throws NotImplementedException
		/// for any quest type without a case.
		/// </summary>
		public ProgressionObjective InstaciateQuest()
		{
			if(!MightyGlobalData.IsCreated())
				return null;
			ProgressionObjective questObjective = null;
			int l_numberedTarget = GetNumberedTarget();
			switch(m_questType)
			{
			case ImplementedWatcher.Complete_X_Quest_Objective:
				questObjective = new Complete_X_Quest_Objective{TargetValue=l_numberedTarget};
				break;
			case ImplementedWatcher.UnlockSpecifiqueCastle:
				questObjective = new Reache_Castle_Objective();
				break;
			case ImplementedWatcher.LevelUp_X_Item:
				questObjective = new LevelUp_X_Item{TargetValue=l_numberedTarget};
				break;
			case ImplementedWatcher.Complete_X_QuestHardMode_Objective:
				questObjective = new Complete_X_QuestHardMode_Objective{TargetValue=l_numberedTarget};
				break;
			case ImplementedWatcher.UseAnySkills_X_Times:
				questObjective = new UseAnySkills_X_Time{TargetValue=l_numberedTarget};
				break;
			// This target ignores the objectives list: with five available daily quests it is
			// four.
			case ImplementedWatcher.Complete_X_DailyQuests:
				List<DailyQuestDescriptor> l_allAvailableQuest = MightyGlobalData.Instance.ProgressionMonitor.GetAllAvailableDailyQuest();
				questObjective = new Complete_X_DailyQuest{TargetValue=l_allAvailableQuest.Count-1};
				break;
			case ImplementedWatcher.Open_X_Gacha:
				questObjective = new Open_X_Gacha{TargetValue=l_numberedTarget};
				break;
			case ImplementedWatcher.Kill_X_Enemies:
				questObjective = new Kill_X_Enemies{TargetValue=l_numberedTarget};
				break;
			case ImplementedWatcher.Complete_X_QuestVeryHard_Objective:
				questObjective = new Complete_X_QuestVeryHardMode_Objective{TargetValue=l_numberedTarget};
				break;
			default:
				break;
			}
			if(questObjective!=null)
			{
				// Stamps the objective with this asset's Guid and its start time in Unix epoch
				// form.
				questObjective.QuestGUID = Guid;
				questObjective.StartedTime = DateTime.Now.GetUnixEpoch() ;
			}
			else
				throw new System.NotImplementedException();
			return questObjective;
		}

		/// <summary>
		/// Keeps the last entry whose PlayerLevel is at most the current level and stops at the
		/// first entry above it, so the list must be sorted by ascending PlayerLevel. Example:
		/// levels 1, 5, 10 with targets 3, 6, 9 give a level-7 player 6. Returns 0 if no entry
		/// qualifies.
		/// </summary>
		int GetNumberedTarget()
		{
			int numberedTarget = 0;
			if(!MightyGlobalData.IsCreated())
				return 0;

			ushort level = MightyGlobalData.Instance.PlayerProfile.Experience.CurrentLevel;
			for(int i = 0; i< m_objectivesList.Count && m_objectivesList[i].PlayerLevel <= level; i++)
			{
				numberedTarget = m_objectivesList[i].NumberedTarget;
			}
			return numberedTarget;
		}

		/// <summary>
		/// Same ascending scan as GetNumberedTarget, but the first entry is returned even when its
		/// m_playerLevel is above the player's level.
		/// </summary>
		public DailyQuestRewardDescriptor GetReward()
		{
			if(m_questRewardsList==null || m_questRewardsList.Count==0)
				return new DailyQuestRewardDescriptor();

			if(!MightyGlobalData.IsCreated())
				return m_questRewardsList[0];

			MightyPlayerExperience l_playerExperience = MightyGlobalData.Instance.PlayerProfile.Experience;
			ushort level = l_playerExperience.CurrentLevel;
			DailyQuestRewardDescriptor questReward = m_questRewardsList[0];
			for(int i = 1; i< m_questRewardsList.Count && m_questRewardsList[i].m_playerLevel <= level; i++)
			{
				questReward = m_questRewardsList[i];
			}
			return questReward;
		}

		/// <summary>
		/// Unhandled methods leave the quest locked; PlayerLevel unlocks once the current level
		/// reaches m_unlockIntParameter.
		/// </summary>
		public bool IsUnlocked()
		{
			if(!MightyGlobalData.IsCreated())
				return false;

			MightyGlobalData mightyGlobalData = MightyGlobalData.Instance;
			MightyPlayerProfile mightyPlayerProfile = MightyGlobalData.Instance.PlayerProfile;
			bool isUnlocked = false;
			switch(m_unlockMethod)
			{
			case QuestUnlockMethod.Always:
				isUnlocked = true;
				break;
			case QuestUnlockMethod.HardCastleAvailable:
				
				isUnlocked = mightyPlayerProfile.IsStoryCastleDifficultyAvailable(StoryCastleDifficulty.HARD);
				break;
			case QuestUnlockMethod.VeryHardCastleUnlocked:
				
				isUnlocked = mightyPlayerProfile.IsStoryCastleDifficultyAvailable(StoryCastleDifficulty.VERYHARD);
				break;
			case QuestUnlockMethod.PlayerLevel:
				ushort level = mightyPlayerProfile.Experience.CurrentLevel;
				isUnlocked = level >= m_unlockIntParameter;
				break;
			default:
				break;
			}
			return isUnlocked;
		}
	}
	
	/// <summary>
	/// One tier of the objectives list: from PlayerLevel upwards, the quest target is
	/// NumberedTarget.
	/// </summary>
	[System.Serializable]
	public class DailyQuestObjective
	{
		public int PlayerLevel;
		public int NumberedTarget;
	}
}
