using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary class="cd-public-type">
    /// A component that handles targetable for a GameCharacter object.
    /// </summary>
    public class CharacterTargetComponent : CharacterGameComponent
    {
        #region Variables
        /// <summary class="cd-private-variable">
        /// Targetable component.
        /// </summary>
        private Targetable m_targetable;

        /// <summary class="cd-private-variable">
        /// Targetter component.
        /// </summary>
        private Targetter m_targetter;

        /// <summary class="cd-private-variable">
        /// Ai target component.
        /// </summary>
        private Targetable m_aiTarget;

        /// <summary class="cd-private-variable">
        /// Character TargetableSide.
        /// </summary>
        private TargetableSide m_characterSide;

        /// <summary class="cd-private-variable">
        /// Attacking TargetableSide.
        /// </summary>
        private TargetableSide m_attackingSide;

        /// <summary class="cd-private-variable">
        /// Delegate to invoke when a targetable is unregistered
        /// </summary>
        private UnregisterTargetableDelegate m_unregisterDelegate;

        /// <summary class="cd-private-variable">
        /// Distance at which the target point is. The target point is the point used to focus the character.
        /// </summary>
        private float m_TargetingMinDistance = 4.0f;

        /// <summary class="cd-private-variable">
        /// Maximum distance for focus
        /// </summary>
        private float m_TargettingMaxDistance = 10.0f;
        #endregion

        #region Public
        /// <summary class="cd-public-type">
        /// Constructor.
        /// </summary>
        public CharacterTargetComponent(GameCharacter character)
            : base(character)
        {
            m_targetter = new Targetter();
            m_targetable = gameObject.AddComponent<Targetable>();
            // IsTargettable decides eligibility each time it is called, so a dying character can
            // still be targeted while the manager still holds it.
            m_targetable.IsTargetable = IsTargettable;
            m_targetable.OnHitDelegate = character.Hit;
            m_targetable.OnHealDelegate = character.Heal;
            m_targetable.OnAfflictDelegate = character.AfflictionComponent.Afflict;

            m_targetable.OnBuffDelegate = character.StartBuff;
            m_targetable.OnStopBuffDelegate = character.BuffComponent.AbortBuff;

            m_targetable.OnShieldDelegate = character.StartShield;
            m_targetable.OnStopShieldDelegate = character.StopShield;

            m_targetable.OnStartMovementAlterationDelegate = character.StartSpeedAlteration;
            m_targetable.OnStopMovementAlterationDelegate = character.StopSpeedAlteration;

            m_targetable.OnStartActionAlterationDelegate = character.ActionAlterationComponent.StartActionAlteration;
            m_targetable.OnStopActionAlterationDelegate = character.ActionAlterationComponent.StopActionAlteration;

            m_targetable.GetHitVFXScaleDelegate = character.GetHitVFXScale;
            m_targetable.GetHitTimeStampDelegate = character.GetHitTimeStamp;

            m_targetable.OnDropCoinsDelegate = character.DropCoins;
            m_targetable.GetAudioComponentDelegate = character.GetAudioComponent;
            
            m_targetable.GetFamilyIdDelegate = character.GetFamilyId;

            // The despawn callback is bound only for characters that can despawn; the others leave
            // it unset.
            if (character.CanDespawn)
            {
                m_targetable.OnDespawnDelegate = character.Despawn;
            }

            m_targetable.OnSpawnDelegate = character.Spawn;

            // The delegate is stored once so the same instance is added to each target's watcher
            // list.
            m_unregisterDelegate = OnTargetUnregistered;
        }

        /// <summary class="cd-public-function">
        /// Retrieves the targeter.
        /// </summary>
        public Targetter Targetter
        {
            get { return m_targetter; }
        }

        /// <summary class="cd-public-function">
        /// Retrieves the targetable.
        /// </summary>
        public Targetable Targetable
        {
            get { return m_targetable; }
        }

        /// <summary class="cd-public-function">
        /// Retrieves the current target.
        /// </summary>
        public Targetable CurrentTarget
        {
            get { return m_targetter.GetCurrentTarget(); }
        }

        /// <summary class="cd-public-function">
        /// Retrieves the current AI target.
        /// </summary>
        public Targetable AITarget
        {
            get { return m_aiTarget; }
        }

        /// <summary class="cd-public-function">
        /// Retrieves the character TargetableSide.
        /// </summary>
        public TargetableSide CharacterSide
        {
            get { return m_characterSide;  }
        }

        /// <summary class="cd-public-function">
        /// Retrieves the attacking TargetableSide.
        /// </summary>
        public TargetableSide AttackingSide
        {
            get { return m_attackingSide; }
        }

        /// <summary class="cd-public-function">
        /// Initialize this target component.
        /// </summary>
        /// <param name="targetingPriority">Targeting priority weight</param>
        public void Initialize(float targetingPriority)
        {
            // The sides must be set with SetSides before this call, since both the targetable and
            // the targetter read them here.
            m_targetable.Initialize(m_characterSide, targetingPriority, character.Radius);
            RegisterTargetable();

            m_targetter.Initialize(transform, m_attackingSide);
        }

        /// <summary class="cd-public-function">
        /// Resets the target statistics.
        /// </summary>
        public void Reset()
        {
            UnregisterTargetable();
        }

        /// <summary class="cd-public-function">
        /// Manual update of the target component.
        /// </summary>
        public void ManualUpdate()
        {
            // Update targeter
            m_targetter.ManualUpdate();
        }

        /// <summary class="cd-public-function">
        /// Setups an AI target.
        /// </summary>
        /// <param name="target">A targetable</param>
        public void SetAITarget(Targetable target)
        {
            Targetable aiPreviousTarget = m_aiTarget;
            m_aiTarget = target;

            if (null != target)
            {
                // The watcher is added on every call and never removed here, so setting the same
                // target again registers it more than once.
                target.UnregisterTargetableWatcher.Add(m_unregisterDelegate);
                // The previous target is passed so the character can react to the switch.
                character.OnTarget(aiPreviousTarget, target);
            }
            else
            {
                character.OnLoseTarget();
            }
        }
		
		/// <summary class="cd-public-function">
        /// Sets the sides.
        /// </summary>
        /// <param name="characterSide">target side from the character perspective</param>
        /// <param name="attackingSide">enemy side from the character perspective</param>
        public void SetSides(TargetableSide characterSide, TargetableSide attackingSide)
        {
            m_characterSide = characterSide;
            m_attackingSide = attackingSide;
            gameObject.layer = MightyGlobals.GetBaseCollisionLayer(characterSide);
        }

		
		
        /// <summary class="cd-public-function">
        /// Sets the distances the character is targeted.
        /// </summary>
        /// <param name="min">min distance</param>
        /// <param name="max">maxdistance</param>
        public void SetDistances(float min, float max)
        {
            m_TargetingMinDistance = min;
            m_TargettingMaxDistance = max;
        }

        /// <summary class="cd-public-function">
        /// Applies focus effect on current target, using an action's attributes.
        /// </summary>
        public void FollowTarget(MightyCharacterAction action, float animDuration)
        {
            bool targetFound = CurrentTarget != null;

            float targetingDistance = action.TargetingDistance;
            float snapDistance = targetFound ? action.SnapDistance : action.SnapNoTargetDistance;
            float snapDuration = targetFound ? action.SnapDuration : action.SnapNoTargetDuration;
            // The start delay is a fraction of the animation length: 0.25 of a 0.8 s animation
            // gives a 0.2 s delay.
            float snapStartTime = targetFound ? action.SnapStartNormTime * animDuration : action.SnapNoTargetStartNormTime * animDuration;
            bool snapToTarget = targetFound ? action.SnapToTarget : action.SnapWithNoTarget;

            // The targeting distance is clamped: with the defaults, an action distance of 15
            // becomes 10 and 2 becomes 4.
            m_targetter.SetTargetingDistance(Mathf.Clamp(targetingDistance, m_TargetingMinDistance, m_TargettingMaxDistance));
            character.MovementComponent.TurnToTarget(CurrentTarget);
            // The character turns even when immobilized; only the lunge is skipped.
            if (!character.IsImmobilized && snapToTarget)
            {
                character.MovementComponent.StartSnapToTarget(CurrentTarget, snapDistance, snapDuration, snapStartTime);
            }
        }

        /// <summary class="cd-public-function">
        /// Registers buff callbacks.
        /// </summary>
        /// <param name="buffIconsManager">Buff icons manager instance</param>
        public void RegisterBuffWatchers(BuffIconsManager buffIconsManager)
        {
            BuffActionWatcher startBuffWatcher = buffIconsManager.StartBuffWatcher;
            BuffActionWatcher stopBuffWatcher = buffIconsManager.StopBuffWatcher;

            ((IBuffComponent)character.BuffComponent).RegisterBuffWatchers(startBuffWatcher, stopBuffWatcher);
            ((IBuffComponent)character.ActionAlterationComponent).RegisterBuffWatchers(startBuffWatcher, stopBuffWatcher);
            ((IBuffComponent)character.MovementComponent).RegisterBuffWatchers(startBuffWatcher, stopBuffWatcher);
        }

        /// <summary class="cd-public-function">
        /// Invoked when a target is unregistered
        /// </summary>
        public void OnTargetUnregistered(Targetable target)
        {
            // Only the AI target is cleared; the targetter's current target is left alone.
            if (m_aiTarget == target)
            {
                m_aiTarget = null;
            }
        }

        /// <summary class="cd-public-function">
        /// Indicates if this targetable is elligible to be targeted.
        /// </summary>
        public bool IsTargettable()
        {
            // A dying character stays targetable while the target manager still lists it.
            return !character.IsDying || MightyTargetManager.HasTargetable(m_targetable, m_characterSide);
        }

        /// <summary class="cd-public-function">
        /// Registers this GameCharacter as a targetable.
        /// </summary>
        public void RegisterTargetable()
        {
            // Collisions are turned on before registering and turned off before unregistering, so
            // they stay in step with being targetable.
            character.MovementComponent.EnableCollisions();
            m_targetable.RegisterTargetable();
        }

        /// <summary class="cd-public-function">
        /// Unregisters this GameCharacter as a targetable.
        /// </summary>
        public void UnregisterTargetable()
        {
            character.MovementComponent.DisableCollisions();
            m_targetable.UnregisterTargetable();
        }
        
        #endregion
    }
}
