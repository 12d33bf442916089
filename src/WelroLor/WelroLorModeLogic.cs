/*
 * Base class for the game mode state machines. It keeps the game, maps GameSignals to handlers and
 * gives every state a slot for a pending transition. A signal handler does not switch state
 * itself; it records a requested state on the current state, and WelroLorState.GetNextState hands
 * that request over once and clears it. Entering a state sets the control lock from that state's
 * flag.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public abstract class WelroLorModeLogic : FSM<WelroLorStates>
	{
		protected MightyBaseGame m_game;

		/// <summary>
		/// Subclasses add their own signals in their constructors, and Dictionary.Add throws if a
		/// signal is registered twice.
		/// </summary>
		protected Dictionary<GameSignals, GameSignalFunction> m_signals = new Dictionary<GameSignals, GameSignalFunction>();
		public WelroLorModeLogic(MightyBaseGame game)
		{
			m_game = game;

			m_signals.Add(GameSignals.PauseGame, PauseGame);
			m_signals.Add(GameSignals.ResumeGame, ResumeGame);
			m_signals.Add(GameSignals.PrepareGame, PrepareGame);
			m_signals.Add(GameSignals.PrepareEndGame, PrepareEndGame);
		}

		public void SetSignal(GameSignals signal)
		{
			// Signals that a mode did not register are ignored.
			if (m_signals.ContainsKey(signal))
			{
				m_signals[signal]();
			}
		}

		void PrepareGame()
		{
			(m_CurrentState as WelroLorState).SetNextState(WelroLorStates.InitializeGameplay);
		}

		void PrepareEndGame()
		{
			(m_CurrentState as WelroLorState).SetNextState(WelroLorStates.PrepareEndGame);
		}

		void PauseGame()
		{
			(m_CurrentState as WelroLorState).SetNextState(WelroLorStates.Pause);
		}

		void ResumeGame()
		{
			(m_CurrentState as WelroLorState).SetNextState(WelroLorStates.Gameplay);
		}

		protected abstract class WelroLorState : Rendavio.FSMState<WelroLorStates>
		{
			protected WelroLorModeLogic m_currentMode;
			protected MightyBaseGame m_game;
			/// <summary>
			/// None means no transition is pending.
			/// </summary>
			private WelroLorStates m_nextState = WelroLorStates.None;
			protected bool m_lockControlsOnEnter;

			public WelroLorState(WelroLorModeLogic gameMode, MightyBaseGame game)
			{
				m_currentMode = gameMode;
				m_game = game;
			}

			public void SetNextState(WelroLorStates nextState)
			{
				m_nextState = nextState;
			}

			public override void Enter()
			{
				ControlManager.Instance.Lock = m_lockControlsOnEnter;
			}

			public override bool GetNextState(ref WelroLorStates nextState)
			{
				if (m_nextState != WelroLorStates.None)
				{
					nextState = m_nextState;
					// Cleared after being read so the same request is not returned again on the
					// next poll.
					m_nextState = WelroLorStates.None;
					return true;
				}

				return false;
			}
		}

	}
}
