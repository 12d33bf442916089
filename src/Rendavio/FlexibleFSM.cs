using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rendavio
{
    /// <summary>
    /// State machine whose states are the values of an enum. For each value S, the subclass may
    /// declare (private is fine) OnEnterS, OnUpdateS and OnLeaveS; CreateStatesFromEnum binds them by
    /// name. Setting State leaves the current state and enters the new one at once, even from inside
    /// an enter handler, so a state can pass straight through to the next.
    /// </summary>
    public class FlexibleFSM
    {
        private sealed class StateHandlers
        {
            public Action OnEnter;
            public Action OnUpdate;
            public Action OnLeave;
        }

        private const int c_noState = int.MinValue;

        private readonly Dictionary<int, StateHandlers> m_states = new Dictionary<int, StateHandlers>();

        private int m_state = c_noState;

        private float m_elapsedTimeInState;

        public int InitialState { get; set; }

        public int State
        {
            get { return m_state; }
            set { ChangeState(value); }
        }

        /// <summary>
        /// Game time spent in the current state, counted by ManualUpdate.
        /// </summary>
        public float ElapsedTimeInState { get { return m_elapsedTimeInState; } }

        protected void CreateStatesFromEnum(Type statesEnum)
        {
            foreach (object value in Enum.GetValues(statesEnum))
            {
                string name = Enum.GetName(statesEnum, value);

                StateHandlers handlers = new StateHandlers();
                handlers.OnEnter = FindHandler("OnEnter" + name);
                handlers.OnUpdate = FindHandler("OnUpdate" + name);
                handlers.OnLeave = FindHandler("OnLeave" + name);

                m_states[Convert.ToInt32(value)] = handlers;
            }
        }

        private Action FindHandler(string methodName)
        {
            for (Type type = GetType(); type != null && type != typeof(FlexibleFSM); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);

                if (method != null && method.ReturnType == typeof(void))
                {
                    return (Action)Delegate.CreateDelegate(typeof(Action), this, method);
                }
            }

            return null;
        }

        public void SetState(int state)
        {
            ChangeState(state);
        }

        public void Start()
        {
            ChangeState(InitialState);
        }

        public virtual void ManualUpdate()
        {
            if (m_state == c_noState)
            {
                Start();
            }

            m_elapsedTimeInState += TimeManager.GameDeltaTime;

            StateHandlers handlers = GetHandlers(m_state);

            if (handlers != null && handlers.OnUpdate != null)
            {
                handlers.OnUpdate();
            }
        }

        private StateHandlers GetHandlers(int state)
        {
            StateHandlers handlers;
            m_states.TryGetValue(state, out handlers);
            return handlers;
        }

        private void ChangeState(int newState)
        {
            StateHandlers leaving = GetHandlers(m_state);

            if (leaving != null && leaving.OnLeave != null)
            {
                leaving.OnLeave();
            }

            m_state = newState;
            m_elapsedTimeInState = 0.0f;

            StateHandlers entering = GetHandlers(newState);

            if (entering != null && entering.OnEnter != null)
            {
                entering.OnEnter();
            }
        }
    }
}
