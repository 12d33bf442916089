/*
 * Turns a single touch into move, hold, tap-attack and swipe commands for a CommandsReceiver. A
 * press makes that touch the tracked one and seeds a short list of recent samples. Each move
 * measures the offset from where the touch began and either sends a scaled move or, inside a dead
 * zone, chooses between hold and stop. Held events fall back to the same logic. On release the
 * code checks the recent samples for a swipe, stops movement, and attacks if the touch never left
 * the dead zone. Held, move and release events from other touch ids are ignored.
 */
using UnityEngine;
using Rendavio;
using System.Collections.Generic;

namespace WelroLor
{
    public class InputMode : Controllable
    {
        const float c_maxSpeedDistance = 0.5f;
        /// <summary>
        /// Compared with a squared magnitude, so it is the squared radius of the dead zone around
        /// the start point, about 0.39 units.
        /// </summary>
        const float c_swipePrecision = 0.15f;
        const float c_holdDurationMin = 0.35f;

        const float c_swipeMinInchDistanceSqr = 0.45f;
        const float c_swipeTimeThreshold = 0.25f;
        const float c_targetSpeedToSwipe = 2.5f;

        readonly CommandsReceiver m_commandsReceiver;

        public InputMode(CommandsReceiver commandsReceiver)
        {
            m_commandsReceiver = commandsReceiver;
            Initialize();
        }

        private bool m_isMoving;
        private int m_moveTouchId;
        /// <summary>
        /// Reset on press and on each move outside the dead zone, so hold time counts from the last
        /// real movement.
        /// </summary>
        private float m_initialHoldTimeStamp = -1;

        private float m_lastAttackTimeStamp = -1;

        private readonly List<TapInput> m_moveInputs = new List<TapInput>();
        public Vector2 MoveOffset2D
        {
            get;
            private set;
        }

        private void Initialize()
        {
            m_isMoving = false;
            m_moveTouchId = -1;
        }

        public override void ResetInputs()
        {
            m_moveInputs.Clear();
            MoveOffset2D = Vector2.zero;
            m_moveTouchId = -1;
            m_isMoving = false;

            m_commandsReceiver.NotifyStopMovement();
        }

        /// <summary>
        /// While the touch rests inside the dead zone for more than 0.35 s since the press or the
        /// last movement, each held event sends a hold. Once the touch is outside the dead zone, it
        /// re-runs the move logic so the move command keeps refreshing.
        /// </summary>
        public override void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
        {
            if(m_moveTouchId != inputId)
                return;

            if(MoveOffset2D.sqrMagnitude <= c_swipePrecision)
            {
                float holdDuration = timeStamp - m_initialHoldTimeStamp;
                if(holdDuration > c_holdDurationMin)
                {
                    m_commandsReceiver.NotifyHold();
                    base.NotifyInputHeld(inputId, position, timeStamp);
                }
            }
            else
            {
                NotifyInputMoved(inputId, position, timeStamp);
            }
        }

        public override void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
        {
            if(m_moveTouchId != inputId)
                return;

            // The offset is measured from the touch's start, not from the previous sample, so
            // direction and strength follow the whole drag.
            MoveOffset2D = ControlManager.GetCmPosition(position - m_recordedInputs[inputId].InitialPosition);
            m_moveInputs.Add(new TapInput(inputId, position, timeStamp));

            if(MoveOffset2D.sqrMagnitude > c_swipePrecision)
            {
                var forward = ConvertMove2DTo3D(MoveOffset2D);
                m_isMoving = true;

                // Strength is the offset over 0.5, clamped: an offset of 0.3 gives 0.6, and
                // anything from 0.5 up gives 1.
                var magnitude = Mathf.Min(MoveOffset2D.magnitude, c_maxSpeedDistance);

                float p = magnitude / c_maxSpeedDistance;
                m_commandsReceiver.NotifyMove(forward.normalized, p);

                m_initialHoldTimeStamp = timeStamp;

                base.NotifyInputMoved(inputId, position, timeStamp);
            }
            else
            {
                float timeSinceLastAttack = timeStamp - m_lastAttackTimeStamp;
                float holdDuration = timeStamp - m_initialHoldTimeStamp;
                // A touch that has moved needs 0.7 s of stillness before a hold, while a fresh
                // touch needs 0.35 s. Within 0.35 s of the last attack, a hold is sent at once.
                float min = m_isMoving ? 0.7f : c_holdDurationMin;

                if(timeSinceLastAttack <= c_holdDurationMin || holdDuration > min)
                    m_commandsReceiver.NotifyHold();
                else
                {
                    m_commandsReceiver.NotifyStopMovement();
                }
            }

            // Drops samples older than 0.25 s. The sample just added has age zero, so the loop
            // stops before the list empties.
            while(timeStamp - m_moveInputs[0].Timestamp > c_swipeTimeThreshold)
                m_moveInputs.RemoveAt(0);
        }

        /// <summary>
        /// A new press takes over tracking from any earlier touch. The base call runs before
        /// m_recordedInputs[inputId] is read, and that entry becomes the first sample.
        /// </summary>
        public override void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
        {
            m_moveTouchId = inputId;

            base.NotifyInputPressed(inputId, position, timeStamp);

            m_moveInputs.Clear();
            m_moveInputs.Add(m_recordedInputs[inputId]);

            m_initialHoldTimeStamp = m_recordedInputs[inputId].InitialTimestamp;
        }

        public override void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
        {
            if(m_moveTouchId != inputId)
                return;

            Vector2 move;
            // The swipe is tested before the base release call and before state is cleared, while
            // the sample list still holds the recent window.
            if(HasSwiped(position, timeStamp, out move))
                NotifySwipeInput(ConvertMove2DTo3D(move));

            base.NotifyInputReleased(inputId, position, timeStamp);

            m_commandsReceiver.NotifyStopMovement();

            // Only a touch that never left the dead zone attacks. The attack time is kept for the
            // hold rule in NotifyInputMoved.
            if(!m_isMoving)
            {
                m_commandsReceiver.NotifyAttack();
                m_lastAttackTimeStamp = TimeManager.GameTimeSinceStartup;
            }

            m_moveTouchId = -1;
            m_isMoving = false;

            MoveOffset2D = Vector2.zero;

            m_moveInputs.Clear();
        }

        /// <summary>
        /// Speed is distance over time from the oldest sample still in the window. For example, 1
        /// inch in 0.2 s is 5 in/s, which reaches 2.5 and counts as a swipe. A zero time gives
        /// infinity or NaN. A move that stays in the dead zone is a tap, never a swipe.
        /// </summary>
        bool HasSwiped(Vector2 position, float timeStamp, out Vector2 move)
        {
            TapInput input = m_moveInputs[0];
            var time = timeStamp - input.InitialTimestamp;
            move = position - input.InitialPosition;
            var moveInInches = move / Screen.dpi;
            var speed = moveInInches.magnitude / time;
            bool swiped = ControlManager.GetCmPosition(move).sqrMagnitude > c_swipePrecision && speed >= c_targetSpeedToSwipe;

            return swiped;
        }


        public override void NotifySwipeInput(Vector3 worldDirection)
        {
            m_commandsReceiver.NotifySwipe(worldDirection);
        }
    }
}
