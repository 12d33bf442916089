/*
 * Reports tutorial and early-progression steps to MightyTrackingManager as numbered, named events.
 * The public TryTrack methods are called at game moments such as floor starts, dungeon ends and
 * story menu taps. Each one first checks that the primary tutorial is still unfinished, then maps
 * the current castle and quest to a dungeon number and picks the matching TutorialStep. Every
 * event goes through SendTutorialEvent, which does nothing until the tracking manager is
 * initialized and then adds session totals, install date and app version from the tracking save.
 */
using System;
using UnityEngine;

namespace WelroLor
{
	public sealed class MightyTutorialTracking
	{
		/// <summary>
		/// Its values index s_tutorialStepTypes, so this enum's order must match that array's
		/// order.
		/// </summary>
		public enum TutorialStepType
		{
			Silent,
			Forced,
			Optional
		}

		public enum TutorialStep
		{
			/// <summary>
			/// Numbering starts at 1 and each later member follows in order. The integer is sent as
			/// the step id, so inserting or reordering members changes the id of every step after
			/// it.
			/// </summary>
			GameLaunch = 1,
			LoadingStart,
			LoadingEnd,
			D0F1Start,
			MoveTutorialDisplayed,
			MoveTutorialCompleted,
			AttackTutorialDisplayed,
			AttackTutorialCompleted,
			D0F1End,
			D0F2Start,
			SkillTutorialDisplayed,
			SkillTutorialCompleted,
			D0F2End,
			D0F3Start,
			HandPositionTutorialDisplayed,
			HandPositionTutorialCompleted,
			DodgeTutorialDisplayed,
			DodgeTutorialCompleted,
			Dungeon0End,
			GearEquipTutorialTapHero,
			GearEquipTutorialTapGear,
			GearEquipTutorialTapSlot,
			GearEquipTutorialTapItem,
			GearEquipTutorialTapEquip,
			SelectCampaignMenu,
			SelectCastle,
			EnterDungeon1,
			Dungeon1Start,
			D1F1Start,
			D1F1End,
			D1F2Start,
			D1F2End,
			D1F3Start,
			Dungeon1End,
			LevelupNext,
			SkillEquipTutorialTapHero,
			SkillEquipTutorialTapSkills,
			SkillEquipTutorialSkillSelected,
			SkillEquipTutorialSkillEquip,
			SkillEquipTutorialSlotSelect,
			Dungeon2Start,
			D2F1Start,
			D2F1End,
			D2F2Start,
			D2F2End,
			D2F3Start,
			Dungeon2End,
			Dungeon3PressPlay,
			UpgradeTutorialUpgradeMenu,
			UpgradeTutorialSelectItem,
			UpgradeTutorialPressInfo,
			UpgradeTutorialPressUpgrade,
			Dungeon3Start,
			D3F1Start,
			D3F1End,
			D3F2Start,
			D3F2End,
			D3F3Start,
			Dungeon3End,
			DQTutorialStart,
			DQTutorialEnd,
			ShopTutorialStart,
			ShopTutorialComplete
		}

		private const int TUTORIAL_STORY_CASTLE_INDEX = 0;

		private const int TUTORIAL_STORY_QUEST_INDEX_MAX = 3;

		private const int TUTORIAL_STORY_QUEST_START_INDEX_MAX = 1;

		/// <summary>
		/// Wire names for TutorialStepType, looked up by the enum's integer value; for example
		/// Forced (1) sends "forced".
		/// </summary>
		private static readonly string[] s_tutorialStepTypes = new string[3]
		{
			"silent",
			"forced",
			"optional"
		};

		public MightyTutorialTracking()
		{
		}

		/// <summary>
		/// The enum member name is the description, so renaming a member changes the text sent with
		/// its event.
		/// </summary>
		public static string GetTutorialStepDescription(TutorialStep step)
		{
			return step.ToString();
		}

		/// <summary>
		/// GameLaunch is reported only while the saved session count is at most 1, so on a third
		/// session (count 3) it is dropped. Every other step is sent whatever the count.
		/// </summary>
		public static void SendTutorialEvent(TutorialStep step, TutorialStepType stepType = TutorialStepType.Forced)
		{
			if (MightyTrackingManager.Initialized)
			{
				MightyTrackingSave trackingSave = MightyTrackingManager.TrackingSave;
				if (step != TutorialStep.GameLaunch || trackingSave.GameSessionCount <= 1)
				{
					SendTutorialEvent_Base(step, stepType);
				}
			}
		}

		/// <summary>
		/// Reads the tracking save directly, so callers must already have confirmed that the
		/// tracking manager is initialized.
		/// </summary>
		private static void SendTutorialEvent_Base(TutorialStep step, TutorialStepType stepType = TutorialStepType.Forced)
		{
			MightyTrackingSave trackingSave = MightyTrackingManager.TrackingSave;
			// Session duration and count are capped as floats with Mathf.Min, then rounded to
			// whole numbers by Convert.ToInt32 before being sent.
			MightyTrackingManager.TutorialEvent((int)step, GetTutorialStepDescription(step), s_tutorialStepTypes[(int)stepType], Convert.ToInt32(Mathf.Min(2.14748365E+09f, trackingSave.GameSessionDurationTotal)), Convert.ToInt32(Mathf.Min(2.14748365E+09f, trackingSave.GameSessionCount)), trackingSave.InstallDate, Application.version);
		}

		/// <summary>
		/// Index 0 sends Dungeon0End and is also the fallback for any level outside the first story
		/// castle. Indices 1 to 3 send the matching end step, and -1 sends nothing.
		/// </summary>
		public static void TryTrackDungeonEnd(EmptyMightyLevel level)
		{
			if (!IsDungeonTrackingAllowed())
			{
				return;
			}
			switch (GetDungeonTrackingIndex(level))
			{
			case 0:
				SendTutorialEvent(TutorialStep.Dungeon0End);
				break;
			case 1:
				SendTutorialEvent(TutorialStep.Dungeon1End);
				break;
			case 2:
				SendTutorialEvent(TutorialStep.Dungeon2End);
				break;
			case 3:
				SendTutorialEvent(TutorialStep.Dungeon3End);
				break;
			}
		}

		public static void TryTrackDungeonFloorStart(EmptyMightyLevel level)
		{
			TryTrackDungeonFloor(level, true);
		}

		public static void TryTrackDungeonFloorEnd(EmptyMightyLevel level)
		{
			TryTrackDungeonFloor(level, false);
		}

		/// <summary>
		/// Floor indices 0 and 1 send a start or end step for floor 1 or 2 of the current dungeon.
		/// Index 2 sends only a start, because no third-floor end step exists, and any other floor
		/// index sends nothing. Example: dungeon index 2 at floor index 1 with isStart false sends
		/// D2F2End.
		/// </summary>
		private static void TryTrackDungeonFloor(EmptyMightyLevel level, bool isStart)
		{
			if (!IsDungeonTrackingAllowed())
			{
				return;
			}
			switch (GetDungeonTrackingIndex(level))
			{
			case 0:
				switch (level.CurrentFloorIndex)
				{
				case 0:
					SendTutorialEvent((!isStart) ? TutorialStep.D0F1End : TutorialStep.D0F1Start);
					break;
				case 1:
					SendTutorialEvent((!isStart) ? TutorialStep.D0F2End : TutorialStep.D0F2Start);
					break;
				case 2:
					if (isStart)
					{
						SendTutorialEvent(TutorialStep.D0F3Start);
					}
					break;
				}
				break;
			case 1:
				switch (level.CurrentFloorIndex)
				{
				case 0:
					SendTutorialEvent((!isStart) ? TutorialStep.D1F1End : TutorialStep.D1F1Start);
					break;
				case 1:
					SendTutorialEvent((!isStart) ? TutorialStep.D1F2End : TutorialStep.D1F2Start);
					break;
				case 2:
					if (isStart)
					{
						SendTutorialEvent(TutorialStep.D1F3Start);
					}
					break;
				}
				break;
			case 2:
				switch (level.CurrentFloorIndex)
				{
				case 0:
					SendTutorialEvent((!isStart) ? TutorialStep.D2F1End : TutorialStep.D2F1Start);
					break;
				case 1:
					SendTutorialEvent((!isStart) ? TutorialStep.D2F2End : TutorialStep.D2F2Start);
					break;
				case 2:
					if (isStart)
					{
						SendTutorialEvent(TutorialStep.D2F3Start);
					}
					break;
				}
				break;
			case 3:
				switch (level.CurrentFloorIndex)
				{
				case 0:
					SendTutorialEvent((!isStart) ? TutorialStep.D3F1End : TutorialStep.D3F1Start);
					break;
				case 1:
					SendTutorialEvent((!isStart) ? TutorialStep.D3F2End : TutorialStep.D3F2Start);
					break;
				case 2:
					if (isStart)
					{
						SendTutorialEvent(TutorialStep.D3F3Start);
					}
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Dungeon events are reported only while the tutorial manager exists and the primary
		/// tutorial is not completed.
		/// </summary>
		private static bool IsDungeonTrackingAllowed()
		{
			return MightyTutorialManager.IsCreated() && !MightyTutorialManager.Instance.IsPrimaryTutorialCompleted();
		}

		/// <summary>
		/// Returns 0 when story data is missing or the level is not in the first castle of the
		/// castle list. Otherwise the quest-index overload decides.
		/// </summary>
		private static int GetDungeonTrackingIndex(EmptyMightyLevel level)
		{
			MightyGlobalData globalData = MightyGlobalData.Instance;
			int result = 0;
			if (globalData.StoryData != null && globalData.StoryData.CastleList[0].CastleId == level.CastleId)
			{
				result = GetDungeonTrackingIndex((int)level.QuestIndex);
			}
			return result;
		}

		/// <summary>
		/// Quest indices 0, 1 and 2 map to dungeons 1, 2 and 3, so quest 1 gives 2. Index 3 or more
		/// gives -1, which matches no tracking case.
		/// </summary>
		private static int GetDungeonTrackingIndex(int questIndex)
		{
			if (questIndex < 3)
			{
				return 1 + questIndex;
			}
			return -1;
		}

		public static void TryTrackCampaignMenu()
		{
			if (IsStoryMenuTrackingAllowed())
			{
				SendTutorialEvent(TutorialStep.SelectCampaignMenu);
			}
		}

		public static void TryTrackCastleSelection()
		{
			if (IsStoryMenuTrackingAllowed())
			{
				SendTutorialEvent(TutorialStep.SelectCastle);
			}
		}

		public static void TryTrackCastleQuestSelection()
		{
			if (IsStoryMenuTrackingAllowed())
			{
				SendTutorialEvent(TutorialStep.EnterDungeon1);
			}
		}

		/// <summary>
		/// Takes the dungeon number from story progress instead of from a level. Nothing is sent
		/// while the InventoryUpgrade primary tutorial is running.
		/// </summary>
		public static void TryTrackCastleQuestStarted()
		{
			if (!IsDungeonTrackingAllowed() || MightyTutorialManager.Instance.IsPrimaryTutorialRunning(TutorialPrimary.InventoryUpgrade))
			{
				return;
			}
			switch (GetMenuDungeonTrackingIndex())
			{
			case 1:
				SendTutorialEvent(TutorialStep.Dungeon1Start);
				break;
			case 2:
				SendTutorialEvent(TutorialStep.Dungeon2Start);
				break;
			case 3:
				SendTutorialEvent(TutorialStep.Dungeon3Start);
				break;
			}
		}

		/// <summary>
		/// Menu steps are tracked only while the first story quest is unfinished (menu dungeon 1),
		/// the primary tutorial is incomplete and InventoryEquip is not running.
		/// </summary>
		private static bool IsStoryMenuTrackingAllowed()
		{
			return MightyTutorialManager.IsCreated() && !MightyTutorialManager.Instance.IsPrimaryTutorialCompleted() && !MightyTutorialManager.Instance.IsPrimaryTutorialRunning(TutorialPrimary.InventoryEquip) && GetMenuDungeonTrackingIndex() == 1;
		}

		/// <summary>
		/// Picks the next dungeon from normal-difficulty progress in castle 0. Quest 0 unfinished
		/// gives 1, quest 0 done but quest 1 unfinished gives 2, and both done gives 3.
		/// </summary>
		private static int GetMenuDungeonTrackingIndex()
		{
			MightyGlobalData globalData = MightyGlobalData.Instance;
			MightyPlayerProfile playerProfile = globalData.PlayerProfile;
			if (!playerProfile.IsStoryQuestCompleted(globalData.StoryData.GetCastle(0).CastleId, StoryCastleDifficulty.NORMAL, 0))
			{
				return 1;
			}
			if (!playerProfile.IsStoryQuestCompleted(globalData.StoryData.GetCastle(0).CastleId, StoryCastleDifficulty.NORMAL, 1))
			{
				return 2;
			}
			return 3;
		}
	}
}
