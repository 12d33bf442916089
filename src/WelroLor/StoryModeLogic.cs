/*
 * Runs a story dungeon through a state machine. Initialization jumps straight to gameplay, and the
 * boss intro signals switch between gameplay and a boss camera state with boss music. The end
 * sequence slows time, saves quest progression, starts the outro and reports the game complete.
 * The constructor also registers the boss intro signals and initializes the objective manager with
 * the current level.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	// Story System
	public class StoryModeLogic : WelroLorModeLogic
	{
		public StoryModeLogic(MightyBaseGame game)
			: base(game)
		{
			m_StateMap.Add(WelroLorStates.InitializeGameplay, new StoryInitializeGameplayState(this, game));
			m_StateMap.Add(WelroLorStates.Gameplay, new StoryGameplayState(this, game));
			m_StateMap.Add(WelroLorStates.Pause, new StoryPauseState(this, game));
			m_StateMap.Add(WelroLorStates.BossIntro, new StoryBossIntroState(this, game));
			m_StateMap.Add(WelroLorStates.PrepareEndGame, new StoryPrepareEndGameState(this, game));
			m_StateMap.Add(WelroLorStates.EndGame, new StoryEndGameState(this, game));
			m_StateMap.Add(WelroLorStates.Outro, new StoryOutroState(this, game));

			m_signals.Add(GameSignals.StartBossIntro, StartBossIntro);
			m_signals.Add(GameSignals.StopBossIntro, StopBossIntro);

			WelroLorSystem gameSystem = WelroLorSystem.Instance;
			EmptyMightyLevel level = MightyBaseGame.Instance.CurrentLevel;

			// This runs in the constructor, so the game's current level must already be set when
			// this mode logic is created.
			gameSystem.ObjectiveManager.Initialize(level);
		}

		/// <summary>
		/// Only records the pending state on the current state; the switch happens when the state
		/// machine next asks that state for GetNextState.
		/// </summary>
		void StartBossIntro()
		{
			(m_CurrentState as WelroLorState).SetNextState(WelroLorStates.BossIntro);
		}

		void StopBossIntro()
		{
			(m_CurrentState as WelroLorState).SetNextState(WelroLorStates.Gameplay);
		}

		protected class StoryPauseState : WelroLorState
		{
			public StoryPauseState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}
		}

		protected class StoryInitializeGameplayState : WelroLorState
		{
			public StoryInitializeGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				SetNextState(WelroLorStates.Gameplay);
			}
		}

		protected class StoryGameplayState : WelroLorState
		{
			public StoryGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = false;
			}
		}

		protected class StoryPrepareEndGameState : WelroLorState
		{
			private float m_timer;
			private float m_gameSpeed = 0.09f;
			private float m_duration = 2.5f;

			public StoryPrepareEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				SingletonMonoBehaviour<MainProcess>.Instance.AndroidBackButton.enabled = false;

				m_timer = 0.0f;
				m_gameSpeed = 0.09f;
				Time.timeScale = m_gameSpeed;

				HumanGamePlayer human = WelroLorEntitiesManager.Instance.HumanPlayer;

				// The player's end-game handling and the save both run before base.Enter locks
				// controls.
				human.OnPrepareEndGame();

				PrepareQuestCompletionSave();

				base.Enter();
			}

			public override void ManualUpdate()
			{
				m_timer += Time.deltaTime;

				m_gameSpeed = Mathf.Min(m_gameSpeed + Time.deltaTime, 1.0f);
				Time.timeScale = m_gameSpeed;
			}

			public override void Exit()
			{
				Time.timeScale = 1.0f;
				base.Exit();
			}

			public override bool GetNextState(ref WelroLorStates nextState)
			{
				nextState = WelroLorStates.EndGame;
				return m_timer >= m_duration;
			}

			/// <summary>
			/// Save all stuff related to quest completion.
			/// </summary>
			protected virtual void PrepareQuestCompletionSave()
			{
				// Without global data there is nothing to save, and the objective notification is
				// skipped too.
				if (!MightyGlobalData.IsCreated())
				{
					return;
				}
				MightyGlobalData data = MightyGlobalData.Instance;
				StoryObjectiveManager objectiveManager = WelroLorSystem.Instance.ObjectiveManager;
				objectiveManager.NotifyEndStoryDungeon();

				// set progression
				data.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.QuestFinished, data.CurrentLevelDesc, true);

				MightyPlayerProfile profile = data.PlayerProfile;
				LevelDescriptionData desc = data.CurrentLevelDesc;
				CastleData castleData = desc.GetCastleData();
				// The unlock block runs only the first time a quest is completed at this
				// difficulty, while the objective and progression notifications above run on every
				// call.
				if (castleData != null &&
				   !profile.IsStoryQuestCompleted(desc.CastleID, desc.CastleDifficulty, desc.QuestIndex))
				{
					// Example: finishing quest 1 of a castle whose next level is quest 2 of the
					// same castle unlocks quest 2. If the next level is in another castle, a
					// NORMAL run unlocks that castle and its quest 0, and other difficulties
					// unlock nothing here.
					LevelDescriptionData nextDesc = data.StoryData.GetNextLevel(desc);
					// unlock next castle / quest that will appear on the map
					if (nextDesc.CastleID == desc.CastleID)
					{
						profile.UnlockStoryQuest(nextDesc.CastleID, nextDesc.CastleDifficulty, nextDesc.QuestIndex);
					}
					// castle has been completed
					else if (desc.CastleDifficulty == StoryCastleDifficulty.NORMAL)
					{
						profile.UnlockStoryCastle(nextDesc.GetCastleData());
						profile.UnlockStoryQuest(nextDesc.CastleID, StoryCastleDifficulty.NORMAL, 0);
					}

					// last quest of the castle: unlock next castle difficulty
					if (desc.QuestIndex == castleData.Quests.Count - 1)
					{
						// Relies on the difficulty values being consecutive with COUNT last. For
						// the last quest (index Count - 1), NORMAL + 1 unlocks quest 0 of the next
						// difficulty, while the final difficulty + 1 equals COUNT and unlocks
						// nothing.
						StoryCastleDifficulty nextDifficulty = (StoryCastleDifficulty)(desc.CastleDifficulty + 1);
						if (nextDifficulty != StoryCastleDifficulty.COUNT)
						{
							profile.UnlockStoryQuest(desc.CastleID, nextDifficulty, 0);
						}
					}

					// set that this quest has been completed
					profile.CompleteStoryQuest(desc.CastleID, desc.CastleDifficulty, desc.QuestIndex);
				}
			}
		}

		protected class StoryEndGameState : WelroLorState
		{
			private float m_timer;
			private float m_duration = 2.5f;

			public StoryEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				m_timer = 0.0f;
				// Unlike the rift mode, the outro here always receives true.
				m_game.StartOutro(true);

				base.Enter();
			}

			public override void ManualUpdate()
			{
				m_timer += Time.deltaTime;
			}

			public override void Exit()
			{
				base.Exit();
			}

			public override bool GetNextState(ref WelroLorStates nextState)
			{
				nextState = WelroLorStates.Outro;
				return m_timer >= m_duration;
			}
		}

		protected class StoryOutroState : WelroLorState
		{
			public StoryOutroState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				// Game completion is reported before base.Enter applies the control lock.
				m_game.OnGameComplete();

				base.Enter();
			}
		}

		protected class StoryBossIntroState : WelroLorState
		{
			public StoryBossIntroState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				// Boss camera and music start before base.Enter applies the control lock for this
				// state.
				m_game.StartBossIntroCamera();

				m_game.GameAudio.PlayBossMusic();
				base.Enter();
			}

			public override void Exit()
			{
				base.Exit();
			}
		}
	}
}
