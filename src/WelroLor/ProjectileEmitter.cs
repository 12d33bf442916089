/*
 * Emits pooled projectiles from a sequence run by a BehaviorDesigner behavior tree.
 * InitializeSequence gives the tree an external behavior and index-matched prefab and VFX lists,
 * InheritOwnerCharacteristics places the emitter at flying height relative to an action source and
 * copies its identity, stats and sides, and StartSequence runs the tree. Tree tasks call
 * EmitProjectile, which sets up each projectile with the stored effect and source data. When the
 * tree ends or AbortSequence is called, the emitter restores its scale and parent, disables the
 * tree and deactivates itself.
 */
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Rendavio;

namespace WelroLor
{
	public static class ProjectileEmitterConst
	{
		public static class BehaviorTree
		{
			/// <summary>
			/// These are the behavior tree variable names that InitializeSequence writes and the
			/// tasks read, so both sides must use the same strings.
			/// </summary>
			public static string LifeMaxReference	= "LifeMaxReference";
			public static string ProjectilePrefabArray	= "ProjectilePrefabs";
			public static string ProjectileVfxArray	= "VfxPrefabs";
		}

	}

	[RequireComponent( typeof(BehaviorTree) )]
	public class ProjectileEmitter : MonoBehaviourExtended
	{
		protected BehaviorTree m_BehaviorTree;
		protected Vector3 m_LocalScaleBackup;

		protected bool m_IsInitialized;
		public bool IsInitialized { get { return m_IsInitialized; } }

		public bool IsStarted { get { return IsInitialized && m_BehaviorTree.isActiveAndEnabled; } }

		protected ActionEffectLogic m_ActionEffect;

		protected ushort m_SourceId;
		protected TargetableSide m_SourceSide;
		protected TargetableSide m_SourceAttackingSide;

		protected StatsComponent m_SourceStats = new StatsComponent();

		protected float m_ProjectileAppearanceLife;

		protected	bool	m_killOffScreen = true;

		private void Awake()
		{
			m_BehaviorTree = GetComponent<BehaviorTree>();
		}

		private void Start()
		{
			// The handler is subscribed here, after Awake has fetched the tree.
			m_BehaviorTree.OnBehaviorEnd += OnSequenceEnded;
		}

		public void Initialize()
		{
			m_IsInitialized = true;

			m_LocalScaleBackup = transform.localScale;
		}

		public void InitializeSequence( ExternalBehaviorTree externalBehaviorTree, List<ProjectileDefinition> projectileDefinitions, bool killOffScreen )
		{
			m_BehaviorTree.ExternalBehavior = externalBehaviorTree;

			List<GameObject> prefabs = new List<GameObject>();
			List<GameObject> vfxPrefabs = new List<GameObject>();
			// The prefab and VFX lists stay index-aligned, including null VFX entries, so a single
			// index selects a matching pair.
			foreach ( ProjectileDefinition projectileDef in projectileDefinitions )
			{
				prefabs.Add( projectileDef.Prefab );
				vfxPrefabs.Add( projectileDef.Vfx );
			}
			m_BehaviorTree.SetVariableValue( ProjectileEmitterConst.BehaviorTree.ProjectilePrefabArray, prefabs );
			m_BehaviorTree.SetVariableValue( ProjectileEmitterConst.BehaviorTree.ProjectileVfxArray, vfxPrefabs );
			m_BehaviorTree.CheckForSerialization();

			m_killOffScreen = killOffScreen;
		}

		public void Reset()
		{
			m_IsInitialized = false;

			transform.localScale = m_LocalScaleBackup;
			transform.SetParent( SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.transform, false );
		}

		public void InheritOwnerCharacteristics( IMightyActionSource source, bool isAttached, Vector3 m_AttachmentOffsetFactor )
		{
			const float PROJECTILE_FLYING_HEIGHT = 1.5f;

			Transform sourceTransform = source.GetTransform();

			if ( isAttached )
			{
				Transform forwardTransform = null;
				
				Transform sourceMainHandTransform = source.GetMainHandTransform();
				if ( sourceMainHandTransform != null )
				{
					transform.SetParent( sourceTransform, false );
				
					transform.rotation = sourceTransform.rotation;
					Vector3 positionForward = sourceTransform.forward;
					Vector3 positionSource = sourceMainHandTransform.position - sourceTransform.position;
					Vector3 positionSelector = new Vector3( 1f, 0f, 1f );
					positionForward.Scale( positionSelector );
					positionSource.Scale( positionSelector );
					float positionDotScalar = Vector3.Dot( positionForward, positionSource );
					// For example, a source at (2, 0, 5) facing +z with its hand 0.5 ahead and 0.3
					// right gives a dot of 0.5, placing the emitter at (2, 1.5, 5.5).
					transform.position = Vector3.Scale( sourceTransform.position + positionForward * positionDotScalar, positionSelector ) + new Vector3( 0f, PROJECTILE_FLYING_HEIGHT, 0f );

					forwardTransform = sourceMainHandTransform;
				}
				else
				{
					transform.SetParent( sourceTransform, false );
					// For an unrotated source at y 0, a y scale of 2 gives local 0.75 and world
					// 1.5; with scale 1, any source height gives world 1.5.
					transform.localPosition = new Vector3( 0f, PROJECTILE_FLYING_HEIGHT / sourceTransform.lossyScale.y - sourceTransform.position.y, 0f );

					forwardTransform = sourceTransform;
				}

				// The horizontal length of the attachment offset, measured in forwardTransform's
				// space including its scale, becomes the distance over which emitted projectiles
				// grow; an offset factor of (0, 0, 2) on an unscaled transform gives 2.
				Vector3 attachmentOffset = forwardTransform.TransformPoint( m_AttachmentOffsetFactor );
				attachmentOffset = attachmentOffset - forwardTransform.position;
				attachmentOffset.Set( attachmentOffset.x, 0f, attachmentOffset.z );
				m_ProjectileAppearanceLife = attachmentOffset.magnitude;
			}
			else
			{
				// A detached emitter sits at the source's horizontal position at a fixed world
				// height, and takes on the source's scale on top of its own.
				transform.SetParent( SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.transform, false );

				transform.position = new Vector3( sourceTransform.position.x, PROJECTILE_FLYING_HEIGHT, sourceTransform.position.z );
				transform.localScale = Vector3.Scale( transform.localScale, sourceTransform.lossyScale );
			}

			gameObject.layer = MightyGlobals.GetProjectileCollisionLayer( source );

			m_SourceId = source.GetCharacterId();
			m_SourceStats.Reset( source.GetCurrentStats() );
			m_SourceSide = source.GetCharacterSide();
			m_SourceAttackingSide = source.GetCharacterAttackingSide();
		}

		public void SetEffect( ActionEffectLogic actionEffect )
		{
			m_ActionEffect = actionEffect;
		}

		public void StartSequence()
		{
			gameObject.SetActive( true );

			m_BehaviorTree.EnableBehavior();
			m_BehaviorTree.Start();
		}

		public void OnSequenceEnded()
		{
			Reset();

			m_BehaviorTree.DisableBehavior();

			gameObject.SetActive( false );
		}

		public void AbortSequence()
		{
			// Unsubscribing around the call prevents a nested second OnSequenceEnded if disabling
			// the tree raises OnBehaviorEnd; the handler is then added back for later sequences.
			m_BehaviorTree.OnBehaviorEnd -= OnSequenceEnded;
			OnSequenceEnded();
			m_BehaviorTree.OnBehaviorEnd += OnSequenceEnded;
		}

		[System.Obsolete]
		public void EmitProjectile( string projectilePoolElement, float lifeMax = 10f, float velocity = 100f, float angle = 0f )
		{
			BaseProjectile baseProjectile = WelroLorPoolManager.GetFreeElement<BaseProjectile>( projectilePoolElement );
			EmitProjectile( baseProjectile, null, lifeMax, velocity, angle );
		}

		public void EmitProjectile( GameObject projectilePoolElement, GameObject vfxPoolElement = null, float lifeMax = 10f, float velocity = 100f, float angle = 0f )
		{
			BaseProjectile baseProjectile = WelroLorPoolManager.GetFreeElement<BaseProjectile>( projectilePoolElement );

			ComposedVfx vfx = null;
			if ( vfxPoolElement )
			{
				vfx = WelroLorPoolManager.GetFreeElement<ComposedVfx>( vfxPoolElement );
			}

			EmitProjectile( baseProjectile, vfx, lifeMax, velocity, angle );
		}

		private void EmitProjectile( BaseProjectile baseProjectile, ComposedVfx vfx = null, float lifeMax = 10f, float velocity = 100f, float angle = 0f )
		{
			baseProjectile.SetEffect( m_ActionEffect, m_SourceId, m_SourceStats, m_SourceSide, m_SourceAttackingSide );
			// The angle turns the emission about the emitter's local up axis, while the projectile
			// receives 0 for its own angle and gets its appearance distance from
			// InheritOwnerCharacteristics.
			baseProjectile.Emit( gameObject.layer, transform.position, transform.rotation * Quaternion.AngleAxis( angle, Vector3.up ),
					transform.lossyScale, lifeMax, m_ProjectileAppearanceLife, velocity, 0f, m_killOffScreen );

			if ( vfx != null )
			{
				// The VFX is placed at the emitter with the same turned rotation and lossy scale,
				// and is not parented to the projectile.
				Transform projectileTransform = vfx.GetGameObject().transform;
				projectileTransform.position = transform.position;
				projectileTransform.rotation = transform.rotation * Quaternion.AngleAxis( angle, Vector3.up );
				projectileTransform.localScale = transform.lossyScale;
				vfx.SetCompletionDelegate( ComposedVfx.s_ReturnToPoolCompleteFunc );
				vfx.ActivateVFX();
			}
		}
		
	}
}
