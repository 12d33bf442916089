/*
 * Behavior tree action that takes a decal from a pool, attaches it to the entity, starts its
 * animation and keeps running. When the task ends, it returns the decal to the pool.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine.AI;
using Rendavio;

namespace WelroLor
{
	
	
    [TaskDescription("Spawn a decal at the entity position. Always return Running. Stop the Decal when node is ended.")]
    [TaskCategory("Mighty")]
    public class ShowDecal : MightyAIAction
    {
        public GameObject m_decal = null;
        public SharedFloat m_duration = 0f;

        Decal m_spawnedDecal = null;

        public override void OnAwake()
        {
            base.OnAwake();

            WelroLorPoolManager._CreatePoolIfNeeded(m_decal, null, PoolEmptyStrategy.Extend_Double, 10);
        }

        public override void OnStart()
        {
            // A decal still held from an earlier start is not spawned again.
            if (m_spawnedDecal == null)
            {
                m_spawnedDecal = WelroLorPoolManager.GetFreeElement<Decal>(m_decal, null);
                // Passing false keeps the pooled decal's local transform, so it sits at that
                // offset under the entity.
                m_spawnedDecal.transform.SetParent(gameObject.transform, false);

                // Start the decal animation
                m_spawnedDecal.StartAnimation(m_duration.Value);
            }
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            if(m_spawnedDecal)
			{
                // Only a decal still active in the hierarchy is returned. The reference is cleared
                // either way, so the next OnStart takes a new one.
                if (m_spawnedDecal.gameObject.activeInHierarchy)
                    m_spawnedDecal.ReturnToPool();

                m_spawnedDecal = null;
            }
        }

    }
}
