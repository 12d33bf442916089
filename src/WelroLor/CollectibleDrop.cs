/*
 * Wraps one Drop payload as a pooled pickup with its own idle and collect sounds. Reset stores the
 * drop, decides whether the mesh spins, sets the auto-collect timer and then places the pickup.
 * While the drop is out of the pool it is registered with the drop manager. Collect plays the
 * collect sound, reports the drop to the game system and clears m_drop, which marks the pickup as
 * already collected.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class CollectibleDrop : Collectible
    {
        public Drop m_drop;

        [SerializeField]
        private SoundData m_idleSFX;
        [SerializeField]
        private SoundData m_collectSFX;

        private AudioComponent m_audioComponent;

        private Animation m_turnAnimation;
        private MeshFilter m_meshFilter;

        // Monobehaviour's functions
        protected override void Awake()
        {
            base.Awake();

            // The Animation is taken from the mesh object, and Reset reads it every time, so that
            // mesh must carry an Animation component.
            m_turnAnimation = m_mesh.GetComponent<Animation>();
            m_audioComponent = new GameAudioComponent(transform);
        }

        /// <summary>
        /// A sound argument replaces the serialized sound only when it is set, so a null argument
        /// keeps the one stored on the prefab.
        /// </summary>
        public void SetupFromPrefabs(Mesh mesh, GameObject idle_vfx_prefab, GameObject collect_vfx_prefab, SoundData idle_sfx, SoundData collect_sfx)
        {
            SetupFromPrefabs(mesh, idle_vfx_prefab, collect_vfx_prefab);

            if (idle_sfx)
            {
                m_idleSFX = idle_sfx;
            }

            if (collect_sfx)
            {
                m_collectSFX = collect_sfx;
            }
        }

        public void Reset(Drop drop, Vector3 position, Vector3 destination, float autoCollectTimer)
        {
            m_drop = drop;

            DropType dropType = drop.GetDropType();

            // Only coins and materials spin; any other drop type has its turn animation switched
            // off on reuse.
            if (dropType == DropType.Coins || dropType == DropType.Material)
            {
                m_turnAnimation.enabled = true;
            }
            else
            {
                m_turnAnimation.enabled = false;
            }

            // The timer is set before the base Reset places the pickup at its position and
            // destination.
            FSM.SetAutoCollectThresholdTimer(autoCollectTimer);
            Reset(position, destination);
        }

        // PoolElement's function
        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
            WelroLorSystem.Instance.DropManager.RegisterCollectibleDrop(this);
        }

        public override void OnReturnToPool(bool populating)
        {
            // During pool population the element was never handed out through OnBackFromPool, so
            // it was never registered.
            if (!populating)
            {
                WelroLorSystem.Instance.DropManager.UnregisterCollectibleDrop(this);
            }

            base.OnReturnToPool(populating);
        }

        public void PlayCollectSFX()
        {
            // The audio component exists only after Awake has run.
            if (m_audioComponent == null) return;

            m_audioComponent.Play(m_collectSFX);
        }

        public override bool IsCollectSFXPlaying()
        {
            if (m_collectSFX == null)
            {
                return false;
            }

            return m_audioComponent.IsPlaying(m_collectSFX);
        }

        public override void Collect()
        {
            base.Collect();
            PlayCollectSFX();

            // The drop is reported first and then cleared; GameDropManager skips pickups whose
            // m_drop is null when it force-collects or starts collecting.
            WelroLorSystem.Instance.OnDropCollected(m_drop);
            m_drop = null;
        }
    }
}
