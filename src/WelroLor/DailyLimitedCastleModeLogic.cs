/*
 * Replaces the story mode's end-of-game preparation with one that saves quest objective progress
 * into the daily limited event data. At save time it tells the objective manager the dungeon
 * ended. It then compares each current objective's completion with what the event already holds
 * for this quest, gathers drops only for objectives that are newly completed, and stores the new
 * completion flags.
 */
using System;
using Rendavio;

namespace WelroLor
{
	public class DailyLimitedCastleModeLogic : StoryModeLogic
	{
		//-------------------------------------------------------------

		public DailyLimitedCastleModeLogic(MightyBaseGame game) : base(game)
		{
			// Overwrites the PrepareEndGame entry that the base constructor registered, so the
			// end-game flow uses the daily-event state below.
			m_StateMap[WelroLorStates.PrepareEndGame] = new DailyLimitedCastlePrepareEndGameState(this, game);
		}

		//-------------------------------------------------------------

		protected class DailyLimitedCastlePrepareEndGameState : StoryPrepareEndGameState
		{
			public DailyLimitedCastlePrepareEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game) 
				: base(gameMode, game)
			{
			}

			protected override void PrepareQuestCompletionSave()
			{
				MightyGlobalData lGlobalData = MightyGlobalData.Instance;
				StoryObjectiveManager lStoryObjectiveManager = WelroLorSystem.Instance.ObjectiveManager;
				lStoryObjectiveManager.NotifyEndDungeon();

				byte lCurrentQuestIndex = lGlobalData.CurrentLevelDesc.QuestIndex;

				bool[] lNewObjectivesCompleted = new bool[lStoryObjectiveManager.CurrentObjectives.Count];

				for (int iObjective = 0; iObjective < lNewObjectivesCompleted.Length; iObjective++)
				{
					bool lPreviousState = lGlobalData.DailyLimitedEvent.IsQuestObjectiveCompleted(
						lCurrentQuestIndex, (UInt32)iObjective);
					bool lNewState = lStoryObjectiveManager.CurrentObjectives[iObjective].GetCompletion();

					lNewObjectivesCompleted[iObjective] = lNewState;

					// If the state is different, gather the correct loot
					if (!lPreviousState && lNewState)
					{
						// Only a change from false to true pays out. An objective already stored
						// as complete for this quest gets no drops again, though its flag is still
						// saved below.
						WelroLorSystem.Instance.RewardPack.SetObjectivePrevState(iObjective, true);

						foreach (Drop lDrop in lStoryObjectiveManager.CurrentObjectives[iObjective].ObjectiveDrops)
						{
							WelroLorSystem.Instance.RewardPack.GatherDrop(lDrop);
						}
					}
				}

				// Saves the first three flags. Indexes 0, 1 and 2 are read, so the current
				// objective list needs at least three entries.
				lGlobalData.DailyLimitedEvent.CompleteQuest(
					lCurrentQuestIndex, lNewObjectivesCompleted[0], lNewObjectivesCompleted[1], lNewObjectivesCompleted[2]);
			}
		}
	}
}
