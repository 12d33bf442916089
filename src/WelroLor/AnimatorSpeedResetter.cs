using UnityEngine;

namespace WelroLor {
    //  Animator 의 speed 값을 1로 되돌림  ( speed 변경 사용 후 몰래 쓰는 용도 )
    public class AnimatorSpeedResetter : StateMachineBehaviour {

        // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            // Runs on entering the state, so a speed changed by an earlier state is cleared here;
            // the empty update and exit hooks leave speed alone for the rest of the state.
            animator.speed = 1;
        }

        // OnStateUpdate is called right after Animator.OnAnimatorMove(). Code that processes and affects root motion should be implemented here.
        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            
        }

        // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            
        }
    }
}
