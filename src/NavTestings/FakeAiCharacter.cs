/*
 * Wanders a NavMeshAgent at random through a three-state loop: wait half a second, pick a
 * reachable random point, walk until close to it, then wait again. SetState runs the leave handler
 * of the old state and then the enter handler of the new one. Each frame, Update calls the current
 * state's update handler and then passes the agent's relative speed to every cached child
 * Animator. The state field starts at its zero value, Wait, without OnEnterWait running, so the
 * remaining wait is zero and the first frame goes straight to choosing a path.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


namespace NavTestings
{
    /////////////////////////////////////////////////////////
    [RequireComponent(typeof(UnityEngine.AI.NavMeshAgent))]
    public class FakeAiCharacter : MonoBehaviour
    {

        /// <summary>
        /// Only SetState changes this, which keeps every leave handler paired with the next state's
        /// enter handler.
        /// </summary>
        private eFakeAiState m_State;

        private UnityEngine.AI.NavMeshAgent m_Agent;
        private float m_WaitRemainingDuration = 0.0f;
        /// <summary>
        /// Only scales the wander radius in ComputeTargetPosition; the agent's own movement speed
        /// is not touched.
        /// </summary>
        private float m_Speed = 2.0f;
        /// <summary>
        /// Seconds spent in Wait before a new target is picked; OnEnterWait copies it into the
        /// countdown.
        /// </summary>
        private float m_WaitDuration = 0.5f;

        private Vector3 m_NextPosition;
        /// <summary>
        /// Counts targets rejected since ChosePath was entered; reset on entry and incremented on
        /// each retry.
        /// </summary>
        private int m_FailCount;

        public enum eFakeAiState
        {
            eFakeAi_Wait,
            eFakeAi_ChosePath,
            eFakeAi_Move
        }

        /// <summary>
        /// Filled once in Start, so Animators added to children later do not receive MoveSpeed.
        /// </summary>
        private Animator[] m_animators;

        /////////////////////////////////////////////////////////
        void Start()
        {
            m_Agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            m_animators = GetComponentsInChildren<Animator>();
        }

        /////////////////////////////////////////////////////////
        void ComputeTargetPosition()
        {
            // Picks a random direction with a fixed length of m_Speed * 8; with the default 2.0,
            // every target lies 16 units from the current position.
            Vector2 randomDirection = Random.insideUnitCircle.normalized * m_Speed * 8.0f;
            // The circle's y component maps to world z, and the height stays at the character's
            // current y.
            m_NextPosition = transform.position + new Vector3(randomDirection.x, 0, randomDirection.y);
        }

        /////////////////////////////////////////////////////////
        void SetState(eFakeAiState newState)
        {
            // On Leave
            switch (m_State)
            {
                case eFakeAiState.eFakeAi_Wait:
                    {
                        OnLeaveWait();
                        break;
                    }
                case eFakeAiState.eFakeAi_ChosePath:
                    {
                        OnLeaveChosePath();
                        break;
                    }
                case eFakeAiState.eFakeAi_Move:
                    {
                        OnLeaveMove();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // Assigned between the two switches, so leave handlers see the old state and enter
            // handlers see the new one.
            m_State = newState;

            // On Enter
            switch (m_State)
            {
                case eFakeAiState.eFakeAi_Wait:
                    {
                        OnEnterWait();
                        break;
                    }
                case eFakeAiState.eFakeAi_ChosePath:
                    {
                        OnEnterChosePath();
                        break;
                    }
                case eFakeAiState.eFakeAi_Move:
                    {
                        OnEnterMove();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /////////////////////////////////////////////////////////
        void Update()
        {
            switch (m_State)
            {
                case eFakeAiState.eFakeAi_Wait:
                    {
                        OnUpdateWait();
                        break;
                    }
                case eFakeAiState.eFakeAi_ChosePath:
                    {
                        OnUpdateChosePath();
                        break;
                    }
                case eFakeAiState.eFakeAi_Move:
                    {
                        OnUpdateMove();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }


            // Actual velocity divided by the agent's configured speed; for example, 1.0 over 2.0
            // gives 0.5 for the MoveSpeed float.
            float moveSpeed = m_Agent.velocity.magnitude / m_Agent.speed;

            foreach (Animator animator in m_animators)
            {
                animator.SetFloat("MoveSpeed", moveSpeed);
            }
        }

        /////////////////////////////////////////////////////////
        void OnEnterWait()
        {
            // Restarts the countdown from the full duration each time Wait is entered.
            m_WaitRemainingDuration = m_WaitDuration;
        }

        /////////////////////////////////////////////////////////
        void OnUpdateWait()
        {
            m_WaitRemainingDuration -= Time.deltaTime;
            if (m_WaitRemainingDuration <= 0.0f)
            {
                // Any overshoot below zero is dropped; the next Wait starts again from the full
                // duration.
                SetState(eFakeAiState.eFakeAi_ChosePath);
            }
        }

        /////////////////////////////////////////////////////////
        void OnLeaveWait()
        {
        }

        /////////////////////////////////////////////////////////
        void OnEnterChosePath()
        {
            m_FailCount = 0;

            ComputeTargetPosition();
            // Setting the destination requests a path; its status is checked from the next Update
            // in OnUpdateChosePath.
            m_Agent.destination = m_NextPosition;
        }

        /////////////////////////////////////////////////////////
        void OnUpdateChosePath()
        {
            // Any other status, such as a partial or invalid path, picks a new random target and
            // checks again next frame.
            if (m_Agent.pathStatus == UnityEngine.AI.NavMeshPathStatus.PathComplete)
            {
                SetState(eFakeAiState.eFakeAi_Move);
            }
            else
            {
                m_FailCount++;
                ComputeTargetPosition();
                m_Agent.destination = m_NextPosition;
            }

        }

        /////////////////////////////////////////////////////////
        void OnLeaveChosePath()
        {
        }

        /////////////////////////////////////////////////////////
        void OnEnterMove()
        {
        }

        /////////////////////////////////////////////////////////
        void OnUpdateMove()
        {
            // Arrival means at most half a unit of remaining path distance; reaching it returns to
            // Wait for another pause.
            if (m_Agent.remainingDistance <= 0.5)
            {
                SetState(eFakeAiState.eFakeAi_Wait);
            }
        }

        /////////////////////////////////////////////////////////
        void OnLeaveMove()
        {
        }
    }
}
