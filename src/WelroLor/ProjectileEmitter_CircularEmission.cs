using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    /// <summary>
    /// Emits m_ProjectileCount projectiles evenly around 360 degrees in a single tick.
    /// </summary>
    [TaskCategory("Mighty")]
    [TaskDescription("Make the entity emits simultaneously at least two projectiles in a circular shape.")]
    public sealed class ProjectileEmitter_CircularEmission : Action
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

        // If true, the middle point of the emission area will target the emitter.
		// Otherwise, the center angle may not target the emitter.
        public SharedBool m_MagnetTowardDirection = true;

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

            // The same index selects both the prefab and its VFX, so both lists must stay aligned
            // and long enough.
            var projectilePrefabGameObject = projectilePrefabs[m_ProjectilePrefabIndex.Value];
            var projectileVfxGameObject = projectileVfxs[m_ProjectilePrefabIndex.Value];

            // A count of 0 divides by zero, but the loop below then emits nothing. Example: 4
            // projectiles give 90 degrees apart.
            float angleIncrement = 360f / m_ProjectileCount.Value;

            float halfAngle = m_ProjectileEmitterAngle.Value;
            if (!m_MagnetTowardDirection.Value)
            {
                // Offsets by half a step so that the emitter angle falls between two projectiles.
                // Example: 4 projectiles at angle 0 fire at 45, 135, 225 and 315.
                halfAngle += angleIncrement * 0.5f;
            }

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
