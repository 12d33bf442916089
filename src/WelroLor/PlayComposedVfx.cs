/*
 * Plays a pooled composed VFX on the entity and succeeds in the same tick. OnAwake ensures a pool
 * exists for the prefab, and OnStart passes the prefab, bone name and custom duration to the
 * commands receiver. OnUpdate does not wait for the effect to finish.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rendavio;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Play a Poolable ComposedVfx on the entity attached to the designated bone. If the boneName is not provided, it will attach the vfx to the entity center bone.")]
	public class PlayComposedVfx : MightyAIAction
    {
		public GameObject m_composedVfxPrefab;
		public string m_boneName;
		public SharedFloat m_customDuration = 0f;

		public PlayComposedVfx() : base()
		{	
		}

		public override void OnAwake()
		{
			base.OnAwake();
			WelroLorPoolManager._CreatePoolIfNeeded(m_composedVfxPrefab, null, PoolEmptyStrategy.Extend_Double, 5);
		}

		public override void OnStart()
		{
			m_commandsReceiver.NotifyPlayComposedVfx(m_composedVfxPrefab, m_boneName, m_customDuration.Value);
		}

		public override TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}
	}
}
