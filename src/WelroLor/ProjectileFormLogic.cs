/*
 * Drives a projectile emitter for one projectile form. The constructor instantiates a dedicated
 * emitter under the entities manager, loads the form's sequence and definitions into it and
 * deactivates it. StartForm then prepares it from the caster, hands it the effect and starts the
 * sequence. A decal parented to the caster can run during the wind-up and is removed on StopDecal,
 * Reset or Abort.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class ProjectileFormLogic : ActionFormLogic
	{
		private static class ProjectileEmitterActionConst
		{
			public static string ProjectileEmitterInstanceName = "CharacterAction_ProjectileEmitter";
		}

		private ProjectileEmitter	m_projectileEmitter;
		private Decal m_spawnedDecal = null;

		public ProjectileFormLogic( ProjectileForm form ) : base( form )
		{
			GameObject baseProjectileEmtitterPrefab = MightyDataManager.Instance.BaseProjectileEmitterPrefab;
			GameObject spawned = GameObject.Instantiate( baseProjectileEmtitterPrefab );
			spawned.transform.SetParent( WelroLorEntitiesManager.Instance.transform );
            m_projectileEmitter = spawned.GetComponent<ProjectileEmitter>();
			m_projectileEmitter.InitializeSequence( form.m_ProjectileEmitterSequence, form.m_ProjectileDefinitions, form.m_killOffScreen );
			m_projectileEmitter.gameObject.SetActive( false );
		}

		public override void CreateSpawnedPrefabPools()
		{
			ProjectileForm form = (m_form as ProjectileForm);
			// Pools of five are created for each projectile prefab and its VFX, only where they
			// are set.
			foreach ( ProjectileDefinition projDef in form.m_ProjectileDefinitions )
			{
				if (projDef.Prefab != null)
				{
					WelroLorPoolManager._CreatePoolIfNeeded(projDef.Prefab, null, PoolEmptyStrategy.Extend_Double, 5);

					// hack: the engine doesn't ask for vfx poool when there is a disapear fx, so we do it for you
					BaseProjectile baseProj = projDef.Prefab.GetComponent<BaseProjectile>();
					if (baseProj && baseProj.DisappearanceVfxPrefab)
					{
						WelroLorPoolManager._CreatePoolIfNeeded(baseProj.DisappearanceVfxPrefab, null, PoolEmptyStrategy.Extend_Double, 5);
					}
				}

				if (projDef.Vfx)
				{
					WelroLorPoolManager._CreatePoolIfNeeded(projDef.Vfx, null, PoolEmptyStrategy.Extend_Double, 5);
				}
			}

			if (form.m_decal != null)
			{
				WelroLorPoolManager._CreatePoolIfNeeded(form.m_decal, null, PoolEmptyStrategy.Extend_Double, 10);
			}

		}

		public override void StartForm(IMightyActionSource src, ActionEffectLogic effect)
		{
			ProjectileForm form = (m_form as ProjectileForm);

			// Initialization, owner data and effect must all be in place before StartSequence
			// runs.
			m_projectileEmitter.Initialize();
			m_projectileEmitter.InheritOwnerCharacteristics( src, form.m_Attached, form.m_AttachmentOffsetFactor );
			m_projectileEmitter.SetEffect( effect );
		    m_projectileEmitter.StartSequence();	
		}

        public override void StartDecal(IMightyActionSource src, float animationDuration)
        {
			ProjectileForm form = (m_form as ProjectileForm);
            if (form.m_decal)
            {
                m_spawnedDecal = WelroLorPoolManager.GetFreeElement<Decal>(form.m_decal, null);
                // With worldPositionStays false, the decal sits at the caster's origin and moves
                // with it.
                m_spawnedDecal.transform.SetParent( src.GetTransform(), false);
                m_spawnedDecal.StartAnimation(animationDuration);
            }
        }
        public override void StopDecal()
        {
            if (m_spawnedDecal)
            {
                m_spawnedDecal.ReturnToPool();
                m_spawnedDecal = null;
            }
        }

		public override void Reset() 
		{
			StopDecal();
		}

		public override void Abort( IMightyActionSource source, ActionEffectLogic effect )
		{
            StopDecal();
			// Only a started, channeled sequence is cut short; non-channeled projectiles keep
			// going after the decal is removed.
			if (m_projectileEmitter.IsStarted && m_form.m_channeled )
			{
				m_projectileEmitter.AbortSequence();
			}
		}
	}
}
