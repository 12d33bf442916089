/*
 * Moves a NavMeshAgent to wherever the player clicks on the ground plane, using a
 * leave/enter/update pattern over three states. In any state, a left click projects the mouse ray
 * from the first camera onto the plane y = 0, stores that point and enters ChosePath, which hands
 * the point to the agent. A complete path leads to Move. A failed path, a path that stops being
 * complete, or arrival within 2 units drops back to WaitInput, which clears the path. Each frame
 * the agent's relative speed is pushed to all child Animators.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


namespace NavTestings
{
    /////////////////////////////////////////////////////////
    public class FakeAiCharacterWithTouch : MonoBehaviour
    {

        /// <summary>
        /// Starts at WaitInput, its zero value, without OnEnterWait running; nothing moves until
        /// the first click.
        /// </summary>
        private eFakeAiState m_State;

        private UnityEngine.AI.NavMeshAgent m_Agent;

        /// <summary>
        /// The ground point of the last click; PickPosition writes it, and it is read as the agent
        /// destination and for the debug marker.
        /// </summary>
        private Vector3 m_NextPosition;

        public enum eFakeAiState
        {
            eFakeAi_WaitInput,
            eFakeAi_ChosePath,
            eFakeAi_Move
        }

        /////////////////////////////////////////////////////////
        void Start()
        {
            m_Agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        }

        /////////////////////////////////////////////////////////
        void ComputeTargetPosition()
        {
        }

        /////////////////////////////////////////////////////////
        void SetState(eFakeAiState newState)
        {
            // On Leave
            switch (m_State)
            {
                case eFakeAiState.eFakeAi_WaitInput:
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

            m_State = newState;

            // On Enter
            switch (m_State)
            {
                case eFakeAiState.eFakeAi_WaitInput:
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
                case eFakeAiState.eFakeAi_WaitInput:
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

            // Checked after the state update, so a click overrides whatever the state just
            // decided; clicking while in ChosePath leaves and re-enters it with the new
            // destination.
            if (Input.GetMouseButtonDown(0))
            {
                // Both the click ray and the picked point depend on the first entry of
                // Camera.allCameras.
                Ray ray = Camera.allCameras[0].ScreenPointToRay(Input.mousePosition);

                PickPosition(ray, out m_NextPosition);
                SetState(eFakeAiState.eFakeAi_ChosePath);
            }




            float moveSpeed = m_Agent.velocity.magnitude / m_Agent.speed;

            // Child Animators are looked up again every frame rather than cached.
            Animator[] allAnimators = GetComponentsInChildren<Animator>();
            foreach (Animator animator in allAnimators)
            {
                animator.SetFloat("MoveSpeed", moveSpeed);
            }
        }

        /////////////////////////////////////////////////////////
        void OnEnterWait()
        {
            // Clearing the path stops the agent, so both arrival and failure end with no active
            // path.
            m_Agent.ResetPath();
        }

        /// <summary>
        /// Intersects the ray with the horizontal plane y = 0, whose normal is up. For a ray from
        /// height 10 pointing straight down, nDotR = -1 and nDotO = 10, so distance = 10.
        /// </summary>
        void PickPosition(Ray ray, out Vector3 pickedPosition)
        {
            Vector3 R = ray.direction.normalized;
            float nDotR = Vector3.Dot(Vector3.up, R);

            if (nDotR != 0.0f)
            {
                float nDotO = Vector3.Dot(Vector3.up, ray.origin);
                // Distance along the unit direction R from the ray origin to the plane; it is
                // negative when the plane lies behind the ray.
                float distance = -nDotO / nDotR;
                // The step along R starts from the first camera's position, not from ray.origin.
                pickedPosition = Camera.allCameras[0].transform.position + R * distance;
            }
            else
            {
                // A ray parallel to the plane never meets it; the fallback is the camera position
                // with z set to zero and the height left unchanged.
                pickedPosition = Camera.allCameras[0].transform.position;
                pickedPosition.z = 0.0f;

            }
        }

        /////////////////////////////////////////////////////////
        void OnUpdateWait()
        {
        }

        /////////////////////////////////////////////////////////
        void OnLeaveWait()
        {
        }

        /////////////////////////////////////////////////////////
        void OnEnterChosePath()
        {
            ComputeTargetPosition();

            // Setting the destination requests the path that OnUpdateChosePath then waits for.
            m_Agent.destination = m_NextPosition;

        }

        /////////////////////////////////////////////////////////
        void OnUpdateChosePath()
        {
            // A path still pending is waited for; anything else not complete is taken as failure
            // and drops back to waiting for input.
            if (m_Agent.pathPending)
            {
                return;
            }
            if (m_Agent.pathStatus == UnityEngine.AI.NavMeshPathStatus.PathComplete)
            {
                SetState(eFakeAiState.eFakeAi_Move);
            }
            else
            {
                print("fail");
                SetState(eFakeAiState.eFakeAi_WaitInput);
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
            // Leaves Move as soon as the path status is anything other than complete.
            if (m_Agent.pathStatus != UnityEngine.AI.NavMeshPathStatus.PathComplete)
            {
                SetState(eFakeAiState.eFakeAi_WaitInput);
            }
            else
            {
                // Draws a 15-unit red vertical marker above the target in the Scene view on each
                // frame of movement.
                Debug.DrawLine(m_NextPosition, m_NextPosition + new Vector3(0, 15, 0), Color.red);
                // The arrival radius is 2 units of remaining path distance.
                if (m_Agent.remainingDistance <= 2.0f)
                {
                    SetState(eFakeAiState.eFakeAi_WaitInput);
                }
            }
        }

        /////////////////////////////////////////////////////////
        void OnLeaveMove()
        {
        }
    }
}
