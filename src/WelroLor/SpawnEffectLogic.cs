/*
 * Spawns characters around each target from the effect's spawn entries, capping live spawns per
 * entry. Initialize pools the spawn VFX and each character prefab, and caches the source's
 * NavMeshAgent. ApplyActionEffectToTargets needs that agent to move each spawn point to the end of
 * a computed path. A per-entry counter rises with each spawn and falls when a spawned character's
 * death callback reports its entry index.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

namespace WelroLor {
    public class SpawnEffectLogic : ActionEffectLogic {
        private NavMeshAgent m_navMeshAgent;
        private NavMeshPath m_path = new NavMeshPath();
        /// <summary>
        /// A reused corner buffer; at most five corners are written for each path.
        /// </summary>
        private Vector3[] m_corners = new Vector3[5];
        private List<int> m_spawnCounters;
        private SpawnedCharacterDeathDelegate m_delegate;

        public SpawnEffectLogic(SpawnEffect effect) : base(effect) {
            // One counter per spawn entry, sized from the entry count at construction.
            m_spawnCounters = new List<int>();
            for(int i = 0; i < effect.m_spawnData.Count; i++) {
                m_spawnCounters.Add(0);
            }
            m_delegate = new SpawnedCharacterDeathDelegate(OnSpawnedCharacterDeath);
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
            SpawnEffect spawnEffect = (SpawnEffect)m_effect;
            for(int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
                Targetable target = m_effectTargets[i];
                Vector3 spawnerPosition = target.transform.position;
                Quaternion spawnerRotation = target.transform.rotation;
                List<SpawnData> spawnData = spawnEffect.m_spawnData;
                for(int j = 0; j < spawnData.Count; j++) {
                    int limit = spawnData[j].m_limit;
                    // A limit of 0 or less means unlimited. Example: limit 3 with 3 live spawns
                    // skips this entry until a death lowers the counter.
                    if(limit <= 0 || m_spawnCounters[j] < limit) {
                        // The local offset is rotated by the spawner's rotation: offset (0, 0, 2)
                        // on a spawner turned 90 degrees about Y lands 2 units along +X.
                        Vector3 wantedPosition = spawnerPosition + spawnerRotation * spawnData[j].m_localPosition;
                        // calculate the desired path to the difficult-to-reach position
                        m_navMeshAgent.CalculatePath(wantedPosition, m_path);
                        // use non-allocating method for optimization regarding path length in order to avoid garbage generation
                        int pointsCount = m_path.GetCornersNonAlloc(m_corners);
                        // The last corner found replaces the wanted position; with no corners, the
                        // spawner's own position is used.
                        wantedPosition = pointsCount > 0 ? m_corners[pointsCount - 1] : spawnerPosition;
                        // The entry index goes along with the death delegate, which decrements
                        // that entry's counter.
                        target.Spawn(spawnData[j].m_poolableCharacterPrefab, wantedPosition, j, m_delegate);
                        m_spawnCounters[j]++;
                    }
                }
            }
        }

        public override void Initialize(IMightyActionSource source) {
            SpawnEffect spawnEffect = (SpawnEffect)m_effect;

            GameObject vfxPrefab = MightyDataManager.Instance.SpawnedEnemyVfxPrefab;
            WelroLorPoolManager._CreatePoolIfNeeded(vfxPrefab, 
                                                      null, 
                                                      Rendavio.PoolEmptyStrategy.Extend_Double, 
                                                      (ushort)5);

            for(int i = 0; i < spawnEffect.m_spawnData.Count; i++) {
                WelroLorPoolManager._CreatePoolIfNeeded(spawnEffect.m_spawnData[i].m_poolableCharacterPrefab, 
                                                          null, 
                                                          Rendavio.PoolEmptyStrategy.Extend_Double, 
                                                          (ushort)5);
            }
            // cache NavMeshAgent
            m_navMeshAgent = source.GetTargetable().GetComponent<NavMeshAgent>();
        }

        public override void Reset() {
        }

        private void OnSpawnedCharacterDeath(int spawnDataIndex) {
            m_spawnCounters[spawnDataIndex]--;
        }
    }
}
