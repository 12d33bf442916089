/*
 * Runs a pooled loot prop from idle to looted and back to the pool. Awake sets up its Targetable
 * with Interact as the hit callback; the first hit disables collision, unregisters the target,
 * sets the animator's IsActivated bool and swaps idle effects for activation effects and sound.
 * Animator state behaviours hooked in Reinit then call DropAnimationEvent partway through the
 * animation to scatter the drops, and EndAnimationEvent at its end to start a fade. Update
 * advances the fade, waits for activation particles to die and returns the prop to the pool, and
 * OnBackFromPool calls Reinit to restore the idle state.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace WelroLor
{
    /// <summary>
    /// Object that is placed in the room and rewards the player when it is interacted with.
    /// A Drop Trigger is activated when the prop is interacted with. What will
    /// Be dropped in the drop trigger is determined by the type of prop.
    /// </summary>
    [SelectionBase]
    public abstract class RewardingProp : PoolElement, ITrackedObject
    {
        /// <summary>
        /// COUNT follows the real types, so its value, 2, is their number.
        /// </summary>
        public enum RewardingPropType
        {
            Chest = 0,
            Destructible = 1,
            COUNT
        }

        public delegate void OnStartDelegate();

        public GameObject m_idleParticleObject;
        private ParticleSystem[] m_idleParticleArray;
        /// <summary>
        /// Idle effects are dropped in Awake when this level is above the device's VFX level; the
        /// activation level works the same way.
        /// </summary>
        public int m_idleVfxLodLevel;

        public GameObject m_activationParticleObject;
        private ParticleSystem[] m_activationParticleArray;
        public int m_activationVfxLodLevel;

        /// <summary>
        /// Normalized point in the activation animation at which the drop happens; handed to the
        /// StatePercentageNotifier in Reinit.
        /// </summary>
        [Range(0f, 1f)]
        public float m_animationDropTime = .3f;
        protected bool m_hasBeenInteracted;
        /// <summary>
        /// Length in seconds of the alpha fade that follows the activation animation.
        /// </summary>
        private float m_fadeAnimationDuration = .15f;

        private Targetable m_targetable;
        private Animator m_animator;
        private Animation m_animation;
        private bool hasActivated;
        private DropSource m_dropSource;
        /// <summary>
        /// Hashed once for all instances so SetBool avoids a string lookup.
        /// </summary>
        private static int IS_ACTIVATED_BOOL = Animator.StringToHash("IsActivated");
        /// <summary>
        /// Protected, so a subclass can set it; read on every Reinit to initialize the drop source.
        /// </summary>
        protected GameplayElementType m_dropSourceType;
        private Collider m_collisionBox;
        private NavMeshObstacle m_navMeshObstacle;
        [SerializeField] private Material BeforeActivationMaterial;
        private Material m_materialBase;
        private bool m_fadeOnActivation;
        [SerializeField] private Material FadeActivationMaterial;
        private Material m_materialFade;
        private Renderer m_rendrer;

        /// <summary>
        /// Reused across drops; cleared and refilled with navmesh spots each time.
        /// </summary>
        private List<Vector3> m_destinationPositions = new List<Vector3>();
        private const string c_fade_alpha = "_Alpha";

        private AudioComponent m_AudioComponent;
        [SerializeField] private SoundData m_ActivationSFX;

        public OnStartDelegate onStartDelegate;

        public DropSource DropSource
        {
            get
            {
                return m_dropSource;
            }
        }

        public virtual void Awake()
        {
            // Per-instance copies, so changing the fade alpha on one prop leaves the material
            // assets and other props untouched.
            m_materialBase = new Material(BeforeActivationMaterial);
            if (FadeActivationMaterial != null)
            {
                m_fadeOnActivation = true;
                m_materialFade = new Material(FadeActivationMaterial);
            }
            else
            {
                m_fadeOnActivation = false;
            }
            m_rendrer = GetComponentInChildren<SkinnedMeshRenderer>();
            // The renderer bounds set the target radius to half the larger horizontal size; e.g. a
            // 2 by 1 footprint gives 1.
            Vector3 _size = m_rendrer.bounds.size;

            m_dropSource = new DropSource();
            m_targetable = GetComponent<Targetable>();
            m_targetable.Initialize(TargetableSide.Destructible, 20f, Mathf.Max(_size.x, _size.z) / 2f);
            // The Targetable calls back into this prop for its state, its hits and its audio.
            m_targetable.IsTargetable = CanBeInteractedWith;
            m_targetable.OnHitDelegate = Interact;
            m_targetable.GetAudioComponentDelegate = GetAudioComponent;
            m_collisionBox = GetComponent<Collider>();
            m_navMeshObstacle = GetComponent<NavMeshObstacle>();
            m_animator = GetComponent<Animator>();

            if (m_ActivationSFX != null)
            {
                m_AudioComponent = new GameAudioComponent(transform);
            }

            int vfxLod = SingletonMonoBehaviour<MightyDeviceParams>.Instance.VfxLodLevel;

            // Nulling the object makes every particle helper skip its work, since each checks it
            // first.
            if (m_idleVfxLodLevel > vfxLod)
            {
                m_idleParticleObject = null;
            }
            if (m_activationVfxLodLevel > vfxLod)
            {
                m_activationParticleObject = null;
            }

            if (m_idleParticleObject != null)
            {
                m_idleParticleArray = m_idleParticleObject.GetComponentsInChildren<ParticleSystem>();
            }
            if (m_activationParticleObject != null)
            {
                m_activationParticleArray = m_activationParticleObject.GetComponentsInChildren<ParticleSystem>();
            }
            PlayIdleParticles();
        }

        void Start()
        {
            if (onStartDelegate != null)
            {
                onStartDelegate();
            }
        }

        private void PlayIdleParticles()
        {
            if (m_idleParticleObject != null)
            {
                for (int i = 0; i < m_idleParticleArray.Length; ++i)
                {
                    if (m_idleParticleArray[i].isStopped)
                    {
                        m_idleParticleArray[i].Play(true);
                    }
                }
            }
        }

        private void StopIdleParticles()
        {
            if (m_idleParticleObject != null)
            {
                for (int i = 0; i < m_idleParticleArray.Length; ++i)
                {
                    if (m_idleParticleArray[i].isPlaying)
                    {
                        m_idleParticleArray[i].Stop(true);
                        // Cleared as well, so stopped idle particles vanish at once instead of
                        // dying out.
                        m_idleParticleArray[i].Clear(true);
                    }
                }
            }
        }

        public abstract RewardingPropType GetRewardingPropType();

        private void PlayActivationParticles()
        {
            if (m_activationParticleObject != null)
            {
                for (int i = 0; i < m_activationParticleArray.Length; ++i)
                {
                    if (m_activationParticleArray[i].isStopped)
                    {
                        m_activationParticleArray[i].Play(true);
                    }
                }
            }
        }

        private void StopActivationParticles()
        {
            if (m_activationParticleObject != null)
            {
                for (int i = 0; i < m_activationParticleArray.Length; ++i)
                {
                    if (m_activationParticleArray[i].isPlaying)
                    {
                        m_activationParticleArray[i].Stop(true);
                    }
                    // Cleared whether or not it was playing, so a reused prop starts with no
                    // leftover activation particles.
                    m_activationParticleArray[i].Clear(true);
                }
            }
        }

        /// <summary>
        /// Returns false when the activation effects were dropped for LOD, so the prop goes back to
        /// the pool right after its fade.
        /// </summary>
        private bool IsActivationParticleAlive()
        {
            if (m_activationParticleObject != null)
            {
                for (int i = 0; i < m_activationParticleArray.Length; ++i)
                {
                    if (m_activationParticleArray[i].IsAlive())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void PlayActivationAudio()
        {
            // The audio component is created only when an activation sound is set, so without one
            // this does nothing.
            if (m_AudioComponent == null)
                return;

            m_AudioComponent.Play(m_ActivationSFX);
        }

        public void Reinit()
        {
            // Registers again because Interact and OnReturnToPool unregister the target.
            m_targetable.RegisterTargetable();
            try
            {
                // A KeyNotFoundException from the drop source is swallowed so the rest of the
                // reset still runs.
                m_dropSource.Initialize(m_dropSourceType);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
            }
            m_hasBeenInteracted = false;
            m_isFading = false;
            m_collisionBox.enabled = true;
            if (m_navMeshObstacle != null)
            {
                m_navMeshObstacle.enabled = true;
            }
            // Puts back the base copy in place of the fade material EndAnimationEvent may have
            // set.
            m_rendrer.material = m_materialBase;
            m_animator.SetBool(IS_ACTIVATED_BOOL, false);
            PlayIdleParticles();
            StopActivationParticles();

            // Rebinds the animator behaviours to this instance each time it leaves the pool: the
            // drop callback fires at m_animationDropTime and EndAnimationEvent when the state
            // completes.
            StatePercentageNotifier _statePercentageNotifier = m_animator.GetBehaviour<StatePercentageNotifier>();
            _statePercentageNotifier.SetupPercentageEvent(m_animationDropTime, DropAnimationEvent);
            StateCompleteNotifier _stateCompleteNotifier = m_animator.GetBehaviour<StateCompleteNotifier>();
            _stateCompleteNotifier.StateCompleteFct = EndAnimationEvent;
        }

        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
            Reinit();
        }

        public override void OnReturnToPool(bool populating)
        {
            // After an interaction the target is already unregistered, and while the pool is being
            // populated this step is skipped as well.
            if (!populating && !m_hasBeenInteracted)
            {
                m_targetable.UnregisterTargetable();
            }
            base.OnReturnToPool(populating);
        }

        private void Interact(ActionEffectTypes damageType, float damaged, bool isCritical, ushort sourceId, float shakeFactor, bool canBeEscaped, ref AttackReport attackReport)
        {
            // The report is cleared on every hit, so hits after the first leave it empty.
            attackReport.ClearReport();
            if (CanBeInteractedWith())
            {
                // Setting the flag first makes CanBeInteractedWith false, so later hits and the
                // Targetable's IsTargetable check both see the prop as used.
                m_hasBeenInteracted = true;
                m_collisionBox.enabled = false;
                m_targetable.UnregisterTargetable();
                m_animator.SetBool(IS_ACTIVATED_BOOL, true);
                StopIdleParticles();
                PlayActivationParticles();
                PlayActivationAudio();
                SingletonMonoBehaviour<WelroLorSystem>.Instance.GameEvent.OnPropsActivated(GetRewardingPropType());
            }
        }

        private bool CanBeInteractedWith()
        {
            return !m_hasBeenInteracted;
        }

        public virtual void DropAnimationEvent()
        {
            m_destinationPositions.Clear();
            // Asks for one navmesh spot per drop around the prop, then drops everything from its
            // position toward those spots.
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref m_destinationPositions, m_dropSource.GetDropCount(), transform.position, false);
            m_dropSource.DropAll(transform.position, ref m_destinationPositions);
            if (m_navMeshObstacle != null)
            {
                // The obstacle is lifted once the loot is out, so it no longer blocks the navmesh
                // here.
                m_navMeshObstacle.enabled = false;
            }
        }

        public virtual void EndAnimationEvent()
        {
            // Without a fade material nothing further happens, and the fade is the only path in
            // this class that leads to ReturnToPool.
            if (m_fadeOnActivation)
            {
                m_isFading = true;
                m_fadeAnimationTimer = 0f;
                m_rendrer.material = m_materialFade;
            }
        }

        private float m_fadeAnimationTimer;
        private bool m_isFading;
        private void UpdateFade()
        {
            if (m_isFading)
            {
                // Example: after 0.075 s of a 0.15 s fade the ratio is 0.5 and alpha 0.5; the
                // ratio is capped at 1 so the equality check can end the fade.
                m_fadeAnimationTimer += Time.deltaTime;
                float _timerRatio = m_fadeAnimationTimer / m_fadeAnimationDuration;
                _timerRatio = Mathf.Min(_timerRatio, 1f);
                m_materialFade.SetFloat(c_fade_alpha, 1f - _timerRatio);
                if (_timerRatio == 1f)
                {
                    OnEndFade();
                    m_isFading = false;
                }
            }
        }

        private void OnEndFade()
        {
            // Waits while activation particles are still alive, so returning to the pool does not
            // cut them off.
            if (IsActivationParticleAlive())
            {
                m_waitingForParticlesToEnd = true;
            }
            else
            {
                ReturnToPool();
            }
        }

        private bool m_waitingForParticlesToEnd;
        private void UpdateWaitingEndActivationParticles()
        {
            if (m_waitingForParticlesToEnd)
            {
                if (!IsActivationParticleAlive())
                {
                    m_waitingForParticlesToEnd = false;
                    ReturnToPool();
                }
            }
        }

        /// <summary>
        /// Both steps are idle unless a fade or a wait for particles is in progress.
        /// </summary>
        private void Update()
        {
            UpdateFade();
            UpdateWaitingEndActivationParticles();
        }

        /// <summary>
        /// Constant 1; a subclass can override it to report partial progress.
        /// </summary>
        public virtual float GetTrackedProgression()
        {
            return 1f;
        }

        public Transform GetLinkedTransform()
        {
            return transform;
        }

        public void OnSpawnedBySpawnerWave(MightySpawnerWave wave)
        {
            // Do nothing
        }

        public AudioComponent GetAudioComponent()
        {
            return m_AudioComponent;
        }
    }
}
