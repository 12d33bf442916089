/*
 * Keeps all progression watchers and daily quests and saves them as one unit. Each watcher sits
 * both in a per-tracked-value list, which NotifyProgression walks to call ProcessEvent, and in a
 * flat active list used for saving; AddWatcher and RemoveWatcher keep the two in step. Daily
 * quests are objectives built from the descriptors given through DailyQuestList, which must be set
 * before descriptor lookups, refills or save conversion. CheckDailyQuests refills them once the
 * 24-hour window runs out, and CompleteDailyQuest pays rewards and sends notifications and
 * tracking events. A save stores watchers as a list and daily quests as indexes into it.
 */
using System;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
	[Serializable]
	[SavableFileName("Progression.sav", true)]
	public class ProgressionMonitor : Savable
	{
		/// <summary>
		/// Not saved; it is filled from outside through DailyQuestList.
		/// </summary>
		[NonSerialized]
		private List<DailyQuestDescriptor> m_AllDailyQuestDescriptor = null;
		
		/// <summary>
		/// Keyed by tracked value and not saved; SetupFromSavableObject rebuilds it by passing each
		/// saved watcher through AddWatcher.
		/// </summary>
		[NonSerialized]
		private SerializableDictionary<TrackedProgressionValue, List<ProgressionWatcher>> m_watcherDictionnary = null;
		
		// List to contain all the active watcher to easily serialize it.
		private List<ProgressionWatcher> m_activeWatchers = null;
		
		/// <summary>
		/// Reused by every GetSavableObject call, so the object returned earlier is cleared and
		/// refilled by the next call.
		/// </summary>
		private MonitorSavable m_savable = null;
		/// <summary>
		/// Entries are added together with AddWatcher and saved as their position in
		/// m_activeWatchers.
		/// </summary>
		private List<ProgressionObjective> m_CurrentDailyQuests = new List<ProgressionObjective>(c_nbDailyQuest);
		/// <summary>
		/// Seconds after the Unix epoch of the last refill; -1 puts it before the epoch, so the
		/// next check refills.
		/// </summary>
		private double m_lastDailyQuestReset = -1;
		public static TimeSpan c_dailyDuration = new TimeSpan(24,0,0);

		/// <summary>
		/// Used only as the initial list capacity; RefillAllDailyQuests puts no cap on the count.
		/// </summary>
		private const int c_nbDailyQuest = 3; //New daily Quest system, only showing 3 at the time
		
		public ProgressionMonitor()
		{
			m_savable = new MonitorSavable();
			Initialize();	
		}

		public List<DailyQuestDescriptor> DailyQuestList{
			get {return m_AllDailyQuestDescriptor;}
			set {m_AllDailyQuestDescriptor = value;}
		}

		public List<ProgressionWatcher> ActiveWatcher
		{
			get {return m_activeWatchers;}
		}
		
		/// <summary>
		/// One list is created for each enum value from 0 to 7; the lookups in AddWatcher,
		/// RemoveWatcher and NotifyProgression have no check, and a tracked value outside that
		/// range has no list here.
		/// </summary>
		private void Initialize()
		{
			// We initialize the diffent list
			int nbType = 8;
			
			m_watcherDictionnary = new SerializableDictionary<TrackedProgressionValue, List<ProgressionWatcher>>(nbType);
			
			for(int i = 0 ; i < nbType ; i++)
			{
				m_watcherDictionnary[(TrackedProgressionValue)i] = new List<ProgressionWatcher>();	
			}
			
			m_activeWatchers = new List<ProgressionWatcher>();
		}

		/// <summary>
		/// Adding the same watcher twice puts it in both lists twice, so it handles each
		/// notification twice and is saved twice.
		/// </summary>
		public void AddWatcher(ProgressionWatcher watcher)
		{	
			TrackedProgressionValue type = watcher.GetTrackedValue();
			
			// Add watcher to right list
			m_watcherDictionnary[type].Add(watcher);
			
			// Add this serializable watcher to save list
			m_activeWatchers.Add(watcher);
		}
		
		public void RemoveWatcher(ProgressionWatcher watcher)
		{
			// GetTrackedValue must return the same value as when the watcher was added, or the
			// removal looks in the wrong list.
			TrackedProgressionValue type = watcher.GetTrackedValue();
			
			// Remove watcher from right list
			m_watcherDictionnary[type].Remove(watcher);

			m_activeWatchers.Remove(watcher);
		}
		
		// Notify that a tracker has progressed
		public void NotifyProgression(TrackedProgressionValue tpt, object args=null, bool saveProgression=true)
		{
			// Every watcher registered for tpt gets args unchanged; each watcher type sets what
			// args must be.
			List<ProgressionWatcher> list = m_watcherDictionnary[tpt];

			// The count is read once, so a watcher added to this list during dispatch is not
			// called in this pass.
			for(int i = 0, listCount = list.Count; i < listCount ; i++ )
			{
				ProgressionWatcher tracker = list[i];
				tracker.ProcessEvent(args);
			}

			// With false, the change stays unsaved until some later save.
			if (saveProgression)
			{
				IsDirty = true;
				SaveManager.Instance.Save(this);
			}
		}
		
		public void CompleteDailyQuest(ProgressionObjective objective)
		{
			// Only a complete objective that is still both active and a current daily quest is
			// paid; any other call does nothing, so a second call for the same objective pays
			// nothing.
			if (objective.IsComplete() && ActiveWatcher.Contains(objective) && CurrentDailyQuests.Contains(objective))
			{
				//values to track the rewards given in this daily quest.
				string rewardType = "Error";
				// These defaults reach the tracking event unchanged when no matching reward
				// exists; for example, rewardType stays "Error" if both rewards are experience or
				// null.
				float rewardQuantity = -1f;
				float experienceAmount = -1f;
				string rewardIdentifier = String.Empty;
				
				
				// The objective leaves the save list and the current quests but stays in the
				// watcher dictionary, so it still gets ProcessEvent calls until watchers are
				// rebuilt from a save.
				ActiveWatcher.Remove(objective);
				CurrentDailyQuests.Remove(objective);
				// A descriptor must exist for the objective's QuestGUID; a null result throws at
				// GetReward.
				DailyQuestDescriptor parentObjective = GetDailyQuestDescriptor(objective);
				
				DailyQuestRewardDescriptor currentQuestReward = parentObjective.GetReward();
				
				if (currentQuestReward.m_reward1 != null) 
				{
					currentQuestReward.m_reward1.GiveReward();
					// When both rewards are non-experience, reward2 overwrites the tracking values
					// of reward1; reward1 SoftCurrency 100 with reward2 Experience 50 gives
					// "SoftCurrency", 100 and experience 50.
					SetupTrackingDailyQuestValue(currentQuestReward.m_reward1, ref rewardType, ref rewardQuantity, ref rewardIdentifier, ref experienceAmount);
				}
				
				if (currentQuestReward.m_reward2 != null) 
				{
					currentQuestReward.m_reward2.GiveReward();
					SetupTrackingDailyQuestValue(currentQuestReward.m_reward2, ref rewardType, ref rewardQuantity, ref rewardIdentifier, ref experienceAmount);
				}

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateCurrencyUI();

				// Lets watchers that count completed daily quests advance; this call also saves,
				// before the save below.
				NotifyProgression(TrackedProgressionValue.DailyQuestCompleted, objective);
				
				IsDirty = true;
				SaveManager.Instance.Save(this);
				
				string dailyQuestKey = parentObjective.Name;
				int playerLevel = -1;
				string actionID = MightyTrackingManager.GetTrackingUniqueId();
				// Each reward is tracked on its own under one shared action id, and null rewards
				// are skipped inside; the level sent is the reward descriptor's m_playerLevel, not
				// the profile level read below.
				TrackDailyQuestReward(objective.Descriptor.Name, currentQuestReward.m_playerLevel, currentQuestReward.m_reward1, actionID);
				TrackDailyQuestReward(objective.Descriptor.Name, currentQuestReward.m_playerLevel, currentQuestReward.m_reward2, actionID);
				if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
				{
					// Stays -1 when the global data singleton does not exist.
					playerLevel = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Experience.CurrentLevel;
				}
				// Float quantities are truncated to int: 2.7 becomes 2.
				MightyTrackingManager.DailyQuestEvent(dailyQuestKey,rewardType, (int)rewardQuantity, rewardIdentifier, (int)experienceAmount, playerLevel);
			}
		}
		
		/// <summary>
		/// Sends one loot tracking event per reward. Only material rewards get material, element
		/// and rarity filled in, and all other types report "None". MightyGlobalData must exist to
		/// supply the current level id.
		/// </summary>
		private static void TrackDailyQuestReward(string objective, int playerLevel, ProgressionReward reward, string actionID)
		{
			if (reward == null)
			{
				return;
			}
			
			string material = "None";
			string rarity = "None";
			string element = "None";
			int trackingType = 0;
			switch(reward.m_rewardType)
			{
				case ProgressionReward.RewardType.Material:
				{
					MaterialType mateType;
					MaterialElement mateElement;
					GearMaterial.GetMaterialDataFromID(reward.m_materialId, out mateType, out mateElement);
					rarity = GearMaterial.GetRarity(mateType).ToString();
					material = mateType.ToString();
					element = mateElement.ToString();
					break;
				}
			}
			
			// The quantity is rounded to the nearest int here, unlike the truncation used for the
			// daily quest event.
			MightyTrackingManager.LootEvent(actionID, playerLevel, SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.LevelID, objective, "DailyQuest", reward.m_rewardType.ToString(), material, trackingType, rarity, "None", UnityEngine.Mathf.RoundToInt(reward.m_quantity), "None", "None", element);
		}
		
		/// <summary>
		/// Experience rewards fill only experienceQuantity. Any other type overwrites the type and
		/// quantity, and also the id whenever m_materialId is not null, even when it is an empty
		/// string.
		/// </summary>
		private void SetupTrackingDailyQuestValue(ProgressionReward reward, ref string rewardType, ref float rewardQuantity, ref string rewardId, ref float experienceQuantity)
		{
			if (reward.m_rewardType == ProgressionReward.RewardType.Experience)
			{
				experienceQuantity = reward.m_quantity;
				return;
			}

			// Gives the enum member name, such as "HardCurrency".
			rewardType = Enum.GetName(typeof(ProgressionReward.RewardType),reward.m_rewardType);
			rewardQuantity = reward.m_quantity;
			
			if (reward.m_materialId != null) 
			{
				rewardId = reward.m_materialId;
			}
		}
		
		/// <summary>
		/// The objective leaves the save list and the current daily quests. It stays in the
		/// watcher dictionary.
		/// </summary>
		public void CancelObjective(ProgressionObjective objective)
		{
			if (ActiveWatcher.Contains(objective))
			{
				ActiveWatcher.Remove(objective);	
			}	
			m_CurrentDailyQuests.Remove(objective);
		}

		public DailyQuestDescriptor GetDailyQuestDescriptor(string guid)
		{
			// Returns null when no descriptor matches; throws if DailyQuestList was never set.
			DailyQuestDescriptor aReturn = m_AllDailyQuestDescriptor.Find(dq=>dq.Guid==guid);
			return aReturn;
		}
		public DailyQuestDescriptor GetDailyQuestDescriptor(ProgressionObjective obj)
		{
			DailyQuestDescriptor aReturn = m_AllDailyQuestDescriptor.Find(dq=>dq.Guid==obj.QuestGUID);
			return aReturn;
		}

		public List<ProgressionObjective> CurrentDailyQuests {
			get { return m_CurrentDailyQuests; }
		}

		public double LastDailyQuestReset {
			get { return m_lastDailyQuestReset; }
		}

		private bool DoesDailyNeedRefresh()
		{
			// Also true when less than a second remains, because GetTimeSpan drops fractions.
			return GetTimeSpan() <= TimeSpan.Zero;
		}

		/// <summary>
		/// Remaining time is 24 hours minus the time since the last reset. A reset 10h 30m ago
		/// gives 13:30:00. With the -1 default, the elapsed span is decades, so the result is zero
		/// or negative and a refresh follows.
		/// </summary>
		public TimeSpan GetTimeSpan()
		{
			DateTime lastReset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			lastReset = lastReset.AddSeconds(m_lastDailyQuestReset);
			TimeSpan timespan = new TimeSpan(24,0,0);
			timespan -= (DateTime.Now - lastReset);
			// Keeps only hours, minutes and seconds, so a remaining 30h 0.5s becomes 06:00:00.
			timespan = new TimeSpan(timespan.Hours, timespan.Minutes, timespan.Seconds);
			return timespan;
		}
		
		public List<DailyQuestDescriptor> GetAllAvailableDailyQuest()
		{
			// Builds a new list on each call, holding the unlocked descriptors in DailyQuestList
			// order.
			List<DailyQuestDescriptor> availables = new List<DailyQuestDescriptor>();

			for (int i = 0; i < m_AllDailyQuestDescriptor.Count; i++)
			{
				if (m_AllDailyQuestDescriptor[i].IsUnlocked())
				{
					availables.Add(m_AllDailyQuestDescriptor[i]);	
				}
			}
			
			return availables;
		}

		private bool IsQuestActive(DailyQuestDescriptor quest)
		{
			for (int i = 0; i < m_CurrentDailyQuests.Count; i++) 
			{
				// Matching is by descriptor GUID, so a refill adds at most one objective per GUID.
				if (m_CurrentDailyQuests[i].QuestGUID == quest.Guid) 
				{
					return true;
				}
			}
			
			return false;
		}

		private void RefillAllDailyQuests()
		{
			//We remove all completed quests
			int questCount = m_CurrentDailyQuests.Count;
			// Walks backwards so RemoveAt does not shift entries still to be visited. Quests that
			// are not claimable, whether unfinished or already claimed, leave both watcher lists,
			// and claimable ones survive the reset.
			for (int i = questCount-1; i > -1 ; i--) 
			{
				ProgressionObjective qo = m_CurrentDailyQuests[i];
				if(!qo.IsClaimable())
				{
					RemoveWatcher(qo);
					m_CurrentDailyQuests.RemoveAt(i);
				}
			}
			
			//fill in missing slots
			for (int i = 0, count = m_AllDailyQuestDescriptor.Count; i < count; i++) 
			{

				DailyQuestDescriptor dailyQuest = m_AllDailyQuestDescriptor[i];
				
				// Adds a fresh objective for every unlocked descriptor with no current quest of
				// its GUID, with no cap on the total.
				if ( !IsQuestActive(dailyQuest) && dailyQuest.IsUnlocked())
				{
					ProgressionObjective newObjective = dailyQuest.InstaciateQuest();

					AddWatcher(newObjective);
					m_CurrentDailyQuests.Add(newObjective);				
				}
			}
			
			//Setup the refresh date
			m_lastDailyQuestReset = Extension.DateTimeExtension.GetUnixEpoch(DateTime.Now);
			// GetTimeSpan reads the stored reset time back as seconds after the epoch, and this
			// save writes the new quests and that time together.
			IsDirty = true;
			SaveManager.Instance.Save(this);
		}

		public void CheckDailyQuests()
		{
			// Does nothing until the window has run out, so frequent calls refill at most once per
			// window.
			if (DoesDailyNeedRefresh())
			{
				RefillAllDailyQuests();
			}
		}

		public int GetNumberOfClaimableDaily()
		{
			int ClaimableQuestCount = 0;
			for(int questCount = m_CurrentDailyQuests.Count, questIndex = 0; questIndex < questCount; questIndex++)
			{
				ProgressionObjective qo = m_CurrentDailyQuests[questIndex];
				if (qo.IsClaimable())
				{
					ClaimableQuestCount++;
				}
			}
			return ClaimableQuestCount;
		}
		
		// Savable implementation
		#region Savable methods
		public override SavableData GetSavableObject()
		{
			// Both lists are cleared first because the same MonitorSavable is reused between
			// saves.
			m_savable.m_watchersList.Clear();
			m_savable.m_currentDailyQuestIndexes.Clear();

			int count = m_activeWatchers.Count;

			for( int i = 0 ; i < count ; ++i)
			{
				m_savable.m_watchersList.Add(m_activeWatchers[i].GetSavableObject());
			}
			
			// Daily quests are stored as their position in the watcher list, compared by
			// reference: active [A, B, C] with daily [C, A] saves as [2, 0], and a daily quest
			// missing from the active list saves as -1.
			count = m_CurrentDailyQuests.Count;
			for(int i = 0; i < count; i++) 
			{
				ProgressionObjective currentQuest = m_CurrentDailyQuests[i];
				int currentIndex = -1;
				
				for(int j = 0; j < m_activeWatchers.Count; j++)
				{
					if (currentQuest == m_activeWatchers[j])
					{
						currentIndex = j;
						break;
					}
				}
				
				m_savable.m_currentDailyQuestIndexes.Add(currentIndex);
			}
			
			m_savable.m_lastDailyQuestsReset = m_lastDailyQuestReset;

			return m_savable;
		}
		
		public override void SetupFromSavableObject(SavableData source)
		{
			// We restart the previous saved progression
			m_activeWatchers.Clear();
			// Initialize replaces both collections, so earlier watchers are dropped before the
			// saved ones are rebuilt.
			m_watcherDictionnary.Clear();
			Initialize();
			
			//We recrate all the previous watcher
			MonitorSavable monitorData = (MonitorSavable)source;
			
			int count = monitorData.m_watchersList.Count;
			for(int i = 0 ; i < count ; ++i)
			{
				// We recreate the watcher on the fly
				ProgressionWatcher watcher = WatcherData.GetWatcherFromData((WatcherData)monitorData.m_watchersList[i]);
				// Rebuilt in saved order so the daily quest indexes below point at the same
				// watchers; AddWatcher also refills the per-type lists.
				AddWatcher(watcher);
			}

			//we recreate the current daily quest
			for(int i = 0; i < monitorData.m_currentDailyQuestIndexes.Count; i++)
			{
				int currentIndex = monitorData.m_currentDailyQuestIndexes[i];
				// An index of -1 or past the end throws here, and the watcher must be a
				// ProgressionObjective; results are appended to whatever m_CurrentDailyQuests
				// already holds.
				ProgressionObjective currentObjective = (ProgressionObjective)m_activeWatchers[currentIndex];
				m_CurrentDailyQuests.Add(currentObjective);
			}
			
			m_lastDailyQuestReset = monitorData.m_lastDailyQuestsReset;
		}
		
		#endregion


		#region SaveConverter

		/// <summary>
		/// Registers two converters with the SaveManager, each keyed by a save version. One drops
		/// daily quest watchers whose descriptor no longer exists, and the other clears the reset
		/// time.
		/// </summary>
		public override void RegisterSaveConverters(SaveManager saveManager)
		{
			saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_NewDailyQuests, ConvertionTo_SV_0_4_1_RC7_NewDailyQuests);
			saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_ResetDailyQuests, ConvertionTo_SV_0_4_1_RC7_ResetDailyQuests);
		}
		
		private void ConvertionTo_SV_0_4_1_RC7_NewDailyQuests(SavableData source)
		{
			RemoveDailyQuestWatcherObsolet(source);
		}

		private void RemoveDailyQuestWatcherObsolet(SavableData sourceUnCasted)
		{
			MonitorSavable source = (MonitorSavable)sourceUnCasted;
			// Data with no index list keeps no watchers at all: both lists are replaced by empty
			// ones.
			if (source.m_currentDailyQuestIndexes == null)
			{
				source.m_watchersList = new List<SavableData>();
				source.m_currentDailyQuestIndexes = new List<int>();
				return;
			}
			// Goes backwards so removing entry i leaves lower indexes valid. DailyQuestList must
			// be set, and each daily entry must be an ObjectifDataSavable, or reading Guid throws.
			for (int i = source.m_watchersList.Count - 1; i > -1; i--)
			{
				SavableData data = source.m_watchersList[i];

				//Find if it's a daily quest
				if (source.m_currentDailyQuestIndexes.Contains(i))
				{
					ObjectifDataSavable objectifWatcherData = data as ObjectifDataSavable;
					DailyQuestDescriptor quest = GetDailyQuestDescriptor(objectifWatcherData.Guid);
					//check if its valid
					if (quest == null)
					{
						//remove it
						source.m_currentDailyQuestIndexes.Remove(i);
						source.m_watchersList.RemoveAt(i);
						// Shifts later indexes down after a removal: watchers [W0, W1, W2] with
						// daily [1, 2] and W1 obsolete become [W0, W2] with daily [1].
						for (int j = 0; j < source.m_currentDailyQuestIndexes.Count; j++) 
						{
							if (source.m_currentDailyQuestIndexes[j] > i)
							{
								source.m_currentDailyQuestIndexes[j] -= 1;
							}
						}
					}
				}
			}
		}
		
		private static void ConvertionTo_SV_0_4_1_RC7_ResetDailyQuests(SavableData source)
		{
			MonitorSavable monitorData = (MonitorSavable)source;
			// A reset time of -1 makes GetTimeSpan negative, so the next CheckDailyQuests refills
			// the daily quests.
			monitorData.m_lastDailyQuestsReset = -1;
		}
		
		#endregion

		/// <summary>
		/// Ranks objectives in ascending order, and ObjectiveComparer reverses it. Descriptors come
		/// from the global monitor through Descriptor, so a missing one throws. Two claimable
		/// objectives compare equal with no further tiebreak.
		/// </summary>
		public int Compare(ProgressionObjective a, ProgressionObjective b)
		{
			if (a == b)
			{
				return 0;
			}
			
			DailyQuestDescriptor aDescriptor = a.Descriptor;
			DailyQuestDescriptor bDescriptor = b.Descriptor;
			// A forced-last objective ranks lowest here and sorts to the end after negation; if
			// both are forced, a ranks lower.
			if (aDescriptor.m_forcedLastDisplay)
			{
				return -1;	
			}
			if (bDescriptor.m_forcedLastDisplay)
			{
				return 1;	
			}
			
			int aReturn = 0;
			if (a.IsClaimable())
			{
				if (b.IsClaimable())
				{
					return aReturn;	
				}
				return 1;	
			}
			else
			{
				if (b.IsClaimable())
				{
					return -1;
				}
			}
			
			// With the same claim state, higher progression ranks higher, then a later position in
			// DailyQuestList.
			float aProgress = a.GetObjectiveProgression();
			float bProgress = b.GetObjectiveProgression();
			if (aProgress != bProgress)
			{
				return aProgress > bProgress ? 1 : -1;	
			}
			
			int aIndex = m_AllDailyQuestDescriptor.IndexOf(aDescriptor);
			int bIndex = m_AllDailyQuestDescriptor.IndexOf(bDescriptor);
			if (aIndex != bIndex)
			{
				return aIndex > bIndex ? 1 : -1;
			}
			
			return 0;
		}

		private Comparison<ProgressionObjective> m_ObjectiveComparer;
		public Comparison<ProgressionObjective> ObjectiveComparer
		{
			get
			{
				if (m_ObjectiveComparer == null)
				{
					// Negating gives the display order: forced-last at the end, claimable first,
					// then higher progression, then later descriptor position first. The delegate
					// is built once and cached.
					m_ObjectiveComparer = (a, b) => { return Compare(a, b) * -1; };
				}
				return m_ObjectiveComparer;
			}
		}
	}
	
	// ----- DEFINE THE SERIALIZABLE CLASS FOR EACH SAVABLE PART
	
	[Serializable]
	public class MonitorSavable : SavableData
	{
		/// <summary>
		/// Saved watchers in active-list order; m_currentDailyQuestIndexes point into this list.
		/// </summary>
		public List<SavableData> m_watchersList = new List<SavableData>();
		public List<int> m_currentDailyQuestIndexes = new List<int>();
		/// <summary>
		/// Same seconds value as m_lastDailyQuestReset; -1 forces a refill.
		/// </summary>
		public double m_lastDailyQuestsReset = -1;
	}

	/// <summary>
	/// Base of everything the monitor dispatches to. GetTrackedValue picks the list a watcher
	/// joins, and ProcessEvent receives the notification's args, whose type depends on the tracked
	/// value.
	/// </summary>
	public abstract class ProgressionWatcher : Savable
	{
		// Notify this watcher that the related object has progressed
		public abstract void ProcessEvent ( object args );
		
		public abstract TrackedProgressionValue GetTrackedValue();
	}

	[Serializable]
	public abstract class WatcherData : SavableData
	{
		// We need to store the type of object we want to create.
		Type objectType;
		
		/// <summary>
		/// Stores the runtime type so GetWatcherFromData can create the watcher with
		/// Activator.CreateInstance, which needs a public parameterless constructor, before
		/// SetupFromSavableObject restores its state.
		/// </summary>
		public WatcherData(Type savedObjectType)
		{
			objectType = savedObjectType;	
		}
		
		public static ProgressionWatcher GetWatcherFromData(WatcherData data)
		{
			ProgressionWatcher watcher = (ProgressionWatcher) Activator.CreateInstance(data.objectType);
			watcher.SetupFromSavableObject(data);
			return watcher;
		}
	}
}
