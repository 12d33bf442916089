/*
 * Holds one player's persistent state: skill sets per element, gear stash, currencies and
 * materials, experience, energy, story progression bits, reward packs, and tutorial, drop-table
 * and gacha progression. It also provides gear upgrade, rank-up and recycle operations that check
 * and spend the shared resources pack. Story progression maps castle ids to per-difficulty
 * bit-field records. The discovered-elements array is derived from that progression rather than
 * saved, so it is recomputed on load and extended when a castle of a new element is unlocked.
 * Saving flattens the profile into one reused PlayerProfileData whose skill sets become GUID
 * strings, and loading reverses this by resolving the GUIDs through the asset database. After each
 * save made while online, the saved data is also committed to the online profile.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
   [System.Serializable]
   [Rendavio.SavableFileName("PlayerProfile.sav", true)]
   public class MightyPlayerProfile : Rendavio.Savable
   {
      /// <summary>
      /// Result of CanUpgradeGear. The top-level check runs before the currency check, so a maxed
      /// gear reports TopUpgradeLevelReached even when currency is also short.
      /// </summary>
      public enum CanUpgradeGearError
      {
         None,
         TopUpgradeLevelReached,
         NotEnoughCurrency
      }

      /// <summary>
      /// Result of CanRankUpGear. NotEnoughResources is the only case in which the caller's debts
      /// pack is filled.
      /// </summary>
      public enum CanRankUpGearError
      {
         None,
         CannotRankUp,
         NotEnoughResources,
      }

      /// <summary>
      /// Scratch pack shared by every profile instance and excluded from serialization.
      /// GetRankUpCost overwrites it through ref in both CanRankUpGear and RankUpGear, so it only
      /// ever holds the cost from the most recent of those calls.
      /// </summary>
      [System.NonSerialized]
      static private MightyResourcesPack  s_gearUpgradeCostPack       = new MightyResourcesPack();

      public LevelDescriptor LevelDescriptor;
      public LevelDescriptionData LevelDescriptionData;
      public string Name = string.Empty;
      [SerializeField]
      private MightySkillSets m_skillSets = new MightySkillSets();
      [SerializeField]
      private MightyPlayerStash m_stash = new MightyPlayerStash();
      [SerializeField]
      private MightyResourcesPack m_resources = new MightyResourcesPack();
      /// <summary>
      /// Experience and energy are carried through PlayerProfileData in GetSavableObject and
      /// SetupFromSavableObject; energy is saved as stock plus last refill time.
      /// </summary>
      private MightyPlayerExperience m_experience = new MightyPlayerExperience();
      private EnergyManager m_energyManager = new EnergyManager();
      private List<System.Action> m_skillChangedListener = new List<System.Action>();
      [SerializeField]
      private MightyStoryProgressionData m_storyProgression = new MightyStoryProgressionData();
      /// <summary>
      /// Indexed by (int)GearElement. It is rebuilt by ComputeElementsDiscovered on load and in
      /// SetupDefaultStash, and set one element at a time in UnlockStoryCastle.
      /// </summary>
      private bool[] m_elementsDiscovered = new bool[(int)GearElement.Count];
      private RewardPackCollection m_rewardPacks = new RewardPackCollection();
      [SerializeField]
      private MightyPlayerTutorialProgression m_tutorialProgression = new MightyPlayerTutorialProgression();
      private DropTableProgression m_dropTableProgression = new DropTableProgression();
      private GachaProgression m_gachaProgression = new GachaProgression();

      /// <summary>
      /// Same value as GetMetascore; both read the equipped gear score from the stash.
      /// </summary>
      public float Metascore
      {
         get { return Stash.GetEquippedGearMetascore(); }
      }

      public float GetMetascore()
      {
         return Stash.GetEquippedGearMetascore();
      }

      /// <summary>
      /// The set is chosen by the stash's current equipment preset, so changing the preset changes
      /// which array is returned.
      /// </summary>
      public SkillData[] EquippedSkills
      {
         get { return m_skillSets.GetSet(m_stash.EquipmentPreset); }
      }

      /// <summary>
      /// Only the slot whose index equals CurrentLevel - 1 can make this false. For example, at
      /// level 2 an empty slot 1 returns false while an empty slot 3 is ignored, and a level past
      /// the array length always yields true.
      /// </summary>
      public bool HasAllSkillsEquipped()
      {
         SkillData[] l_equippedSkills = EquippedSkills;
         for (int i = 0; i < l_equippedSkills.Length; ++i)
         {
            if (l_equippedSkills[i] == null && Experience.CurrentLevel == (i + 1) )
            {
               return false;
            }
         }
         return true;
      }

      public MightyPlayerStash Stash
      {
         get { return m_stash; }
      }

      /// <summary>
      /// Recomputes discovered elements from story progression, then unlocks the stash's equipment
      /// preset for each discovered element. Neutral is included, since ComputeElementsDiscovered
      /// always marks it.
      /// </summary>
      public void SetupDefaultStash()
      {
         m_elementsDiscovered = ComputeElementsDiscovered(m_storyProgression);
         for (int iEle = 0; iEle < (int)GearElement.Count; ++iEle)
         {
            if (!m_elementsDiscovered[iEle])
               continue;
            m_stash.OnUnlockEquipmentPreset((GearElement)iEle, m_stash);
         }
      }

      /// <summary>
      /// Applies nbUpgrade single-level upgrades, re-running CanUpgradeGear before each one and
      /// throwing on the first error. Currency is spent once after the loop, as the sum of the
      /// per-step costs, and a levelup tracking event is then sent with that total.
      /// </summary>
      public void UpgradeGear(Gear gear, uint nbUpgrade = 1)
      {
         uint      initialNbUpgrade        = nbUpgrade;
         uint      costSpent               = 0;
         while (nbUpgrade > 0)
         {
            MightyPlayerProfile.CanUpgradeGearError l_upgradeError   = CanUpgradeGear(gear);
            bool l_upgradeOk = (l_upgradeError == MightyPlayerProfile.CanUpgradeGearError.None);

            if (!l_upgradeOk)
            {
               throw (new System.Exception("Gear upgrade error : " + l_upgradeError));     
            }
                        
            // The step cost is taken before gear.Upgrade(), so it prices the level being bought
            // from the gear's current state.
            costSpent                                      += GearSystemData.ComputeUpgradeCost(gear, 1);
            gear.Upgrade();

            --nbUpgrade;
         }

         // Read after the loop, so the spend record carries the gear's state after all upgrades.
         MightyTrackingManager.GearTrackingData   trackingData    = gear.GetTrackingData();
         Resources.SpendCurrency(MightyCurrencyType.Soft, costSpent, "upgrade_gear", "upgrade", initialNbUpgrade, "null", trackingData);
         string                                          transactionId  = MightyTrackingManager.GetTrackingUniqueId();
         MightyTrackingManager.GearUpgradeEvent(transactionId, "levelup", (int)costSpent, gear.GetTrackingData());
      }

      /// <summary>
      /// Affordability is checked for one level only: ComputeUpgradeCost(gear, 1) against the soft
      /// currency balance.
      /// </summary>
      public MightyPlayerProfile.CanUpgradeGearError CanUpgradeGear(Gear gear)
      {
         if (!gear.CanUpgrade())
         {
            return MightyPlayerProfile.CanUpgradeGearError.TopUpgradeLevelReached;
         }

         uint l_upgradeCost = GearSystemData.ComputeUpgradeCost(gear, 1);
         if (!Resources.HasEnoughCurrency(MightyCurrencyType.Soft, l_upgradeCost))
         {
            return MightyPlayerProfile.CanUpgradeGearError.NotEnoughCurrency;
         }
         return MightyPlayerProfile.CanUpgradeGearError.None;
      }

      /// <summary>
      /// Finds how many levels the soft currency balance can pay for in one go, up to the cap for
      /// the gear's rank, and returns the resulting upgrade level with the price of that many
      /// levels. On a gear that cannot upgrade, the current level and an empty pack are returned.
      /// </summary>
      public void ComputeUpgradeMax(Gear gear, out MightyResourcesPack cost, out ushort upgradeLevel)
      {
         cost = new MightyResourcesPack();
         upgradeLevel = gear.UpgradeLevel;
         if (!gear.CanUpgrade())
            return;

         // Levels left before the cap for the gear's current rank.
         ushort l_upgradeMax  = System.Convert.ToUInt16(GearSystemData.GetMaxUpgrade(gear.RankLevel) - gear.UpgradeLevel);
         uint l_levelUpCost   = GearSystemData.ComputeUpgradeCost(gear, 1);

         // Each pass prices i levels at once and stops at the first unaffordable count, backing
         // off to i - 1. Example: level 3 with a cap of 10 leaves 7 levels; if 4 levels are
         // unaffordable, i becomes 3, the result is level 6, and the cost is the price of 3 levels
         // held in l_levelUpCost. If the loop never stops early, the full count and its price are
         // returned. With one level left, the loop is skipped and exactly one level is returned.
         for (int i = 2; i <= l_upgradeMax; ++i)
         {
            uint l_nextLevelUpCost  = GearSystemData.ComputeUpgradeCost(gear, i);
            uint l_cumulativeCost   = l_nextLevelUpCost;
            if (!Resources.HasEnoughCurrency(MightyCurrencyType.Soft, l_cumulativeCost))
            {
               i--;
               upgradeLevel = System.Convert.ToUInt16((int)upgradeLevel + i);
               cost.AddCurrency(MightyCurrencyType.Soft, l_levelUpCost);
               return;
            }
            l_levelUpCost = l_nextLevelUpCost;
         }

         upgradeLevel = System.Convert.ToUInt16((int)upgradeLevel + l_upgradeMax);
         cost.AddCurrency(MightyCurrencyType.Soft, l_levelUpCost);
      }

      /// <summary>
      /// Pays the rank-up cost from the shared scratch pack and ranks the gear up. It then sends
      /// one rankup event and one materials-used event per non-zero material cell, all sharing one
      /// transaction id. Affordability is not checked here; CanRankUpGear does that.
      /// </summary>
      public void RankUpGear(Gear gear)
      {
         // Refills the shared scratch pack, replacing whatever CanRankUpGear left in it.
         GearSystemData.GetRankUpCost(gear, ref s_gearUpgradeCostPack);

         // Read before RankUp, so the payment record carries the gear's pre-rank-up state while
         // the events below read it afterwards.
         MightyTrackingManager.GearTrackingData   trackingData    = gear.GetTrackingData();
         Resources.PayCost(s_gearUpgradeCostPack, "rank_up_gear", "upgrade", "null", trackingData);
         gear.RankUp();
         string                                   transactionId   = MightyTrackingManager.GetTrackingUniqueId();
         MightyTrackingManager.GearUpgradeEvent(transactionId, "rankup", (int)s_gearUpgradeCostPack.SoftCurrency, gear.GetTrackingData());

         //track materials used for gear upgrade
         for (MaterialType materialType = MaterialType.A_1; materialType < MaterialType.Count; ++materialType)
         {
            for (MaterialElement materialElement = MaterialElement.Universal; materialElement < MaterialElement.Count; ++materialElement)
            {
               // Walks every material type and element cell of the cost, skipping zero cells. The
               // stock reported alongside is read after PayCost, so it is the balance left after
               // paying.
               uint l_materialCost = s_gearUpgradeCostPack.Materials[(int)materialType, (int)materialElement];
               if (l_materialCost == 0)
               {
                  continue;
               }

               MightyTrackingManager.MaterialsUsedEvent(transactionId,
               materialType, materialElement, (int)l_materialCost,
               (int)Resources.Materials[(int)materialType, (int)materialElement], gear.GetTrackingData());
            }
         }
      }

      /// <summary>
      /// Returns None only when the gear can rank up and the resources contain the full cost. On
      /// NotEnoughResources, debtsPack is reset and filled with what is missing; in the other cases
      /// it is left as passed.
      /// </summary>
      public MightyPlayerProfile.CanRankUpGearError CanRankUpGear(Gear gear, ref MightyResourcesPack debtsPack)
      {
         if (!gear.CanRankUp())
         {
            return MightyPlayerProfile.CanRankUpGearError.CannotRankUp;
         }

         GearSystemData.GetRankUpCost(gear, ref s_gearUpgradeCostPack);
         if (!Resources.Contains(s_gearUpgradeCostPack))
         {
            debtsPack.Reset();
            MightyResourcesPack.ComputeDebts(Resources, s_gearUpgradeCostPack, ref debtsPack);
            return MightyPlayerProfile.CanRankUpGearError.NotEnoughResources;
         }
         return MightyPlayerProfile.CanRankUpGearError.None;
      }

      /// <summary>
      /// A gear equipped elsewhere cannot be recycled; every other gear can.
      /// </summary>
      public bool CanRecycleGear(Gear gear)
      {
         if (gear.IsEquippedElsewhere) return false;
         return true;
      }

      /// <summary>
      /// Adds the recycle results' resources to the profile, then removes the gear from the stash.
      /// It throws before either step when CanRecycleGear rejects the gear.
      /// </summary>
      public void RecycleGear(Gear gear, GearRecycleResults recycleResults)
      {
         if (!CanRecycleGear(gear))
         {
            throw new System.Exception("Trying to recycle a gear that cannot be recycled!");
         }

         recycleResults.RewardResourcesPack(Resources);
         Stash.RemoveStuffFromStash(gear);
      }

      public MightyResourcesPack Resources
      {
         get { return m_resources; }
      }

      public MightyPlayerExperience Experience
      {
         get { return m_experience; }
      }

      public EnergyManager Energy
      {
         get { return m_energyManager; }
      }
      
      /// <summary>
      /// Duplicate registrations are ignored, so a watcher is invoked at most once per
      /// notification.
      /// </summary>
      public void RegisterSkillChangedWatcher(System.Action watcher)
      {
         if( !m_skillChangedListener.Contains(watcher) )
         {
            m_skillChangedListener.Add( watcher );
         }
      }

      public void UnregisterSkillChangedWatcher( System.Action watcher )
      {
         if( m_skillChangedListener.Contains(watcher) )
         {
            m_skillChangedListener.Remove(watcher);
         }
      }

      /// <summary>
      /// The count is captured once before the loop, so watchers added during a notification are
      /// not invoked until the next one.
      /// </summary>
      public void NotifySkillChanged()
      {
         for( int i = m_skillChangedListener.Count, j = 0; j < i; ++j )
         {
            m_skillChangedListener[j].Invoke();
         }
      }

      public bool HasDiscoveredElement( GearElement element )
      {
         return m_elementsDiscovered[(int)element];
      }

      /// <summary>
      /// Counts true entries. Neutral is always among them once ComputeElementsDiscovered has run.
      /// </summary>
      public int GetDiscoveredElementsCount()
      {
         int l_discoveredElementCount     = 0;

         foreach(bool l_discovered in m_elementsDiscovered)
         {
            l_discoveredElementCount += ( l_discovered ? 1 : 0 );
         }

         return l_discoveredElementCount;
      }

      //------------- MIGHTY STORY PROGRESSION -------------------
      public string UnlockStoryCastle(CastleData castleData)
      {
         // Registers the castle under its Guid with one empty record per difficulty, keyed by
         // bytes 0 to COUNT-1 as GetStoryDifficultyProgressionData expects, then reports
         // CastleReached. A castle whose element is new also unlocks that element's equipment
         // preset and marks the element discovered. Returns the castle id.
         string         l_castleId  = castleData.Guid;
         MightyStoryCastleProgressionData l_storyCastleProgression   = new MightyStoryCastleProgressionData(castleData.Guid);
         m_storyProgression.m_CastleProgressionData.Add(l_castleId, l_storyCastleProgression);

         for( byte i = 0; i < (byte)StoryCastleDifficulty.COUNT; ++i )
         {
            MightyStoryCastleDifficultyProgressionData l_difficultyProgressionData  = new MightyStoryCastleDifficultyProgressionData();
            l_storyCastleProgression.m_CastleDifficultyProgressionData.Add( i, l_difficultyProgressionData );
         }

         //Notify castle reached progression
         Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.CastleReached, l_castleId);
         
         int l_castleElement = (int) castleData.Element;
         // Only the first castle of an element reaches OnUnlockEquipmentPreset; the flag is set
         // afterwards so later castles of that element skip it.
         if (!m_elementsDiscovered[l_castleElement])
         {
            OnUnlockEquipmentPreset(castleData.Element);
            m_elementsDiscovered[l_castleElement] = true;
         }

         return l_castleId;
      }

      /// <summary>
      /// Unlocks the element's preset in the stash and seeds that element's skill set from the
      /// current Neutral set.
      /// </summary>
      private void OnUnlockEquipmentPreset(GearElement element)
      {
         m_stash.OnUnlockEquipmentPreset(element);
         m_skillSets.ReplaceSet(element, m_skillSets.GetSet(GearElement.Neutral));
      }

      /// <summary>
      /// A castle counts as unlocked when it is present in the castle dictionary; quest unlock bits
      /// are tracked separately.
      /// </summary>
      public bool IsStoryCastleUnlocked(string castleId)
      {
         return m_storyProgression.m_CastleProgressionData.ContainsKey(castleId);
      }

      /// <summary>
      /// The castle must already be unlocked, because the lookup indexes the dictionary directly.
      /// The same holds for the quest and objective accessors below.
      /// </summary>
      public void UnlockStoryQuest(string castleId
         , StoryCastleDifficulty castleDifficulty
         , int questIndex)
      {
         MightyStoryCastleDifficultyProgressionData l_storyDifficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);
         l_storyDifficultyProgressionData.SetQuestUnlocked(questIndex);
      }

      public void CompleteStoryQuest(string castleId
         , StoryCastleDifficulty castleDifficulty
         , int questIndex)
      {
         MightyStoryCastleDifficultyProgressionData l_storyDifficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);
         l_storyDifficultyProgressionData.SetQuestCompleted(questIndex);
      }

      public bool IsStoryQuestUnlocked( string castleId
         , StoryCastleDifficulty castleDifficulty
         , int questIndex )
      {
         MightyStoryCastleDifficultyProgressionData l_storyDifficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);
         return l_storyDifficultyProgressionData.IsQuestUnlocked(questIndex);
      }

      public bool IsStoryQuestCompleted( string castleId
         , StoryCastleDifficulty castleDifficulty
         , int questIndex )
      {
         MightyStoryCastleDifficultyProgressionData l_storyDifficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);
         return l_storyDifficultyProgressionData.IsQuestCompleted(questIndex);
      }

      /// <summary>
      /// Reads the objective completion bit, which is the same bit that
      /// SetStoryQuestObjectiveUnlocked sets.
      /// </summary>
      public bool IsStoryQuestObjectiveUnlocked( string castleId
         , StoryCastleDifficulty castleDifficulty
         , int questIndex
         , int objectiveIndex )
      {
         MightyStoryCastleDifficultyProgressionData l_storyDifficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);
         return l_storyDifficultyProgressionData.IsObjectiveComplete(questIndex, objectiveIndex);
      }

      public void SetStoryQuestObjectiveUnlocked( string castleId
         , StoryCastleDifficulty castleDifficulty
         , int questIndex
         , int objectiveIndex )
      {
         MightyStoryCastleDifficultyProgressionData l_storyDifficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);
         l_storyDifficultyProgressionData.SetObjectiveComplete(questIndex, objectiveIndex);
      }

      /// <summary>
      /// Fraction, from 0 to 1, of the difficulty's 15 objectives that are complete within unlocked
      /// quests.
      /// </summary>
      public float GetStoryCastleDifficultyProgression( string castleId, StoryCastleDifficulty castleDifficulty )
      {
         MightyStoryCastleDifficultyProgressionData l_storyDifficultyProgressionData  = GetStoryDifficultyProgressionData(castleId, castleDifficulty);
         return GetStoryCastleDifficultyProgression(l_storyDifficultyProgressionData);
      }

      /// <summary>
      /// A difficulty is available when quest 0 of it is unlocked in any unlocked castle; with no
      /// castles the result is false.
      /// </summary>
      public bool IsStoryCastleDifficultyAvailable( StoryCastleDifficulty difficulty )
      {
         foreach (var l_castleProgression in m_storyProgression.m_CastleProgressionData)
         {
            if (IsStoryQuestUnlocked(l_castleProgression.Key, difficulty, 0))
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Returns 0 for a castle that is not unlocked. Otherwise it sums completed objectives over
      /// all c_nbQuest quests of the difficulty, regardless of their unlock bits.
      /// </summary>
      public int GetStoryCastleObjectivesCompletedCount(string castleId, StoryCastleDifficulty castleDifficulty)
      {
         int l_completedObjectivesCount = 0;

         if (IsStoryCastleUnlocked(castleId))
         {
            MightyStoryCastleDifficultyProgressionData l_storyDifficultyProgressionData = GetStoryDifficultyProgressionData(castleId, castleDifficulty);
            for (int i = 0; i < MightyStoryCastleDifficultyProgressionData.c_nbQuest; ++i)
            {
               l_completedObjectivesCount += l_storyDifficultyProgressionData.GetObjectivesCompletedCount(i);
            }
         }
         return l_completedObjectivesCount;
      }
      
      /// <summary>
      /// Static, so it works on any progression data, including freshly loaded data. Neutral is
      /// marked first, then each castle id is resolved through the asset database to its CastleData
      /// and that castle's element is marked.
      /// </summary>
      public static bool[] ComputeElementsDiscovered(MightyStoryProgressionData progression)
      {
         bool[] l_elementsDiscovered = new bool[(int)GearElement.Count];
         l_elementsDiscovered[(int)GearElement.Neutral] = true;//Neutral is discovered by default

         foreach (var castleProgression in progression.m_CastleProgressionData)
         {
            string l_castleId = castleProgression.Key;
            CastleData l_castleData = (CastleData)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(l_castleId, "Data/AssetDatabase");
            GearElement l_element = l_castleData.Element;

            l_elementsDiscovered[(int)l_element] = true;
         }
         return l_elementsDiscovered;
      }

      //------------- INTERNAL STORY PROGRESSION ---------------------
      private MightyStoryCastleProgressionData GetStoryCastleProgressionData(string castleId)
      {
         // Dictionary indexer, so the castle must already be registered.
         return m_storyProgression.m_CastleProgressionData[castleId];
      }

      private MightyStoryCastleDifficultyProgressionData GetStoryDifficultyProgressionData(string castleId, StoryCastleDifficulty castleDifficulty )
      {
         MightyStoryCastleProgressionData l_storyProgressionData = GetStoryCastleProgressionData(castleId);
         // Difficulty records are keyed by the enum's byte value, matching the keys created in
         // UnlockStoryCastle.
         return l_storyProgressionData.m_CastleDifficultyProgressionData[(byte)castleDifficulty];
      }

      /// <summary>
      /// Mean of the per-difficulty fractions; a castle with no difficulty records counts as fully
      /// progressed (1). Example: fractions 1.0, 0.4 and 0 average to about 0.47.
      /// </summary>
      private float GetStoryCastleProgression( MightyStoryCastleProgressionData castleProgressionData )
      {
         int l_nbDifficulty = castleProgressionData.m_CastleDifficultyProgressionData.Count;
         if( l_nbDifficulty == 0 )
         {
            return 1;
         }

         float l_completedDrift = 0;
         foreach (var difficultyProgressionDataPair in castleProgressionData.m_CastleDifficultyProgressionData)
         {
            l_completedDrift += GetStoryCastleDifficultyProgression(difficultyProgressionDataPair.Value);
         }
         return l_completedDrift / l_nbDifficulty;
      }

      /// <summary>
      /// Counts completed objective bits only in unlocked quests, over 5 quests of 3 objectives,
      /// and divides by 15. Example: 6 completed objectives across unlocked quests give 0.4, while
      /// objectives in a locked quest add nothing.
      /// </summary>
      private float GetStoryCastleDifficultyProgression(MightyStoryCastleDifficultyProgressionData castleDifficultyProgressionData)
      {
         float l_numberOfCompletedObjectives = 0;
         for (int i = 0; i < 5; ++i)
         {
            if (castleDifficultyProgressionData.IsQuestUnlocked(i))
            {
               for (int j = 0; j < 3; ++j)
               {
                  l_numberOfCompletedObjectives += (castleDifficultyProgressionData.IsObjectiveComplete(i, j)) ? 1 : 0;
               }
            }
         }

         int l_totalNumberOfObjectives = (5 * 3);
         return l_numberOfCompletedObjectives / l_totalNumberOfObjectives;
      }

      /// <summary>
      /// Counts completed-quest bits across every castle and difficulty, ignoring unlock bits.
      /// </summary>
      public int GetStoryQuestsCompletedCount()
      {
         int l_questsCompletedCount = 0;
         foreach (var castleProgression in m_storyProgression.m_CastleProgressionData)
         {
            MightyStoryCastleProgressionData l_castleData = castleProgression.Value;
            foreach (var difficultyProgression in l_castleData.m_CastleDifficultyProgressionData)
            {
               MightyStoryCastleDifficultyProgressionData l_difficultyData = difficultyProgression.Value;

               for (int j = 0; j < 5; ++j)
               {
                  if (l_difficultyData.IsQuestCompleted(j))
                  {
                     ++l_questsCompletedCount;
                  }
               }
            }
         }
         return l_questsCompletedCount;
      }

      public RewardPackCollection RewardPacks
      {
         get
         {
            return m_rewardPacks;
         }
      }

      public MightyPlayerTutorialProgression TutorialProgression
      {
         get
         {
            return m_tutorialProgression;
         }
      }

      public DropTableProgression DropTableProgression
      {
         get
         {
            return m_dropTableProgression;
         }
      }

      public GachaProgression GachaProgression
      {
         get
         {
            return m_gachaProgression;
         }
      }

      /// <summary>
      /// Single save buffer reused by every GetSavableObject call. Its fields are overwritten each
      /// time, and reward packs are cleared first so repeated saves do not accumulate entries.
      /// </summary>
      private PlayerProfileData m_profileData = new PlayerProfileData();
      public override Rendavio.SavableData GetSavableObject()
      {
            // Skill sets are saved as one GUID string per slot, indexed [element][slot]. Empty
            // slots stay null, which the loader skips.
            m_profileData.m_skillSets = new string[(int) GearElement.Count][];
            for (int i = 0; i < (int) GearElement.Count; ++i)
            {
               m_profileData.m_skillSets[i] = new string[MightySkillSets.SetCount];
               SkillData[] l_skillSet = m_skillSets.GetSet((GearElement)i);
               for (int j = 0; j < l_skillSet.Length; ++j)
               {
                  if (l_skillSet[j] != null)
                  {
                     m_profileData.m_skillSets[i][j] = l_skillSet[j].Guid;
                  }
               }
            }
            m_profileData.m_stash = m_stash;
            m_profileData.m_resources = m_resources;
            m_profileData.m_experience = m_experience;
            m_profileData.m_storyProgressionData = m_storyProgression;
            m_profileData.m_rewardPacks.Clear();
            m_profileData.m_rewardPacks.AddRange(RewardPacks);
            m_profileData.m_levelDescriptor = this.LevelDescriptor;
            m_profileData.m_levelDescriptionData = this.LevelDescriptionData;
            m_profileData.m_tutorialProgression = TutorialProgression;
            m_profileData.m_dropTableProgression = this.DropTableProgression;
            m_profileData.m_gachaProgression = this.GachaProgression;
            m_profileData.m_name = Name;
            m_profileData.m_energyStock = m_energyManager.EnergyStock;
            m_profileData.m_lastEnergyRefillTime = m_energyManager.LastRefillTime;
            return m_profileData;
      }


		/// <summary>
		/// Rebuilds the profile from saved data. Discovered elements are recomputed only after the
		/// story progression has been replaced. The stash and resources get their post-load hooks
		/// (UpdateAllGears, OndeserializeAction) right after assignment.
		/// </summary>
		public override void SetupFromSavableObject(Rendavio.SavableData source)
		{
            PlayerProfileData l_profileData = (PlayerProfileData)source;

            m_skillSets.Clear();
            // Each non-empty GUID is resolved through the asset database and written into the
            // array GetSet returns for that element. Null or empty entries leave the slot as Clear
            // left it.
            for (int i = 0; i < l_profileData.m_skillSets.Length; ++i)
            {
               string[] l_skillSetIds = l_profileData.m_skillSets[i];
               SkillData[] l_skillSet = m_skillSets.GetSet((GearElement) i);
               for (int j = 0; j < l_skillSetIds.Length; ++j)
               {
                   if (string.IsNullOrEmpty(l_skillSetIds[j]))
                   {
                      continue;
                   }
                  SkillData l_data = (SkillData)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(l_skillSetIds[j], "Data/AssetDatabase");
                   l_skillSet[j] = l_data;
               }
            }
            m_stash = l_profileData.m_stash;
            m_stash.UpdateAllGears();
            m_resources = l_profileData.m_resources;
            m_resources.OndeserializeAction();
            m_storyProgression = l_profileData.m_storyProgressionData;
            m_experience = l_profileData.m_experience;
	   	   
            m_elementsDiscovered = ComputeElementsDiscovered(m_storyProgression);

            m_rewardPacks.Clear();
            m_rewardPacks.AddRange(l_profileData.m_rewardPacks);

				    m_tutorialProgression = l_profileData.m_tutorialProgression;
				    m_dropTableProgression = l_profileData.m_dropTableProgression;
                    m_gachaProgression = l_profileData.m_gachaProgression;
            this.LevelDescriptor = l_profileData.m_levelDescriptor;
            this.LevelDescriptionData = l_profileData.m_levelDescriptionData;
                Name = l_profileData.m_name;
            m_energyManager.Restore(l_profileData.m_energyStock, l_profileData.m_lastEnergyRefillTime);
            
		}

		/// <summary>
		/// Registers this class's level-descriptor converter, then lets tutorial, stash, story and
		/// gacha progression register theirs. The interface casts are needed where the interface is
		/// implemented explicitly, as in MightyStoryProgressionData.
		/// </summary>
		public override void RegisterSaveConverters( Rendavio.SaveManager saveManager )
		{
            saveManager.RegisterSaveConverter(Rendavio.SaveManager.SaveVersionIndex.SV_0_6_0_RC2_LevelDescriptorRefacto, ConvertSaveTo_0_6_0_RC2_LevelDescriptorRefacto);
            m_tutorialProgression.RegisterSaveConverters(saveManager);
            Rendavio.ISaveConverter l_stashConverter = m_stash;
            l_stashConverter.RegisterSaveConverters(saveManager);
            Rendavio.ISaveConverter l_storyProgressionConverter = m_storyProgression;
            l_storyProgressionConverter.RegisterSaveConverters(saveManager);
            Rendavio.ISaveConverter l_gachaProgressionConverter = m_gachaProgression;
            l_gachaProgressionConverter.RegisterSaveConverters(saveManager);
		}

        /// <summary>
        /// Converts older saved data. It builds a LevelDescriptionData from the saved
        /// LevelDescriptor's castle, quest, game mode and difficulty, plus the heal potion data for
        /// that mode and difficulty, then clears the old descriptor.
        /// </summary>
        public void ConvertSaveTo_0_6_0_RC2_LevelDescriptorRefacto(Rendavio.SavableData source)
        {
            PlayerProfileData l_profileData = (PlayerProfileData)source;
            LevelDescriptor l_levelDescriptor = l_profileData.m_levelDescriptor;
            HealPotionData l_healPotionData = HealPotionData.GetPotionData(l_levelDescriptor.GameMode, l_levelDescriptor.CastleDifficulty);
            l_profileData.m_levelDescriptionData = new LevelDescriptionData(l_levelDescriptor.CastleId
                                                                             ,l_levelDescriptor.QuestIndex
                                                                             ,l_levelDescriptor.GameMode
                                                                             ,l_healPotionData
                                                                             ,l_levelDescriptor.CastleDifficulty);
            l_profileData.m_levelDescriptor = null;
        }


      public override void OnSaveStarted(string path, bool fileExist) { }

      /// <summary>
      /// Acts only when online and an online profile exists. The saved object is cast to
      /// PlayerProfileData, copied into the online profile, and committed.
      /// </summary>
      public override void OnSaveEnded(string path, bool fileExist, Rendavio.SavableData objectToSave)
      {
         if (!OnlineMainProcess.Instance.IsOnline)
         { return; }

         MightyOnlineProfile l_onlineProfile = OnlineProfile;
         if (l_onlineProfile != null)
         {
            PlayerProfileData l_playerProfileData = (PlayerProfileData)objectToSave;
            l_onlineProfile.FromPlayerProfile(this, l_playerProfileData);
            l_onlineProfile.Commit();
         }
      }

      /// <summary>
      /// Read from the online process on each access, so it can be null; OnSaveEnded checks for
      /// that.
      /// </summary>
      public MightyOnlineProfile OnlineProfile
      {
         get { return OnlineMainProcess.Instance.PlayerProfile; }
      }
   }
}
