/*
 * Behavior tree task that, when it starts, emits one projectile through the ProjectileEmitter on
 * the same object, using the prefab and VFX at the same index from the lists InitializeSequence
 * stored in the tree, and succeeds on its first update.
 */
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
	[TaskCategory( "Mighty" )]
	[TaskDescription("Make the entity emits a single projectile.")]
	public sealed class ProjectileEmitter_SingleEmission : Action
	{
		private ProjectileEmitter m_ProjectileEmitter;

		public	SharedInt	m_ProjectilePrefabIndex;
		public	SharedFloat	m_ProjectileLifeMax	= 10f;
		public	SharedFloat	m_ProjectileVelocity	= 100f;
		public	SharedFloat	m_ProjectileEmitterAngle	= 0f;

		public override void OnAwake()
		{
			m_ProjectileEmitter = GetComponent<ProjectileEmitter>();
		}
		
		public override void OnStart()
		{
			List<GameObject> projectilePrefabs = (List<GameObject>)Owner.GetVariable( ProjectileEmitterConst.BehaviorTree.ProjectilePrefabArray ).GetValue();
			List<GameObject> vfxPrefabs = (List<GameObject>)Owner.GetVariable( ProjectileEmitterConst.BehaviorTree.ProjectileVfxArray ).GetValue();

			// The index must be valid for both lists, which InitializeSequence fills to the same
			// length.
			m_ProjectileEmitter.EmitProjectile( projectilePrefabs[ m_ProjectilePrefabIndex.Value ], vfxPrefabs[ m_ProjectilePrefabIndex.Value ],
					m_ProjectileLifeMax.Value, m_ProjectileVelocity.Value, m_ProjectileEmitterAngle.Value );
		}

		public override TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}
		
	}
}
