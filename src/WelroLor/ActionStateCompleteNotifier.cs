/*
 * On each state update, reads the animator float parameter named in targetParameter and calls
 * StateComplete once that value reaches 1 or more.
 */
using UnityEngine;

namespace WelroLor {
    /**
     * Normalized state time이 1 이상이면 State가 완료됐다는 신호를 보낸다.   
     */
    public sealed class ActionStateCompleteNotifier : StateCompleteNotifier {
        private string targetParameter = "ActionNormTime";

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            if (animator.GetFloat (targetParameter) >= 1f) {
                StateComplete ();
            }
        }
    }
}
