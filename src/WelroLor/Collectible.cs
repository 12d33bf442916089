/*
 * Drives a pooled pickup through a small state machine: Reset places it and starts a timed drop
 * from a start point to a destination, then it idles until a collector is known, moves toward that
 * collector, hides itself and goes back to the pool once its collect effects have finished. The
 * owner must call ManualUpdate each frame, because that is what advances the machine. A collector
 * comes from a Human-side trigger contact, from StartCollectingWithTransform, or from
 * auto-collection after an idle timeout. SetupFromPrefabs fills in the mesh and the optional idle
 * and collect effects, each gated by the device effect level.
 */
using System;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class Collectible : PoolElement
    {
        [SerializeField] Transform m_contentsRoot;
        [SerializeField] GameObject m_idleVFX;
        /// <summary>
        /// The idle effect is created only when this level is at or below the device's effect
        /// level; m_collectVfxLodLevel gates the collect effect the same way.
        /// </summary>
        [SerializeField] int m_idleVfxLodLevel;
        [SerializeField] GameObject m_collectVFX;
        [SerializeField] int m_collectVfxLodLevel;

        /// <summary>
        /// Filled only in Awake, from whatever m_collectVFX holds then; while null, play and stop
        /// do nothing and the is-playing check reports false.
        /// </summary>
        ParticleSystem[] m_collectPartSystems;

        protected enum CollectibleStates
        {
            None,
            Dropping,
            Idle,
            Wait,
            Collecting,
            Collected,
        }

        [SerializeField] protected GameObject m_mesh;

        Animation m_animation;
        const string ANIMATION_NAME = "CollectibleDroping";

        protected sealed class CollectibleFSM : FlexibleFSM
        {
            Collectible m_collectible;

            public Transform CollectorTransform;
            public Vector3 InitialPosition;
            public Vector3 Destination;

            /// <summary>
            /// Throws, so a machine is only usable when it is bound to a Collectible.
            /// </summary>
            private CollectibleFSM() { throw new System.Exception("use the ctor with arguments instead!"); }

            public CollectibleFSM(Collectible collectible)
            {
                m_collectible = collectible;
                // The states come from CollectibleStates, and the machine starts in None; it stays
                // there until Reset moves it to Dropping.
                CreateStatesFromEnum(typeof(CollectibleStates));
                InitialState = (int)CollectibleStates.None;
            }

            /// <summary>
            /// Recomputed on each entry to Idle; a threshold of zero or less turns auto-collection
            /// off, and the default threshold is 8 s.
            /// </summary>
            bool CanBeAutocollected;
            float AutoCollectThresholdTimer = 8.0f;

            public void SetAutoCollectThresholdTimer(float autoCollectThresholdTimer)
            {
                AutoCollectThresholdTimer = autoCollectThresholdTimer;
            }

            private Vector3 collectingVelocity;
            /// <summary>
            /// Drop duration in seconds. It sets both the position lerp and the speed of the drop
            /// animation.
            /// </summary>
            float DroppingTimer = 0.5f;
            float CollectingVelocity = 8f;// metre / s
            float CollectingSmoothFactor = 0.1f; // s
            float CollectingRadius = 2f; // meter

            void OnEnterDropping()
            {
                // Clears any collector left from the previous use; a collector set later, during
                // the drop, is kept and acted on as soon as Idle starts.
                CollectorTransform = null;
                m_collectible.PlayAnimation(DroppingTimer);
            }

            void OnUpdateDropping()
            {
                // Example: 0.25 s into a 0.5 s drop gives progress 0.5, halfway between the
                // points. The clamp makes progress exactly 1 once time is up, so the equality test
                // below does fire.
                float progress = Mathf.Clamp01(ElapsedTimeInState / DroppingTimer);
                m_collectible.transform.position = Vector3.Lerp(InitialPosition, Destination, progress);
                if (progress == 1f)
                {
                    State = (int)CollectibleStates.Idle;
                }
            }
            void OnEnterIdle()
            {
                CanBeAutocollected = AutoCollectThresholdTimer > 0.0f;
            }

            void OnUpdateIdle()
            {
                // After the timeout, the gatherer becomes the collector even without any contact.
                if (CanBeAutocollected && ElapsedTimeInState > AutoCollectThresholdTimer)
                {
                    CollectorTransform = m_collectible.GetGatherer();
                }

                if (null != CollectorTransform)
                {
                    State = (int)CollectibleStates.Wait;
                }
            }

            /// <summary>
            /// Wait lasts a single update before Collecting begins.
            /// </summary>
            void OnUpdateWait()
            {
                State = (int)CollectibleStates.Collecting;
            }

            void OnUpdateCollecting()
            {
                Vector3 coordinates = CollectorTransform.position + Vector3.up;
                Vector3 direction = coordinates - m_collectible.transform.position;
                // Only horizontal distance counts, so a height difference never holds back
                // collection.
                direction.y = 0f;
                // The velocity is reset each frame to 8 m/s toward the target before SmoothDamp
                // uses it, so every frame's damping starts from that speed.
                collectingVelocity = direction.normalized * CollectingVelocity;
                m_collectible.transform.position = Vector3.SmoothDamp(m_collectible.transform.position, coordinates, ref collectingVelocity, CollectingSmoothFactor);

                // Example: a collector 1.5 m away horizontally gives 2.25 ≤ 4, so the pickup
                // counts as collected within 2 m.
                if (direction.sqrMagnitude <= (CollectingRadius * CollectingRadius))
                {
                    State = (int)CollectibleStates.Collected;
                }
            }

            void OnEnterCollected()
            {
                m_collectible.PlayCollectVFX();
                m_collectible.Collect();
            }

            void OnUpdateCollected()
            {
                // Returns to the pool only once no collect particle system is alive; with none
                // cached and no sound, this happens on the first update.
                if (!m_collectible.IsCollectVFXPlaying() && !m_collectible.IsCollectSFXPlaying())
                {
                    m_collectible.ReturnToPool();
                }
            }
        }
        protected CollectibleFSM FSM;

        public virtual void ManualUpdate()
        {
            FSM.ManualUpdate();
        }

        public void SetupFromPrefabs(Mesh mesh, GameObject idle_vfx_prefab, GameObject collect_vfx_prefab)
        {
            // Needs a MeshFilter on m_mesh. The mesh is assigned before the checks below, so it is
            // set even when they throw.
            MeshFilter meshFilter = m_mesh.GetComponent<MeshFilter>();
            meshFilter.mesh = mesh;

            if (null == m_contentsRoot)
                throw new Exception("m_contentRoot is null in " + gameObject.name);
            // A second call throws once an idle effect exists, unless the effect level skipped it
            // the first time.
            if (null != m_idleVFX)
                throw new Exception("m_idleVFX already defined in " + gameObject.name);
            // The prefab is required even when the effect level would skip it.
            if (null == idle_vfx_prefab)
                throw new ArgumentNullException("idle_vfx_prefab");

            int vfxDeviceLod = Rendavio.SingletonMonoBehaviour<MightyDeviceParams>.Instance.VfxLodLevel;
            // Example: idle level 2 on a device at level 1 skips the effect and leaves m_idleVFX
            // null, and the other methods handle that case.
            if (m_idleVfxLodLevel <= vfxDeviceLod)
            {
                GameObject newIdleVFX = Instantiate(idle_vfx_prefab, m_contentsRoot.transform, false);
                if (null == newIdleVFX)
                    throw new Exception("idle_vfx not Instantiated!");

                m_idleVFX = newIdleVFX;
                m_idleVFX.SetActive(true);
            }

            if (null != m_collectVFX)
                throw new Exception("m_collectVFX already defined in " + gameObject.name);
            if (null == collect_vfx_prefab)
                throw new ArgumentNullException("collect_vfx_prefab");
            if (m_collectVfxLodLevel <= vfxDeviceLod)
            {
                GameObject newCollectVFX = Instantiate(collect_vfx_prefab, m_contentsRoot.transform, false);
                if (null == newCollectVFX)
                    throw new Exception("collect_vfx not Instantiated!");

                m_collectVFX = newCollectVFX;
                // Created inactive; PlayCollectVFX turns it on when collection completes.
                m_collectVFX.SetActive(false);
            }
        }

        protected virtual void Awake()
        {
            FSM = new CollectibleFSM(this);

            if (m_collectVFX != null)
            {
                // Only a collect effect present at Awake gets its particle systems cached here.
                m_collectPartSystems = m_collectVFX.GetComponentsInChildren<ParticleSystem>();
            }

            m_animation = GetComponentInChildren<Animation>();
        }

        public virtual void Reset(Vector3 position, Vector3 destination)
        {
            transform.position = position;
            // Undoes Collect, which hid the mesh and idle effect during the previous use.
            m_mesh.SetActive(true);

            if (m_idleVFX != null)
            {
                m_idleVFX.SetActive(true);
            }

            FSM.InitialPosition = position;
            FSM.Destination = destination;
            FSM.State = (int)CollectibleStates.Dropping;
        }

        public virtual Transform GetGatherer()
        {
            // Overridable; the default collector is the pet character.
            return SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PetCharacter.transform;
        }

        public void PlayAnimation(float time)
        {
            if (null != m_animation)
            {
                m_animation.Play();
                // Speed is the inverse of the duration. A 0.5 s drop gives speed 2, so the clip
                // plays at twice its normal rate.
                m_animation[ANIMATION_NAME].speed = 1f / time;
            }
        }

        public void PlayCollectVFX()
        {
            if (m_collectPartSystems == null)
            {
                return;
            }

            m_collectVFX.SetActive(true);
        }

        public void StopCollectVFX()
        {
            if (m_collectPartSystems == null)
            {
                return;
            }

            m_collectVFX.SetActive(false);
        }

        public virtual bool IsCollectVFXPlaying()
        {
            if (m_collectPartSystems == null)
            {
                return false;
            }

            for (int i = 0; i < m_collectPartSystems.Length; ++i)
            {
                if (m_collectPartSystems[i].IsAlive())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool IsCollectSFXPlaying()
        {
            return false;
        }

        // Core method executed when PoolElement goes alive out of the pool
        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
        }

        // Core method executed when PoolElement goes to the pool
        public override void OnReturnToPool(bool populating)
        {
            // Turning the collect effect off here means a reused element starts with it hidden.
            StopCollectVFX();
            base.OnReturnToPool(populating);
        }

        void OnTriggerEnter(Collider other)
        {
            var targetable = other.GetComponent<Targetable>();
            if (null == targetable)
                return;
            var mask = TargetableSide.Human;

            // Side is a flag set, so any side that includes the Human bit passes.
            if ((targetable.Side & mask) == 0)
                return;

            // The collector becomes the gatherer, not the collider that touched the pickup; the
            // Idle state then acts on it.
            StartCollectingWithTransform(GetGatherer());
        }

        public void StartCollectingWithTransform(Transform _collector)
        {
            FSM.CollectorTransform = _collector;
        }

        public virtual void Collect()
        {
            m_mesh.SetActive(false);
            if (m_idleVFX != null)
            {
                m_idleVFX.SetActive(false);
            }
        }
    }
}
