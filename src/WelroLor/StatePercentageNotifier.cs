/*
 * Animator state behaviour that calls one registered callback at most once per entry into the
 * state, either when normalizedTime reaches the stored fraction or on exit if that point was never
 * reached. For example, 0.5 fires halfway through the first loop. The default fraction of 0 fires
 * on the first update. Disable suppresses the call until the state is entered again, and
 * SetupPercentageEvent replaces any earlier callback.
 */
using UnityEngine;

namespace WelroLor {
    public class StatePercentageNotifier : StateMachineBehaviour
    {
        private struct StateCallbackInfo {
            public float precentage;
            public StatePrecentageNotifier callback;
        }

        StateCallbackInfo m_callbackInfos;

        [SerializeField]
        string m_stateName;

        public string StateName { get { return m_stateName; } }

        bool m_stateActivated;

        public void SetupPercentageEvent(float precentage, StatePrecentageNotifier callback)
        {
            m_callbackInfos.precentage = precentage;
            m_callbackInfos.callback = callback;
        }
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            m_stateActivated = false;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(stateInfo.normalizedTime >= m_callbackInfos.precentage)
            {
                StateComplete();
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            StateComplete();
        }

        /// <summary>
        /// The flag makes the update path and the exit path share one invocation per entry.
        /// </summary>
        void StateComplete()
        {
            if (!m_stateActivated)
            {
                if (m_callbackInfos.callback != null)
                {
                    m_callbackInfos.callback();
                }
                m_stateActivated = true;
            }
        }

        public void Disable()
        {
            m_stateActivated = true;
        }
    }
}
