/*
 * Spawns a particle prefab as a child at start, with a set probability and only on devices whose
 * VFX level is high enough, then registers the spawner with the main camera's culling group. When
 * either check fails, the spawner destroys its own object.
 */
using UnityEngine;
using Rendavio;
using WelroLor;

// spawns a particle effect according to the device capabilities
namespace WelroLor
{
    public class ParticleSpawner : MonoBehaviourExtended
    {
        #region Serialized
        [Range(0f, 1f)]
        public float Probability;
        public int LodLevel = 0;
        public GameObject ParticlePrefab;
        #endregion Serialized

        private GameObject m_particleInstance;
        public GameObject ParticleInstance { get { return m_particleInstance; } }

        private CustomCulledObject m_culledObjectComponent;

        // Use this for initialization
        public void Start()
        {
            TrySpawn();
        }

        public void TrySpawn()
        {
            // Random.Range with ints excludes 1000, so the roll runs from 0.000 to 0.999 in steps
            // of 0.001: Probability 0.25 passes 250 of the 1000 values, 1 always passes and 0
            // never does.
            var spawnProba = UnityEngine.Random.Range(0, 1000) / 1000.0f;
            if (IsDeviceCompatible() && spawnProba < Probability)
            {
                SpawnParticle();
                AddCullingObject();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Unregisters from the culling group on destruction; the component itself goes with the
        /// object.
        /// </summary>
        public void OnDestroy()
        {
            if (m_culledObjectComponent != null)
            {
                RemoveCullingObject(false);
            }
        }

        bool IsDeviceCompatible()
        {
            return LodLevel <= MightyDeviceParams.Instance.VfxLodLevel;
        }

        public void SpawnParticle()
        {
            // Only one instance is kept; repeated calls do nothing while it exists.
            if (m_particleInstance == null)
            {
                GameObject particleObject = Instantiate(ParticlePrefab);

                particleObject.transform.SetParent(gameObject.transform, false);
                particleObject.transform.localPosition = Vector3.zero;

                m_particleInstance = particleObject;
            }
        }

        public void DestroyInstance()
        {
            if (m_particleInstance != null)
            {
                if (Application.isEditor)
                {
                    DestroyImmediate(m_particleInstance);
                }
                else
                {
                    Destroy(m_particleInstance);
                }
            }
        }

        /// <summary>
        /// Reuses an existing CustomCulledObject or adds one, then points it at the group found on
        /// Camera.main before registering.
        /// </summary>
        public void AddCullingObject()
        {
            // link the object with the main culling group
            m_culledObjectComponent = GetComponent<CustomCulledObject>();
            if (m_culledObjectComponent == null)
            {
                m_culledObjectComponent = gameObject.AddComponent<CustomCulledObject>();
            }

            m_culledObjectComponent.CullingGroup = Camera.main.GetComponent<CustomCullingGroup>();
            m_culledObjectComponent.Register();
        }

        /// <summary>
        /// Unregisters and forgets the component; the component is destroyed only when immediate is
        /// true.
        /// </summary>
        public void RemoveCullingObject(bool immediate = false)
        {
            m_culledObjectComponent.Unregister();
            if (immediate)
            {
                DestroyImmediate(m_culledObjectComponent);
            }
            m_culledObjectComponent = null;
        }
    }
}
