using System.Collections.Generic;

namespace Rendavio
{
    /// <summary>
    /// One state of an FSM: entered, ticked, asked each tick whether to move on, then left.
    /// </summary>
    public abstract class FSMState<TState>
    {
        public virtual void Enter()
        {
        }

        public virtual void Exit()
        {
        }

        public virtual void ManualUpdate()
        {
        }

        /// <summary>
        /// Returns true and sets nextState to switch state after this tick.
        /// </summary>
        public virtual bool GetNextState(ref TState nextState)
        {
            return false;
        }
    }

    /// <summary>
    /// State machine over an enum; subclasses fill m_StateMap. Start jumps to a state (leaving the
    /// current one), ManualUpdate ticks the current state and follows its GetNextState.
    /// </summary>
    public class FSM<TState>
    {
        protected Dictionary<TState, FSMState<TState>> m_StateMap = new Dictionary<TState, FSMState<TState>>();

        protected FSMState<TState> m_CurrentState;

        protected TState m_CurrentStateIndex;

        public void Start(TState state)
        {
            ChangeState(state);
        }

        public virtual void ManualUpdate()
        {
            if (m_CurrentState == null)
            {
                return;
            }

            m_CurrentState.ManualUpdate();

            TState nextState = m_CurrentStateIndex;

            if (m_CurrentState.GetNextState(ref nextState))
            {
                ChangeState(nextState);
            }
        }

        private void ChangeState(TState state)
        {
            if (m_CurrentState != null)
            {
                m_CurrentState.Exit();
            }

            m_CurrentStateIndex = state;
            m_CurrentState = m_StateMap[state];
            m_CurrentState.Enter();
        }
    }
}
