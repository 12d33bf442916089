/*
 * Drives a timed rift run through a state machine. Initialization resets the rift timer and the
 * defeated-enemy count, and gameplay advances the timer until either completion or time runs out.
 * A slow-motion wind-down follows, then an end phase that starts the outro and a final state that
 * reports the game complete. Every rift state fetches the shared MightyRiftGameSystem in its Enter
 * before running its own logic, and the end phase tells the outro whether completion reached 1.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	// Rift System
	public class RiftModeLogic : WelroLorModeLogic
	{
		public RiftModeLogic(MightyBaseGame game)
			: base(game)
		{
			m_StateMap.Add(WelroLorStates.InitializeGameplay, new RiftInitializeGameplayState(this, game));
			m_StateMap.Add(WelroLorStates.Gameplay, new RiftGameplayState(this, game));
			m_StateMap.Add(WelroLorStates.Pause, new RiftPauseState(this, game));
			m_StateMap.Add(WelroLorStates.PrepareEndGame, new RiftPrepareEndGameState(this, game));
			m_StateMap.Add(WelroLorStates.EndGame, new RiftEndGameState(this, game));
			m_StateMap.Add(WelroLorStates.Outro, new RiftOutroState(this, game));
		}

		protected class RiftPauseState : RiftGameState
		{
			public RiftPauseState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}
		}

		protected class RiftInitializeGameplayState : RiftGameState
		{
			public RiftInitializeGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = false;
			}

			public override void Enter()
			{
				base.Enter();
				m_riftGameSystem.ResetTimer();
				m_riftGameSystem.ResetDefeatedEnemyCount();

				SetNextState(WelroLorStates.Gameplay);
			}
		}

		protected class RiftGameplayState : RiftGameState
		{
			public RiftGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = false;
			}

			public override void Enter()
			{
				base.Enter();
			}

			public override void ManualUpdate()
			{
				m_riftGameSystem.UpdateTimer(Time.deltaTime);

				// Completion is checked before the timer, and both use exact equality with 1. A
				// run that completes and times out in the same frame therefore still counts as
				// completed when EndGame reads CompletionProgress.
				if (m_riftGameSystem.CompletionProgress == 1.0f)
				{
					SetNextState(WelroLorStates.PrepareEndGame);
				}
				else if (m_riftGameSystem.TimerProgress == 1.0f)
				{
					SetNextState(WelroLorStates.PrepareEndGame);
				}
			}
		}

		protected class RiftPrepareEndGameState : RiftGameState
		{
			private float m_timer;
			private float m_gameSpeed = 0.09f;
			private float m_duration = 2.5f;

			public RiftPrepareEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				m_timer = 0.0f;
				m_gameSpeed = 0.09f;
				// Starts at a 0.09 time scale. ManualUpdate adds Time.deltaTime, which Unity
				// already scales by timeScale, so if it runs each frame the speed grows in
				// proportion to itself. That is roughly 0.09·e^t over real time, reaching 1 after
				// about 2.4 real seconds.
				Time.timeScale = m_gameSpeed;
				base.Enter();

				SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer.TargetComponent.UnregisterTargetable();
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
				// m_timer sums scaled time, so the 2.5-second threshold takes about 4 real
				// seconds. This override also ignores any state requested through SetNextState.
				return m_timer >= m_duration;
			}
		}

		protected class RiftEndGameState : RiftGameState
		{
			private float m_timer;
			private float m_duration = 2.5f;

			public RiftEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				base.Enter();

				m_timer = 0.0f;
				// Passes true only when completion reached exactly 1, so a timed-out run passes
				// false.
				m_game.StartOutro(m_riftGameSystem.CompletionProgress == 1.0f);
			}

			public override void ManualUpdate()
			{
				m_timer += Time.deltaTime;
			}

			public override bool GetNextState(ref WelroLorStates nextState)
			{
				nextState = WelroLorStates.Outro;
				return m_timer >= m_duration;
			}
		}

		protected class RiftOutroState : RiftGameState
		{
			public RiftOutroState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
				m_lockControlsOnEnter = true;
			}

			public override void Enter()
			{
				m_game.OnGameComplete();

				base.Enter();
			}
		}

		protected class RiftGameState : WelroLorState
		{
			protected MightyRiftGameSystem m_riftGameSystem;

			public RiftGameState(WelroLorModeLogic gameMode, MightyBaseGame game)
				: base(gameMode, game)
			{
			}

			public override void Enter()
			{
				// The as cast makes this null when the current system is not a rift system. It is
				// set before base.Enter, so subclasses that call base.Enter first can use it.
				m_riftGameSystem = WelroLorSystem.Instance as MightyRiftGameSystem;
				base.Enter();
			}
		}
	}

}
