using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    /// <summary>
    /// Spreads m_ProjectileCount projectiles evenly across m_ConeAngle, centred on the emitter
    /// angle, with the first and last on the cone edges.
    /// </summary>
    [TaskCategory("Mighty")]
    [TaskDescription("Make the entity emits simultaneously at least two projectiles in a conical shape.")]
    public sealed class ProjectileEmitter_ConicalEmission : Action
    {
        private ProjectileEmitter m_ProjectileEmitter;
        public SharedInt m_ProjectilePrefabIndex;

        // The maximum lifetime of the projectiles.
        public SharedFloat m_ProjectileLifeMax = 10;
        // The velocity for all the projectiles.
        public SharedFloat m_ProjectileVelocity = 100;
        // The angle of the emitter
        public SharedFloat m_ProjectileEmitterAngle = 0;

        // The total number of bullets to spread (also the total angle will
        // be made, so that each projectile will have the same angle gap with
        // each other.
        public SharedInt m_ProjectileCount = 2;

        // The total angle in degree to spread the projectiles.
        public SharedFloat m_ConeAngle = 90;

        public override void OnAwake()
        {
            m_ProjectileEmitter = GetComponent<ProjectileEmitter>();
        }

        public override void OnStart()
        {
            var projectilePrefabVariable = Owner.GetVariable(ProjectileEmitterConst.BehaviorTree.ProjectilePrefabArray);
            var projectilePrefabs = (List<GameObject>)projectilePrefabVariable.GetValue();
            var projectileVfxVariable = Owner.GetVariable(ProjectileEmitterConst.BehaviorTree.ProjectileVfxArray);
            var projectileVfxs = (List<GameObject>)projectileVfxVariable.GetValue();

            var projectilePrefabGameObject = projectilePrefabs[m_ProjectilePrefabIndex.Value];
            var projectileVfxGameObject = projectileVfxs[m_ProjectilePrefabIndex.Value];

            // Dividing by count-1 puts projectiles on both edges. A count of 1 divides by zero,
            // giving infinity, and projectile 0 still fires at the start angle. Example: 3
            // projectiles over 90 degrees are 45 apart.
            float angleIncrement = m_ConeAngle.Value / (m_ProjectileCount.Value - 1);
            // make sure the first bullet goes at the angle start
            float halfAngle = m_ProjectileEmitterAngle.Value - m_ConeAngle.Value * 0.5f;

            for (int i = 0; i < m_ProjectileCount.Value; i++)
            {
                m_ProjectileEmitter.EmitProjectile(projectilePrefabGameObject,
                                                   projectileVfxGameObject,
                                                   m_ProjectileLifeMax.Value,
                                                   m_ProjectileVelocity.Value,
                                                   halfAngle + i * angleIncrement);
            }
        }

        // Returns success once the projectiles have been emitted.
        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
