using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    // Implementation of a droptable that contains multiple sub DropTables

    // How it works : 
    // - subscribe to global items added, drop tables creates DropTableGlobalSavedData automaticaly
    // - initial setup of each child drop table, with specific DropTableSavedData
    // - normalize draws from  droptabke children
    //	 for each global child
    //		- remove non fullfiled children
    //			 Ex of fullfilment : playerlevel (>), stuffowed (yes/no), premium (yes/no), ..
    //		- lower weigth for already picked children
    //			 Ex: chest is second given reward, its level is 5, in this case, the level 5 chest is removed from pick rotation
    //				  After 1 day, the level 5 chest reappears
    //				  In this case, the chest drop table is type of RefreshType = AfterFirstDraw, and ItemDiffWeigth = itemweight
    //		- take children with guaranteed mecanism
    //			 Ex 1 : X% or more Rare/Uncommon/Common resources
    //			 Ex 2 : a legendary chest appears each 10 chest in a dayly pack (10chest daily pack give an epic, one of other chest is replaced with a legendary  )
    //				   In this case, the daily pack chest is queried with the epic 10th time. After an epic is got in the daily pack of chests, it is moved in normalisation.

    public class MightyDropTable : DropTable
    {
        /// <summary>
        /// Shared by every table so it must only be used inside one ComputeRules call; rebuilt from
        /// scratch on each call.
        /// </summary>
        private static List<int> s_guarantedItemIndexes = new List<int>();
        private static string s_nullValue = "Null";
        /// <summary>
        /// Shared scratch map, cleared before each ComputeWeights; a table's weights only live on
        /// in m_normWeights after CreateRandomTable.
        /// </summary>
        private static Dictionary<DropDescription, float> s_weights = new Dictionary<DropDescription, float>();
        private static string s_path = "Data/DropTables/";

        public string m_ID = null;
        public DropDescription[] m_lootDescriptions;

        private List<DropDescription> m_currentLootDescriptions = null;

		private List<KeyThresholdPair<DropDescription>> m_normWeights = new List<KeyThresholdPair<DropDescription>>();

        [NonSerialized]
        public static CheckConditionDelegate TutorialFinishedDelegate = null;
        [NonSerialized]
        public static CheckConditionDelegate PlayerLevelDelegate = null;
        [NonSerialized]
        public static CheckConditionDelegate QuestFinishedDelegate = null;
        [NonSerialized]
        public static CheckConditionDelegate MoneySpentDelegate = null;


		/// <summary>
		/// Both parameters default to 0, so delegates with no arguments (tutorial check) can be
		/// invoked without passing values.
		/// </summary>
		public delegate bool CheckConditionDelegate( int param1 = 0, int param2 = 0 );

        /// <summary>
        /// Loads a table and every table its descriptions name, depth first. The early return on an
        /// existing key stops cycles and duplicate loads; ids that don't load as tables (drops,
        /// "Null") just end that branch.
        /// </summary>
        public static void RecursiveLoadFromId(string dropTableID, ref Dictionary<string, MightyDropTable> dictionary )
        {
            if (dictionary.ContainsKey(dropTableID))
                return;

            string path = s_path + dropTableID;
            var rsc = Resources.Load<MightyDropTable>(path);

            if (rsc == null)
                return;
			
            // Save data is loaded before adding to the dictionary, so every cached table already
            // has its weights computed.
            rsc.LoadFromSave();
            dictionary.Add(dropTableID, rsc);

            for (int i = 0; i < rsc.m_lootDescriptions.Length; ++i)
            {
                var x = rsc.m_lootDescriptions[i];
                string id = x.ID;
                RecursiveLoadFromId(id, ref dictionary);
            }
        }

        // Create "dropResults" and call this method
        public static void RecursiveGetDropsFromId(string dropTableID, ref Dictionary<string, Dictionary<DropDescription, int>> dropResults)
        {
            // Load the drop table
            string path = s_path + dropTableID;
            // Unlike RecursiveLoadFromId there is no null check, so the id must resolve to a table
            // resource.
            MightyDropTable table = Resources.Load<MightyDropTable>(path);

            // Iterate on drop descriptions (children of drop table)
            for (int i = 0; i < table.m_lootDescriptions.Length; ++i)
            {
                DropDescription descr = table.m_lootDescriptions[i];

                string id = descr.ID;
                int count = 0;

                // Add to the dictionnary the parent drop table
                if (!dropResults.ContainsKey(dropTableID))
                    dropResults.Add(dropTableID, new Dictionary<DropDescription, int>());

                // Add the parent drop description (that contains drop tables id)
                if (!dropResults[dropTableID].ContainsKey(descr))
                    dropResults[dropTableID].Add(descr, count);

                // Are we a null value ?
                if (id == s_nullValue)
                    continue;

                // Are we a drop ? Else, we're the ID of a drop table
                if (Drop.GetDrop(id, 1) != null)
                    continue;

                RecursiveGetDropsFromId(id, ref dropResults);
            }
        }
        public void SetLootDescriptions(DropDescription[] array)
        {
            m_lootDescriptions = array;
        }

		// Load save data for each loot description
		// Set data from local save. Call at least on installation,on profile switch, and one time after script that assign drops to shops
		// Call again if data have been reseted

		public void LoadFromSave ()
		{
			// Rebuilt from m_lootDescriptions each time, so calling again discards any
			// runtime-only changes to the current list.
			if (m_currentLootDescriptions == null)
                m_currentLootDescriptions = new List<DropDescription>(m_lootDescriptions.Length);
            else
                m_currentLootDescriptions.Clear();

            // Load all loot descriptions
            for (int i = 0; i < m_lootDescriptions.Length; ++i)
            {
                m_currentLootDescriptions.Add(m_lootDescriptions[i]);
            }

			DropDescription
				descr;

			DropTableSavedData
				dropTableSave = null;

			DropDescriptionSavedData
				finalData;

			var
				id = m_ID;

            // Without the global data singleton, no save is read and every description falls back
            // to fresh state below.
            if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
            {
				dropTableSave = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.DropTableProgression.GetDropTableSavedData(id);
			}

			for( int i = 0; i < m_currentLootDescriptions.Count; ++ i) {
				descr = m_currentLootDescriptions[ i ];

				finalData = null;
				if (dropTableSave != null)
					finalData = dropTableSave.GetDropDescriptionSavedData(descr);

				if (finalData != null)
					finalData.AssignData(descr);
				else  {
					// Fresh state: no picks and no draws since picked, with refresh timestamps set
					// to now so a Daily rule waits until tomorrow.
					descr.ReplacementTime = DateTime.Now;
					descr.GuarantedTime = DateTime.Now;
					descr.DrawCountSincePicked = 0;
					descr.PickedCount    = 0;
				}

			    // Conditions are assumed met until RefreshRules evaluates them.
			    descr.ConditionFullfiled = true;
			}

			ComputeWeights();
		}
		// Force save current data into Save File

		public void Save ()
		{
			var
				dropTableSave = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.DropTableProgression;

			DropDescription
				descr;

			bool
				save;

			for( int i = 0; i < m_currentLootDescriptions.Count; ++ i)	{
				descr = m_currentLootDescriptions[ i ];

				// Only descriptions whose counters survive between draws are saved; AfterDraw
				// guarantees and CurrentDraw replacements are reset by RefreshRules anyway.
				save = descr.GuarantedRefreshRule != DropTableRefreshRule.CurrentDraw || // Save guaranted because > 0 DrawCountSincePicked is initial state
				   descr.ReplacementRefreshRule != DropTableRefreshRule.CurrentDraw; // Save replacement because PickedCount > 0 is initial state

				if (save)
					dropTableSave.SaveData (m_ID, descr);
			}
		}

        private static bool CheckTutorialFinished()
        {
            if(TutorialFinishedDelegate != null)
                return TutorialFinishedDelegate.Invoke();
            else
                return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.TutorialProgression.IsPrimaryTutorialCompleted();
        }

        private static bool CheckPlayerLevel(int minValue, int maxValue)
        {
            if (PlayerLevelDelegate != null)
                return PlayerLevelDelegate(minValue, maxValue);
            else
            {
                var playerLevel = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Experience.CurrentLevel;
                // Bounds are exclusive, and 0 disables a bound. Ex: min 5, max 10 passes for
                // levels 6 to 9 only.
                var validMin = minValue > 0 ? playerLevel > minValue : true;
                var validMax = maxValue > 0 ? playerLevel < maxValue : true;
                return validMin && validMax;
            }
        }

        private static bool CheckQuestFinished(int castle, int quest)
        {
            if (QuestFinishedDelegate != null)
                return QuestFinishedDelegate(castle, quest);
            else
            {
                string castleStr = string.Format("Castle_{0:D2}", castle);
                MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
                return profile.IsStoryCastleUnlocked(castleStr) && profile.IsStoryQuestCompleted(castleStr, StoryCastleDifficulty.NORMAL, quest);
            }
        }

        private static bool CheckMoneySpent(int minValue, int maxValue)
        {
            if (MoneySpentDelegate != null)
                return MoneySpentDelegate(minValue, maxValue);
            else
                return false;
        }

        /// <summary>
        /// Call before drawing: resets counters whose refresh rule has come due and re-evaluates
        /// conditions, recomputing weights only if something changed or a condition failed.
        /// </summary>
        public void RefreshRules()
        {
            bool mustRefreshWeights = false;
            var now = DateTime.Now;
            var todayDate = now.Date;

            // Refresh Weights or Guaranted use at start

            for (int i = 0; i < m_currentLootDescriptions.Count; i++)
            {
                var descr = m_currentLootDescriptions[i];

                if (descr.ReplacementDiffWeight > 0) {
                    if (descr.PickedCount > 0) {
                        if (descr.ReplacementRefreshRule == DropTableRefreshRule.CurrentDraw )
                        {
                            descr.PickedCount = 0;
                            mustRefreshWeights = true;
                        }
                        else if (descr.ReplacementRefreshRule == DropTableRefreshRule.Daily &&  descr.ReplacementTime.Date < todayDate )	{
                            descr.PickedCount = 0;
                            descr.ReplacementTime = DateTime.Now;
                            mustRefreshWeights = true;
                        }
                    }
                }

                if (descr.RollsNeededToGuarantee > 0)
                {
                    if (descr.DrawCountSincePicked > 0)
                    {
                        if (descr.GuarantedRefreshRule == DropTableRefreshRule.CurrentDraw )
                        {
                            descr.DrawCountSincePicked = 0;
                            mustRefreshWeights = true;
                        }
                        else if (descr.GuarantedRefreshRule == DropTableRefreshRule.Daily && descr.GuarantedTime.Date < todayDate )	{
                            descr.DrawCountSincePicked = 0;
                            descr.GuarantedTime = DateTime.Now;
                            mustRefreshWeights = true;
                        }
                    }
                }

                bool fullfilled = true;

                switch (descr.ConditionalRule)
                {
                    case DropTableConditionalRule.TutorialFinished:
                        fullfilled = CheckTutorialFinished();
                        break;

                    case DropTableConditionalRule.TutorialNotFinished:
                        fullfilled = !CheckTutorialFinished();
                        break;

                    case DropTableConditionalRule.PlayerLevel:
                        fullfilled = CheckPlayerLevel(descr.ConditionalParameter1, descr.ConditionalParameter2);
                        break;

                    case DropTableConditionalRule.QuestFinished:
                        fullfilled = CheckQuestFinished(descr.ConditionalParameter1, descr.ConditionalParameter2);
                        break;

                    case DropTableConditionalRule.MoneySpent:
                        fullfilled = CheckMoneySpent(descr.ConditionalParameter1, descr.ConditionalParameter2);
                        break;
                }

				descr.ConditionFullfiled = fullfilled;

                // An unfulfilled condition always forces a recompute so its weight drops to 0 in
                // the draw table.
                mustRefreshWeights = mustRefreshWeights || !fullfilled;
            }

            if (mustRefreshWeights)
                ComputeWeights();
        }

        /// <summary>
        /// Builds CurrentWeight for each description: base weight minus replacement penalty, zero
        /// if the condition fails, then shrinks non-guaranteed weights as guaranteed items get
        /// closer to their roll limit.
        /// </summary>
        private void ComputeRules()
        {
            // First, do the draw like normal
            // We store the info of Guaranted items

            s_guarantedItemIndexes.Clear();

            for (int i = 0; i < m_currentLootDescriptions.Count; ++i)
            {
                DropDescription descr = m_currentLootDescriptions[i];

                // Ex: Weight 10, ReplacementDiffWeight 5, picked twice gives max(0, 0) = 0, so the
                // item leaves rotation until reset.
                descr.CurrentWeight = Math.Max(0, descr.Weight - descr.PickedCount * descr.ReplacementDiffWeight);
                descr.CurrentWeight = descr.ConditionFullfiled ? descr.CurrentWeight : 0;

                // Only items that are drawable and already waiting (count > 0) get the guarantee
                // boost.
                if (descr.CurrentWeight > 0 && descr.RollsNeededToGuarantee > 0 && descr.DrawCountSincePicked > 0) {
                    s_guarantedItemIndexes.Add(i);
                }
            }

            if (s_guarantedItemIndexes.Count == 0)
                return;

            // Now, we adjust all drop that is not guaranted

            for (int i = 0; i < s_guarantedItemIndexes.Count; ++i)
            {
                int guaranteedIndex = s_guarantedItemIndexes[i];

                DropDescription guarantedDescr = m_currentLootDescriptions[guaranteedIndex];
                // Ex: 7 draws of 10 needed gives 0.7, so every other item loses 70% of its base
                // weight; at 10 of 10 they reach 0 and only guaranteed items remain.
                float diffProbability = (float)guarantedDescr.DrawCountSincePicked / guarantedDescr.RollsNeededToGuarantee;

                for (int j = 0; j < m_currentLootDescriptions.Count; ++j)
                {
                    // Don't update yourself, skip all guaranted items
                    if (s_guarantedItemIndexes.Contains(j))
                        continue;

                    var descr = m_currentLootDescriptions[j];

                    // Each guaranteed item subtracts in turn, so several guaranteed items stack
                    // their reductions.
                    descr.CurrentWeight = Math.Max(0.0f, descr.CurrentWeight - diffProbability * descr.Weight);
                }
            }
        }

        private void ComputeWeights()
        {
            // CurrentWeight must be settled before it is copied into the random table below.
            ComputeRules ();	// Update currentWeight and DrawCountSincePicked for each description

            // We don't normalize weights here to avoid issue of normalization order dependencies
            // We instead normalize the weights when getting the item ( GetFromRandomTable function )
            // Once it is done, each item is correctly weighted from the beginning (no need to reweight some child drop table that has already computed its weight by the time we compute the parent drop table)

			s_weights.Clear ();
			DropDescription descr;

            for (int i = 0; i < m_currentLootDescriptions.Count; ++i)
            {
                descr = m_currentLootDescriptions[i];
				// Zero weights are left out so they can never be drawn; an empty table makes
				// GenerateDrops stop drawing.
				if (descr.CurrentWeight > 0)
					s_weights.Add (descr, descr.CurrentWeight);
			}

			DropTools.CreateRandomTable<DropDescription>( s_weights, ref m_normWeights );
		}

        /// <summary>
        /// Draws amount descriptions one at a time, updating pick and guarantee counters after each
        /// so later draws in the same call see new weights; child drops are resolved only after
        /// every draw is done.
        /// </summary>
        public override void GenerateDrops( Dictionary<int, List<Drop>> pickedProbabilities, uint amount, DropManager dropManager, Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            // We first get all the drop description type from the drop table
            // Then we iterate on it and get drops from each description using their id (drop or loot table)

            // Warning, don't call this method from the constructor of this class.
            // During the initialization phase, this method might trigger the construction of other MightyDropTable
            // which will construct it's children, resulting to maximum construction depth in Unity

            DropDescription[] guarantedDescr = new DropDescription[ amount ];

            // Draw the items to be picked
            for (int i = 0; i < amount; ++i)
            {
                // No drops available in current loot table
                if( m_normWeights.Count == 0 )
                    break;

                DropDescription currentDescr = DropTools.GetFromRandomTable(m_normWeights, dropManager.RNG);

                // Update items to requery next time
                int index = m_currentLootDescriptions.IndexOf(currentDescr);

				bool
					recomputeNeeded = false;

				if (currentDescr.ReplacementDiffWeight > 0)	{
					if (currentDescr.PickedCount == 0)
						currentDescr.ReplacementTime = DateTime.Now;
					currentDescr.PickedCount++;	// No need to reset draw count since picked
                    recomputeNeeded = true;
                }

				// A waiting guaranteed item that gets drawn resets its counter; any other draw
				// advances the counters of all other drawable guaranteed items.
				if (currentDescr.RollsNeededToGuarantee > 0 && currentDescr.DrawCountSincePicked > 0) {
					currentDescr.DrawCountSincePicked = 0;
					recomputeNeeded = true;
				} else {
					// Update draw count of all guaranted items
					DropDescription contentDescr;
					for (int k = 0; k < m_currentLootDescriptions.Count; k++) {
						if (k == index)
							continue;

						contentDescr = m_currentLootDescriptions[k];

						if (contentDescr.CurrentWeight > 0 && contentDescr.RollsNeededToGuarantee > 0) {
							contentDescr.DrawCountSincePicked++;
							recomputeNeeded = true;
						}
					}
				}

                guarantedDescr[i] = currentDescr;

                if (dropResults != null)
                {
                    // dropResults must already hold this table's id and every description, as
                    // RecursiveGetDropsFromId builds it.
                    var currentRes = dropResults[m_ID];
                    currentRes[currentDescr]++;
                }

                if (recomputeNeeded)
                    ComputeWeights();
            }

            for (int i = 0; i < amount; ++i)
            {
                // Slots stay null when the table ran out of weights before amount draws.
                if( guarantedDescr[ i ] != null)
                    GetDrops(guarantedDescr[i], pickedProbabilities, dropManager, dropResults);
            }
        }

        // ID is either empty, a drop id or a loot table id
        // Amount is the number of item to grab

        private void GetDrops(DropDescription descr, Dictionary<int, List<Drop>> pickedProbabilities, DropManager dropManager, Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            string id = descr.ID;
            uint amount = descr.Amount;
            if (id == s_nullValue || amount == 0)
                return;

            Drop lootDrop = Drop.GetDrop(id, amount);
            if (lootDrop != null)
            {
                // pickedProbabilities must already hold a list for every drop type index.
                pickedProbabilities[(int)lootDrop.GetDropType()].Add(lootDrop);
            }
            else
            {
                // However : if an ID isn't a predefined drop, it can be a child LootTable!
                GetLootTableDrop(id, amount, pickedProbabilities, dropManager, dropResults);
            }
        }

        // It looks like a drop id but is in reality a child Loot table
        private bool GetLootTableDrop(string id, uint amount, Dictionary<int, List<Drop>> pickedProbabilities, DropManager dropManager, Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            // Child tables come from the drop manager, so its instance keeps its own pick counters
            // apart from Resources copies.
            MightyDropTable table = dropManager.GetDropTable(id);
            table.GenerateDrops(pickedProbabilities, amount, dropManager, dropResults);
            return true;
        }

        // Needs to explore recursively the droptable
        public bool ContainsId(string id)
        {
            DropDescription descr;

			string path;
			MightyDropTable rsc;

			for (int i = 0; i < m_lootDescriptions.Length; ++i)
            {
                // Note: currentDescr.id is either an item ID, a DropTable ID or an empty string
                descr = m_lootDescriptions[i];
                string dropId = descr.ID;

                // Checks the id before loading so a direct match never triggers a resource load.
                if (dropId == id)
                    return true;

                path = s_path + dropId;
                rsc = Resources.Load<MightyDropTable>(path);

                // Recursion has no visited set, so a table that contains itself would never
                // return.
                if (rsc != null && rsc.ContainsId(id))
                    return true;
            }

            return false;
        }
    }
}
