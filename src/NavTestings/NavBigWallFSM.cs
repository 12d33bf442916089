using UnityEngine;

namespace NavTestings
{
    /////////////////////////////////////////////////////////
    /// Deactivate the gameobject to whom the behavior is attached to when the animator state machine is in the "Hidden" state.
    public class NavBigWallFSM : MonoBehaviour
    {
        private Animator m_Animator;

        /////////////////////////////////////////////////////////
        void Awake()
        {
            m_Animator = GetComponent<Animator>();
            // Starts in the shown state; WallActivator later flips both flags to hide it.
            m_Animator.SetBool("ShouldHide", false);
            m_Animator.SetBool("ShouldShow", true);
        }

        /////////////////////////////////////////////////////////
        void Update()
        {
            if (m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                // Once deactivated, Update stops, so something else has to reactivate the object
                // and its flags.
                gameObject.SetActive(false);
            }
        }
    }
}
