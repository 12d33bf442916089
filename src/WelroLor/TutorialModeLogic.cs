/*
 * Runs the tutorial dungeon through the same state sequence as story mode, with tutorial-specific
 * steps. Initialization resets the player's cooldowns through an affliction and refreshes the
 * skill buttons. The boss intro and the end sequence hide the tutorial input message. Tutorial
 * milestones are reported on initialization and at the outro through a watcher component owned by
 * this mode logic, which states reach by casting their m_currentMode back to TutorialModeLogic.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	// Tutorial System
	public class TutorialModeLogic : WelroLorModeLogic
	{
		/// <summary>
		/// Created along with the mode logic and shared by all its states through
		/// TutorialWatcherComponent.
		/// </summary>
		private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();

		public TutorialModeLogic(MightyBaseGame game)
			: base(game)
		{
			m_StateMap.Add(WelroLorStates.InitializeGameplay, new TutorialInitializeGameplayState(this, game));
			m_StateMap.Add(WelroLorStates.Gameplay, new TutorialGameplayState(this, game));
			m_StateMap.Add(WelroLorStates.Pause, new TutorialPauseState(this, game));
			m_StateMap.Add(WelroLorStates.BossIntro, new TutorialBossIntroState(this, game));
			m_StateMap.Add(WelroLorStates.PrepareEndGame, new TutorialPrepareEndGameState(this, game));
			m_StateMap.Add(WelroLorStates.EndGame, new TutorialEndGameState(this, game));
			m_StateMap.Add(WelroLorStates.Outro, new TutorialOutroState(this, game));

			m_signals.Add(GameSignals.StartBossIntro, StartBossIntro);
			m_signals.Add(GameSignals.StopBossIntro, StopBossIntro);

			WelroLorSystem gameSystem = WelroLorSystem.Instance;
			EmptyMightyLevel level = MightyBaseGame.Instance.CurrentLevel;

			gameSystem.ObjectiveManager.Initialize(level);
		}

		public MightyTutorialWatcherComponent TutorialWatcherComponent { get { return m_tutorialWatcherComponent; } }

		void StartBossIntro()
		{
			// Hides the tutorial input message, then records BossIntro as the pending state on the
			// current state.
			MightyTutorialGame gameInstance = MightyBaseGame.Instance as MightyTutorialGame;
			MightyTutorialUIManager uiManager = gameInstance.MightyTutorialUIManager;
			uiManager.HideInputMessage();

			(m_CurrentState as WelroLorState).SetNextState(WelroLorStates.BossIntro);
		}

		void StopBossIntro()
		{
			(m_CurrentState as WelroLorState).SetNextState(WelroLorStates.Gameplay);
		}

		protected class TutorialPauseState : WelroLorState
		{
			public TutorialPauseState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}
		}

		protected class TutorialInitializeGameplayState : WelroLorState
		{
			public TutorialInitializeGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = false;
			}

			public override void Enter()
			{
				// reset cooldowns
				MightyActionTrackingMarkers sourceComponent;
				// The cooldown reset is attributed to the player as a non-skill source; the marker
				// is filled field by field instead of being constructed.
				sourceComponent.SourceType = MightyActionTrackingSourceType.Player;
				sourceComponent.IsSkill = false;

				HumanGamePlayer humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;
				// The affliction comes from the first-dungeon tutorial data and is applied using
				// the player's current stats.
				humanPlayer.AfflictionComponent.Afflict(MightyTutorialManager.Instance.TutorialsData.Primary_FirstDungeon.CooldownResetAffliction,
														new AfflictionDataModifiers(1.0f),
														humanPlayer.CurrentStats,
														new ActionFormReport(),
														sourceComponent,
														0);

				MightyTutorialGame gameInstance = MightyBaseGame.Instance as MightyTutorialGame;
				// Skill buttons are refreshed after the reset so they show the cleared cooldowns.
				gameInstance.RefreshSkillButtons();

				TutorialModeLogic modeLogic = m_currentMode as TutorialModeLogic;
				// Reaching gameplay counts as a tutorial milestone, and unlike the outro this call
				// is not guarded by MightyGlobalData.IsCreated.
				modeLogic.TutorialWatcherComponent.OnTutorialMilestoneReached();

				SetNextState(WelroLorStates.Gameplay);
			}
		}

		protected class TutorialGameplayState : WelroLorState
		{
			public TutorialGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = false;
			}
		}

		protected class TutorialPrepareEndGameState : WelroLorState
		{
			private float m_timer;
			private float m_gameSpeed = 0.09f;
			private float m_duration = 2.5f;

			public TutorialPrepareEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				MightyTutorialGame gameInstance = MightyBaseGame.Instance as MightyTutorialGame;
				MightyTutorialUIManager uiManager = gameInstance.MightyTutorialUIManager;
				uiManager.HideInputMessage();

				m_timer = 0.0f;
				m_gameSpeed = 0.09f;
				Time.timeScale = m_gameSpeed;

				HumanGamePlayer human = WelroLorEntitiesManager.Instance.HumanPlayer;

				human.OnPrepareEndGame();

				// Without global data the objective manager is left alone. The death count is
				// zeroed before NotifyEndStoryDungeon, so the end-of-dungeon notification sees no
				// deaths for the tutorial.
				if (MightyGlobalData.IsCreated())
				{
					StoryObjectiveManager objectiveManager = WelroLorSystem.Instance.ObjectiveManager;
					objectiveManager.TrackedValues[StoryTrackedValueType.DungeonDeathCount] = 0;
					objectiveManager.NotifyEndStoryDungeon();
				}
				base.Enter();
			}

			public override void ManualUpdate()
			{
				m_timer += Time.deltaTime;

				// This is the same ramp as the story wind-down. Each step adds scaled delta time,
				// so the speed climbs from 0.09 and is capped at 1, while m_timer counts scaled
				// time toward 2.5.
				m_gameSpeed = Mathf.Min(m_gameSpeed + Time.deltaTime, 1.0f);
				Time.timeScale = m_gameSpeed;
			}

			public override void Exit()
			{
				// Restoring 1 here keeps the slowed time scale from outliving this state.
				Time.timeScale = 1.0f;
				base.Exit();
			}

			public override bool GetNextState(ref WelroLorStates nextState)
			{
				nextState = WelroLorStates.EndGame;
				return m_timer >= m_duration;
			}
		}

		protected class TutorialEndGameState : WelroLorState
		{
			private float m_timer;
			private float m_duration = 2.5f;

			public TutorialEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				m_timer = 0.0f;
				// The tutorial always starts the outro with true.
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

		protected class TutorialOutroState : WelroLorState
		{
			public TutorialOutroState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				// The outro milestone is reported only when global data exists, but game
				// completion is reported either way.
				if (MightyGlobalData.IsCreated())
				{
					TutorialModeLogic modeLogic = m_currentMode as TutorialModeLogic;
					modeLogic.TutorialWatcherComponent.OnTutorialMilestoneReached();
				}

				m_game.OnGameComplete();
				base.Enter();
			}
		}

		protected class TutorialBossIntroState : WelroLorState
		{
			public TutorialBossIntroState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				// Boss camera and music start before base.Enter locks controls for the intro.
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
