/*
 * Each frame, writes the NavMeshAgent's current speed as a fraction of its configured speed into
 * the MoveSpeed float of every child Animator.
 */
using UnityEngine;
using WelroLor;

namespace NavTestings
{
    /////////////////////////////////////////////////////////
    public class LinkNavMeshAgentToAnimator : MonoBehaviour
    {
        UnityEngine.AI.NavMeshAgent m_navMeshAgent;
        /////////////////////////////////////////////////////////
        void Start()
        {
            m_navMeshAgent = GetComponent<UnityEngine.AI.NavMeshAgent>();

        }

        /////////////////////////////////////////////////////////
        void Update()
        {
            // An agent configured for 4 units/s and moving at 2 gives 0.5.
            float moveSpeed = m_navMeshAgent.velocity.magnitude / m_navMeshAgent.speed;

            // Looked up every frame, so Animators added at runtime are included.
            Animator[] animators = GetComponentsInChildren<Animator>();
            foreach (Animator animator in animators)
            {
                animator.SetFloat("MoveSpeed", moveSpeed);
            }

        }

    }
}
