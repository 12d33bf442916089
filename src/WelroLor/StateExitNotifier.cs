using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Calls StateFct each time the Animator leaves the state it sits on; the owner finds it by
    /// StateName among the Animator's behaviours.
    /// </summary>
    public class StateExitNotifier : StateMachineBehaviour
    {
        [SerializeField]
        string m_stateName;

        public string StateName { get { return m_stateName; } }

        public StateCompleteFunction StateFct;

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (StateFct != null)
            {
                StateFct();
            }
        }
    }
}
