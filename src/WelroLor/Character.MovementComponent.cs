using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// A component that handles movement for a GameCharacter object.
    /// </summary>
    public class CharacterMovementComponent : CharacterBaseComponent, IBuffComponent
    {
        #region internal
        /// <summary class="cd-private-class">
        /// Class that holds a speed alteration data There are two types of alteration: absolute (ie: a targeted speed value) and relative (ie:a targeted percentage of the speed).
        /// </summary>
        public class SpeedAlterationData
        {
            /// <summary class="cd-private-variable">
            /// Effect data of the speed alteration
            /// </summary>
            public MovementEffectData EffectData;

            /// <summary class="cd-private-variable">
            /// Stores the identifier of the source character.
            /// </summary>
            public ushort SourceId;

            /// <summary class="cd-private-variable">
            /// Timer used to unapply the speed alteration.
            /// </summary>
            public float Timer;

            /// <summary class="cd-private-variable">
            /// Vfx played while being affected by the speed alteration.
            /// </summary>
            public PoolableComposedVfx Vfx;
        };
        #endregion

        #region Constants
        private const float c_characterControllerMinHeight = 2.0f;
        private const float c_characterControllerRadiusToHeightMultiplier = 3.5f;
        #endregion

        #region Variables
        /// <summary class="cd-private-variable">
        /// Buff action to call when a buff starts.
        /// </summary>
        private BuffActionWatcher m_startBuffWatcher;

        /// <summary class="cd-private-variable">
        /// Buff action to call when a buff stops.
        /// </summary>
        private BuffActionWatcher m_stopBuffWatcher;

        /// <summary class="cd-private-variable">
        /// Layer index of the human collider
        /// </summary>
        private int m_playerCollisionLayer = -1;

        /// <summary class="cd-private-variable">
        /// Layer index of the monster collider
        /// </summary>
        private int m_monsterCollisionLayer = -1;

        /// <summary class="cd-private-variable">
        /// List of speed alteration entries that are applied to the GameCharacter object.
        /// </summary>
        private List<SpeedAlterationData> m_speedAlterations;

        /// <summary class="cd-private-variable">
        /// CharacterController component.
        /// </summary>
        private CharacterController m_controller;

        /// <summary class="cd-private-variable">
        /// Timer used to delay the snapping to target action.
        /// </summary>
        private float m_snapStartTime;

        /// <summary class="cd-private-variable">
        /// Flag to indicate the snapping to target action has started.
        /// </summary>
        private bool m_snapStarted = false;
        
        /// <summary class="cd-private-variable">
        /// Translation vector to target.
        /// </summary>
        private Vector3 m_translationToTargetPos;

        /// <summary class="cd-private-variable">
        /// Maximum distance to travel.
        /// </summary>
        private float m_distanceToTargetPos;

        /// <summary class="cd-private-variable">
        /// Roll direction.
        /// </summary>
        private Vector3 m_rollDirection;

        /// <summary class="cd-private-variable">
        /// Roll initial speed.
        /// </summary>
        private float m_rollInitialSpeed;

        /// <summary class="cd-private-variable">
        /// Roll final speed.
        /// </summary>
        private float m_rollFinalSpeed;

        /// <summary class="cd-private-variable">
        /// Timer used to time the roll initial and final frames.
        /// </summary>
        private float m_rollTimer;

        /// <summary class="cd-private-variable">
        /// Total roll duration.
        /// </summary>
        private float m_rollDuration;

        /// <summary class="cd-private-variable">
        /// Speed factor linked to the target perceived scaling (applied at base computation).
        /// </summary>
        private float m_scalingFactor = 1f;

        /// <summary class="cd-private-variable">
        /// Maximum speed. This is an absolute value. In world unit per second.
        /// </summary>
        protected float m_maxSpeed = 8.5f;

        /// <summary class="cd-private-variable">
        /// Snapping to target speed.
        /// </summary>
        private float m_snapSpeed = 24.0f;
        
        /// <summary class="cd-private-variable">
        /// Debug roll distance.
        /// </summary>
        private float __debugDistance;

        /// <summary class="cd-private-variable">
        /// Flag which stores if the GameCharacter is moving or not.
        /// </summary>
        private bool m_isMoving;
        #endregion

        #region public
        /// <summary class="cd-public-function">
        /// Constructor
        /// </summary>
        public CharacterMovementComponent(GameCharacter character)
            : base(character)
        {
            m_controller = character.GetComponent<CharacterController>();
            m_speedAlterations = new List<SpeedAlterationData>() ;
            m_playerCollisionLayer = MightyGlobals.GetBaseCollisionLayer(TargetableSide.Human);
            m_monsterCollisionLayer = MightyGlobals.GetBaseCollisionLayer(TargetableSide.Monster);
        }
        
        /// <summary>
        /// Retrieves the max speed of this GameCharacter object.
        /// Maximum speed. This is an absolute value. In world unit per second.
        /// </summary>
        public float MaxSpeed
        {
            get { return m_maxSpeed; }
            set { m_maxSpeed = value; }
        }

        /// <summary>
        /// Retrieves the CharacterController of this GameCharacter object.
        /// </summary>
        public CharacterController Controller
        {
            get { return m_controller;  }
        }

        /// <summary>
        /// Retrieves the flag which stores if the GameCharacter is moving or not.
        /// </summary>
        public bool IsMoving
        {
            get { return m_isMoving; }
        }

        /// <summary class="cd-public-function">
        /// Initializes this movement component with given parameters.
        /// </summary>
        /// <param name="scalingFactor">The value of the perceived scaling factor.</param>
        public void Initialize(float scalingFactor)
        {
            m_controller.enabled = true;
            // The height is the larger of 2 world units and 3.5 times the radius, so a radius of
            // 0.4 gives 2.0 and a radius of 1.0 gives 3.5.
            m_controller.height = Mathf.Max(c_characterControllerMinHeight, m_controller.radius * c_characterControllerRadiusToHeightMultiplier);
            // The scaling factor multiplies every later move speed and both roll distances, so it
            // has to be set before any movement is applied.
            m_scalingFactor = scalingFactor;
        }

        /// <summary class="cd-public-function">
        /// Resets the movement statistics.
        /// </summary>
        public void Reset()
        {
            ClearSpeedAlterations();
        }

        /// <summary class="cd-public-function">
        /// Applies a relative movement, in world unit, to the GameCharacter
        /// </summary>
        /// <param name="translation">The movement to apply to the GameCharacter.</param>
        public void RawMove(Vector3 translation, float speed)
        {
            // The speed goes through the speed alterations after scaling, and the result is never
            // negative, so a strong slow stops the move rather than reversing it. The translation
            // is not normalized here, so its length also scales the move.
            m_controller.Move(translation * TimeManager.GameDeltaTime * ApplySpeedAlteration(m_scalingFactor * speed));
        }

        /// <summary class="cd-public-function">
        /// Applies a given movement onto the GameCharacter, that takes into account the Game data settings. This doesn't play/start the move animation and is only about pure move and attributes computation. This is a SLOW algorithm.
        /// </summary>
        /// <param name="translation">Movement translation to apply</param>
        /// <param name="speed">Movement speed factor</param>
        /// <param name="maxSpeed">Maximum clamp for the move</param>
        public Vector3 Move(Vector3 translation, float speed, float maxSpeed)
        {
			// The facing is taken from the raw translation, before any speed is applied, so a zero
			// translation gives Unity's zero-direction LookRotation case.
			transform.rotation = Quaternion.LookRotation(translation);

            // Worked example: a unit translation, speed 1, no alterations, a scaling factor of 1,
            // maxSpeed 8.5 and a 0.02 s delta give a move of 0.17 units.
            Vector3 moveTranslation = translation * TimeManager.GameDeltaTime * ApplySpeedAlteration(m_scalingFactor * speed) * maxSpeed;

            m_controller.Move(moveTranslation);

            // Callers subtract this vector's magnitude from a remaining distance, so it must be
            // the requested translation and not the distance actually covered after collisions.
            return moveTranslation;
        }

        /// <summary class="cd-public-function">
        /// Applies a given movement onto the GameCharacter, that takes into account the Game data settings. This plays/starts the move animation.
        /// </summary>
        public void MoveAction(Vector3 translation, float speed)
        {
            Move(translation, speed, m_maxSpeed);   
            
            GameCharacter gameCharacter = (GameCharacter)character;
            // The animation receives the altered speed without the scaling factor or maxSpeed,
            // unlike the physical move.
            gameCharacter.VisualComponent.Move(ApplySpeedAlteration(speed));

            m_isMoving = true;
        }
       
        /// <summary class="cd-public-function">
        /// Turns the character towards a given direction.
        /// </summary>
        /// <param name="dir">The direction to turn to.</param>
        public void Turn(Vector3 dir)
        {
            transform.rotation = Quaternion.LookRotation(dir);
        }

        /// <summary class="cd-public-function">
        /// Turns the character towards its target character.
        /// </summary>
        public void TurnToTarget(Targetable curTarget)
        {
            if (curTarget != null)
            {
                var direction = curTarget.transform.position - transform.position;
                direction.y = 0;
                transform.rotation = Quaternion.LookRotation(direction);
            }
        }

        /// <summary class="cd-public-function">
        /// Is the character currently snapping towards its target.
        /// </summary>
        public bool IsSnappingToTarget(MightyCharacterAction action, Targetable curTarget)
        {
            // With no target, only SnapWithNoTarget decides whether the snap counts; the result is
            // false whenever no snap is running.
            return m_snapStarted && (curTarget ? action.SnapToTarget : action.SnapWithNoTarget);
        }

        /// <summary class="cd-public-function">
        /// Attempts to snap towards the current target.
        /// </summary>
        public void SnapToTarget(Targetable curTarget, float timeFactor = 1f)
        {
            // The start delay counts down on Time.deltaTime, while the move itself uses
            // TimeManager.GameDeltaTime, so the two clocks can differ.
            m_snapStartTime -= Time.deltaTime;
            if (m_snapStartTime < 0f)
            {
                if (m_distanceToTargetPos > 0f)
                {
                    if (curTarget == null)
                    {
                        // Without a target, the lunge follows the current facing, so turning
                        // during the snap changes its direction.
                        m_translationToTargetPos = transform.forward;
                    }

                    // Both the speed and the cap are scaled by timeFactor, so the step grows with
                    // its square: a timeFactor of 2 covers four times the distance per frame.
                    var translation = Move(m_translationToTargetPos, 1f * timeFactor, m_snapSpeed * timeFactor);
                    // The last step can overshoot, leaving the remaining distance negative; the
                    // next call then ends the snap.
                    m_distanceToTargetPos -= translation.magnitude;
                }
                else
                {
                    m_snapStarted = false;
                }
            }
        }

        /// <summary class="cd-public-function">
        /// Starts the snapping to target action.
        /// </summary>
        public void StartSnapToTarget(Targetable curTarget, float snapDistance, float snapDuration, float snapStartTime)
        {
            Vector3 translationToTargetPos;
            float distanceToTargetPos;

            if (curTarget != null)
            {
                var curTargetTransform = curTarget.transform;
                translationToTargetPos = curTargetTransform.position - transform.position;
                translationToTargetPos.Set(translationToTargetPos.x, 0f, translationToTargetPos.z);
                // The clearance stops the lunge short of contact: a target 10 units away with
                // radius 1 gives 10 - 1 - 2 = 7, then the value is clamped to [0, snapDistance].
                distanceToTargetPos = translationToTargetPos.magnitude - curTarget.Radius - 2f;
                // When the character already overlaps that clearance the distance becomes 0, so
                // the snap ends on its first active frame without moving.
                distanceToTargetPos = Mathf.Clamp(distanceToTargetPos, 0f, snapDistance);
            }
            else
            {
                translationToTargetPos = transform.forward;
                distanceToTargetPos = snapDistance;
            }

            // The speed is worked out from the full snapDistance even when the target clamp
            // shortens the path, so a short lunge ends sooner than snapDuration. A snapDuration of
            // 0 gives an infinite or NaN speed.
            m_snapSpeed = snapDistance / snapDuration;
            m_snapStartTime = snapStartTime;
            // Height is dropped earlier, so the snap moves only on the horizontal plane; in the
            // no-target case the forward vector is used as it is.
            m_translationToTargetPos = translationToTargetPos.normalized;
            m_distanceToTargetPos = distanceToTargetPos;
            m_snapStarted = true;
        }

        /// <summary class="cd-public-function">
        /// Stops the movement of a GameCharacter. It stops the move animation.
        /// </summary>
        public void StopMovement()
        {
			GameCharacter gameCharacter = (GameCharacter)character;
            gameCharacter.VisualComponent.Move(0);

            m_isMoving = false;
        }

        /// <summary class="cd-public-function">
        /// Starts a roll.
        /// </summary>
        public void Roll(Vector3 direction)
        {
            m_rollDirection = direction;
            
            GameData  gameData = MightyBaseGame.GameData;
            
            float initialDistance = gameData.m_rollInitialDistance * m_scalingFactor;
            float finalDistance = gameData.m_rollFinalDistance * m_scalingFactor;
            float totalDistance = initialDistance + finalDistance;
            
            // Example: an initial distance of 3 over 0.2 s gives 15 units/s; a final distance of 1
            // over 0.3 s gives about 3.33 units/s. A zero duration in the game data divides by
            // zero.
            m_rollInitialSpeed = initialDistance / gameData.m_rollInitialDuration;
            m_rollFinalSpeed = finalDistance / gameData.m_rollFinalDuration;

            __debugDistance = totalDistance;
            m_distanceToTargetPos = totalDistance;
            m_rollTimer = 0f;
            m_rollDuration = gameData.m_rollInitialDuration + gameData.m_rollFinalDuration;

            // Players and monsters stop colliding for the whole roll. This is a global physics
            // setting, so it affects every character on those layers, and UpdateRoll only restores
            // it on the frame the roll ends.
            Physics.IgnoreLayerCollision(m_playerCollisionLayer, m_monsterCollisionLayer, true);
        }
        
        /// <summary class="cd-public-function">
        /// Updates the roll.
        /// </summary>
        public void UpdateRoll()
        {
            // This records whether the roll was still running before this frame's time is added,
            // so the end-of-roll work below runs on exactly one frame.
            bool isRolling = m_rollTimer < m_rollDuration;
            
            m_rollTimer += Time.deltaTime;
            if (m_rollTimer < m_rollDuration)
            {
                float initialDuration = MightyBaseGame.GameData.m_rollInitialDuration;
                float movementTimer = m_rollTimer - initialDuration;
                float rollSpeed = m_rollFinalSpeed;
                
                if (m_rollTimer < initialDuration)
                {
                    rollSpeed = m_rollInitialSpeed;
                }
                else if (movementTimer > 0f && movementTimer < Time.deltaTime)
                {
                    // On the frame that crosses from the initial phase into the final phase, the
                    // speed is blended by how far the frame has gone past the boundary. For
                    // example, 0.005 s past the boundary in a 0.02 s frame gives 0.25 × final
                    // speed + 0.75 × initial speed.
                    float movementTimerRatio = movementTimer / Time.deltaTime;
                    rollSpeed = movementTimerRatio * m_rollFinalSpeed + (1f - movementTimerRatio) * m_rollInitialSpeed;
                }

                // Roll speed goes through Move, so speed alterations and the scaling factor also
                // apply, and traveled distance can differ from the data distances.
                var translation = Move(m_rollDirection.normalized, 1f, rollSpeed);
                float distance = translation.magnitude;
                
                // This counts the remaining distance down from the planned total, so the debug log
                // below prints what is left, not what was traveled.
                m_distanceToTargetPos -= distance;
                m_isMoving = true;
            }

            // This is true only on the frame the timer first reaches the duration; later calls
            // find the roll already finished and do nothing.
            isRolling = isRolling && m_rollTimer >= m_rollDuration;
            if (isRolling)
            {
                Physics.IgnoreLayerCollision(m_playerCollisionLayer, m_monsterCollisionLayer, false);
                
                if (MightyBaseGame.GameData.DebugRollDistance)
                {
                    BHLog.Debug("Evade: traveled " + m_distanceToTargetPos.ToString() + ", should have traveled " + __debugDistance.ToString() + " result = " + (m_distanceToTargetPos == __debugDistance).ToString() + " pos = " + this.character.transform.position.ToString() + "and translation = " + m_rollDirection.ToString());
                }
            }
        }

        /// <summary class="cd-public-function">
        /// Enables collision detections.
        /// </summary>
        public void EnableCollisions()
        {
            m_controller.detectCollisions = true;
        }

        /// <summary class="cd-public-function">
        /// Disables collision detections.
        /// </summary>
        public void DisableCollisions()
        {
            m_controller.detectCollisions = false;
        }

        /// <summary class="cd-public-function">
        /// Manual update of the movement component.
        /// </summary>
        public void ManualUpdate()
        {
            UpdateSpeedAlteration();
        }

        /// <summary class="cd-public-function">
        /// Retrieves the collision radius.
        /// </summary>
        public float GetRadius()
        {
            return m_controller.radius;
        }
        #endregion

        #region Speed Alteration
        /// <summary class="cd-public-function">
        /// Starts a speed alteration.
        /// </summary>
        public void StartSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            // A repeat of the same effect from the same source only restarts its timer, so an
            // effect never stacks with itself, and no second start notification or vfx is produced.
            var speedAlterationData = FindSpeedAlterationData(movementAlterationData, sourceId);
            if (speedAlterationData != null)
            {
                speedAlterationData.Timer = 0f;
            }
            else
            {
                // Creating speed alteration data
                speedAlterationData = new SpeedAlterationData();
                // Lookups match on EffectData and SourceId, so each source of the same effect
                // keeps its own entry.
                speedAlterationData.EffectData = movementAlterationData;
                speedAlterationData.SourceId = sourceId;
                speedAlterationData.Timer = 0f;
                speedAlterationData.Vfx = new PoolableComposedVfx();

                // Starting speed alteration vfx
                StartSpeedAlterationVfx(speedAlterationData);

                // Registering speed alteration
                m_speedAlterations.Add(speedAlterationData);

                if (m_startBuffWatcher != null && !movementAlterationData.IsSilentBuff)
                {
                    // The notification uses the full data duration even though expiry is measured
                    // against Timer, which restarts on a repeat.
                    m_startBuffWatcher.Invoke(BuffType.MSPD, movementAlterationData.Duration);
                }
            }            
        }

        /// <summary class="cd-private-function">
        /// Starts the vfx that depicts the speed alteration.
        /// </summary>
        private void StartSpeedAlterationVfx(SpeedAlterationData speedAlterationData)
        {
            // With no vfx asset, the pooled vfx object stays uninitialized; the stop path handles
            // this because it checks IsRunning.
            if (speedAlterationData.EffectData.Vfx == null) return;

            speedAlterationData.Vfx.Initialize(speedAlterationData.EffectData.Vfx);

            PoolableComposedVfx speedAlterationVfx = speedAlterationData.Vfx;
            if (speedAlterationVfx.HasMandatoryData())
            {
                speedAlterationVfx.Attach(transform, m_controller.bounds, Vector3.zero);
                speedAlterationVfx.SetColor(Color.white);
                speedAlterationVfx.ActivateVFX();
            }
        }

        /// <summary class="cd-private-function">
        /// Stops the speed alteration.
        /// </summary>
        /// <param name="speedAlterationIndex">Index of the speed alteration</param>
        private void StopSpeedAlteration(int speedAlterationIndex)
        {
            SpeedAlterationData speedAlterationData = m_speedAlterations[speedAlterationIndex];
            StopSpeedAlteration(speedAlterationData);
        }

        /// <summary class="cd-public-function">
        /// Stops a speed alteration.
        /// </summary>
        /// <param name="movementAlterationData">An instance of movement alteration data</param>
        public void StopSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            SpeedAlterationData speedAlterationData = FindSpeedAlterationData(movementAlterationData, sourceId);
            if (speedAlterationData != null)
            {
                StopSpeedAlteration(speedAlterationData);
            }
        }

        /// <summary class="cd-public-function">
        /// Stops a speed alteration.
        /// </summary>
        /// <param name="speedAlterationData">An instance of speed alteration data</param>
        public void StopSpeedAlteration(SpeedAlterationData speedAlterationData)
        {
            StopSpeedAlterationVfx(speedAlterationData);
            // The vfx is stopped before the entry is removed, and the stop notification fires
            // afterwards, so watchers see the alteration already gone.
            m_speedAlterations.Remove(speedAlterationData);

            if (m_stopBuffWatcher != null && !speedAlterationData.EffectData.IsSilentBuff)
            {
                m_stopBuffWatcher.Invoke(BuffType.MSPD, speedAlterationData.EffectData.Duration);
            }
        }

        /// <summary class="cd-public-function">
        /// Aborts a speed alteration.
        /// </summary>
        /// <param name="movementAlterationData">An instance of movement alteration data</param>
        public void AbortSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            var speedAlterationData = FindSpeedAlterationData(movementAlterationData, sourceId);
            if (speedAlterationData != null)
            {
                StopSpeedAlteration(speedAlterationData);
            }
        }

        /// <summary class="cd-public-function">
        /// Stops the vfx that depicts the speed alteration.
        /// </summary>
        /// <param name="speedAlterationData">An instance of speed alteration data</param>
        private void StopSpeedAlterationVfx(SpeedAlterationData speedAlterationData)
        {
            PoolableComposedVfx speedAlterationVfx = speedAlterationData.Vfx;
            if (speedAlterationVfx != null && speedAlterationVfx.IsRunning())
            {
                speedAlterationVfx.Detach();
                speedAlterationVfx.EndVfx();
            }
        }

        /// <summary class="cd-private-function">
        /// Clears all remaining speed alterations.
        /// </summary>
        private void ClearSpeedAlterations()
        {
            int speedAlterationCount = m_speedAlterations.Count;
            // The loop runs backwards because each stop removes its entry from the list.
            for (int speedAlterationIndex = speedAlterationCount - 1; speedAlterationIndex >= 0; speedAlterationIndex--)
            {
                StopSpeedAlteration(speedAlterationIndex);
            }
        }

        /// <summary class="cd-private-function">
        /// Finds and returns a speed alteration data ghiven a movement alteration.
        /// </summary>
        /// <param name="movementAlterationData">An instance of movement alteration data</param>
        private SpeedAlterationData FindSpeedAlterationData(MovementEffectData movementAlterationData, ushort sourceId)
        {
            int speedAlterationCount = m_speedAlterations.Count;
            for (int speedAlterationIndex = 0; speedAlterationIndex < speedAlterationCount; speedAlterationIndex++)
            {
                SpeedAlterationData speedAlterationData = m_speedAlterations[speedAlterationIndex];
                // The match uses both the effect data and the source identifier.
                if (speedAlterationData.EffectData.Equals(movementAlterationData) && speedAlterationData.SourceId == sourceId)
                {
                    return speedAlterationData;
                }
            }

            return null;
        }

        /// <summary class="cd-private-function">
        /// Updates the speed alteration.
        /// </summary>
        private void UpdateSpeedAlteration()
        {
            int speedAlterationCount = m_speedAlterations.Count;
            // The loop runs backwards so an expired entry can be removed during the pass without
            // skipping the next one.
            for (int speedAlterationIndex = speedAlterationCount - 1; speedAlterationIndex >= 0; speedAlterationIndex--)
            {
                SpeedAlterationData speedAlterationData = m_speedAlterations[speedAlterationIndex];
                if (!speedAlterationData.EffectData.Infinite)
                {
                    speedAlterationData.Timer += TimeManager.GameDeltaTime;
                    // Expiry is strict, so an entry is still active on the frame its timer equals
                    // Duration.
                    if (speedAlterationData.Timer > speedAlterationData.EffectData.Duration)
                    {
                        StopSpeedAlteration(speedAlterationIndex);
                    }
                }
            }
        }
        
        /// <summary class="cd-public-function">
        /// Applies all remaining speed alteration on the given speed.
        /// </summary>
        /// <param name="speed">A speed value</param>
        /// <return>The given speed modified by the remaining speed alterations (can't be negative)</return>
        public float ApplySpeedAlteration(float speed)
        {
            float deltaSpeed = 0f;
            int speedAlterationCount = m_speedAlterations.Count;
            for (int speedAlterationIndex = 0; speedAlterationIndex < speedAlterationCount; speedAlterationIndex++)
            {
                SpeedAlterationData speedAlterationData = m_speedAlterations[speedAlterationIndex];
                if (speedAlterationData.EffectData.IsRelative)
                {
                    // Relative effects scale the base speed, not the running total, so they add up
                    // rather than multiply. For example, a base speed of 10 with 0.5 and 1.2 gives
                    // 10 + (-5) + 2 = 7.
                    deltaSpeed += (speedAlterationData.EffectData.Value - 1f) * speed;
                }
                else
                {
                    // Absolute values are added in world units per second, whatever the base
                    // speed.
                    deltaSpeed += speedAlterationData.EffectData.Value;
                }
            }

            // The result is floored at 0, so slows can stop a character but never move it
            // backwards.
            return Mathf.Max(0f, speed + deltaSpeed);
        }
        #endregion

        #region IBuffComponent implementation
        /// <summary class="cd-interface-implementation">
        /// Implementation of the IBuffComponent interface
        /// </summary>
        void IBuffComponent.RegisterBuffWatchers(BuffActionWatcher startBuffWatcher, BuffActionWatcher stopBuffWatcher)
        {
            // Both watchers may be null; each notification checks before invoking.
            m_startBuffWatcher = startBuffWatcher;
            m_stopBuffWatcher = stopBuffWatcher;
        }
        #endregion
    }
}
