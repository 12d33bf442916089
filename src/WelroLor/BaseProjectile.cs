/*
 * Pooled physics projectile. Emit places, scales and pushes it with a force, and FixedUpdate then
 * spends its life by horizontal distance travelled rather than by time. While alive it grows from
 * zero to its emitted scale over the appearance distance; once life runs out it either shrinks
 * away or spawns a disappearance VFX, a choice made once in Awake. Its first collision is treated
 * as a human, monster or environment impact, which applies the effect given by SetEffect and
 * returns it to the pool. The pool callbacks pair Reset with Initialize to restore scale,
 * velocity, collider and visibility between uses.
 */
using UnityEngine;
using Rendavio;
using System;

namespace WelroLor
{
	[RequireComponent( typeof(Rigidbody), typeof(Collider) )]
	public class BaseProjectile : PoolElement
	{
		protected bool m_IsInitialized;

		protected ActionEffectLogic m_ActionEffect;

		protected ushort m_SourceId;
		protected TargetableSide m_SourceSide;
		protected TargetableSide m_SourceAttackingSide;

		protected StatsComponent m_SourceStats = new StatsComponent();
		protected ActionFormReport m_SourceActionFormReport = new ActionFormReport();

		protected const float DISAPPEARANCE_LIFE_MAX = 0.25f;
		protected const float DISAPPEARANCE_LIFE_MAX_FACTOR = 0.0025f;
		[SerializeField]
		protected GameObject m_DisappearanceVfxPrefab;
		protected Action m_UpdateDisappearanceMethod;

		public GameObject DisappearanceVfxPrefab { get { return m_DisappearanceVfxPrefab; } }
		protected Action UpdateDisappearance { get { return m_UpdateDisappearanceMethod; } }

		private Rigidbody m_Rigidbody;
		private Collider m_Collider;

		[SerializeField]
		protected	bool	m_OverrideVisualScalingMode = true;
		protected float m_LifeAppearanceMax;
		private float m_Life;
		protected float m_LifeMax = 2f;
		private float m_LifeAppearance;

		protected Vector3 m_LocalScaleBackup = Vector3.one;
		protected Vector3 m_LocalScaleEmitted = Vector3.one;

		/// <summary>
		/// This stays at float.MinValue until Emit stores the launch velocity, which sets how long
		/// the scale-down lasts.
		/// </summary>
		private float m_ColliderVelocity = float.MinValue;

		private Vector3 m_PreviousPosition;

		private bool m_killOffScreen = false;

		private bool m_HasCollided;

		protected virtual void Awake()
		{
			m_Rigidbody = GetComponent<Rigidbody>();
			m_Collider = GetComponent<Collider>();

			if ( m_OverrideVisualScalingMode )
			{
				ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>( true );
				foreach ( ParticleSystem particle in particles )
				{
					ParticleSystem.MainModule mainModule = particle.main;
					mainModule.scalingMode = ParticleSystemScalingMode.Hierarchy;
				}
			}

			// The choice is made once here, so the VFX path is used only when a prefab is
			// assigned.
			if ( m_DisappearanceVfxPrefab )
			{
				m_UpdateDisappearanceMethod = UpdateDisappearance_Vfx;
			}
			else
			{
				m_UpdateDisappearanceMethod = UpdateDisappearance_ScaleDown;
			}
		}

		public void Initialize()
		{
			m_IsInitialized = true;

			// Reset restores the scale captured here, undoing the multiplication that Emit
			// applies.
			m_LocalScaleBackup = transform.localScale;

			EnablePhysics();
			Show();
		}

		public virtual void Reset()
		{
			// This guard stops a second Reset, or a Reset before any Initialize, from writing a
			// stale backup scale.
			if ( !m_IsInitialized )
			{
				return;
			}

			m_IsInitialized = false;

			transform.localScale = m_LocalScaleBackup;

			ResetPhysics();
		}


		private void FixedUpdate()
		{
			if ( ShouldBekilled() )
			{
				ReturnToPool();
				return;
			}

			// Once life is spent, each FixedUpdate runs the disappearance step instead of the
			// appearance step.
			if ( !UpdateLife() )
			{
				UpdateDisappearance();
			}
			else
			{
				UpdateAppearance();
			}
		}

		protected void UpdateAppearance()
		{
			// A zero maximum means there is no appearance phase or that it has finished; the
			// maximum is zeroed once m_LifeAppearance reaches zero, so later calls return at once.
			if ( m_LifeAppearanceMax == 0f )
				return;

			// For example, with an appearance maximum of 4 and 1 unit travelled, 3 remains, giving
			// 1 - 3/4 = 25% of the emitted scale.
			transform.localScale = Vector3.Lerp( Vector3.zero, m_LocalScaleEmitted, 1f - m_LifeAppearance / m_LifeAppearanceMax );

			if ( m_LifeAppearance == 0f )
			{
				m_LifeAppearanceMax = 0f;
			}
		}

		protected void UpdateDisappearance_ScaleDown()
		{
			// Life goes negative after death, so its absolute value is the distance moved since
			// dying; with the default velocity of 100, the shrink lasts 0.0025 * 100 = 0.25 units
			// of travel.
			float lifeMaxEffective = DISAPPEARANCE_LIFE_MAX_FACTOR * m_ColliderVelocity;

			float disappearanceLife = Mathf.Abs( m_Life );
			if ( disappearanceLife > lifeMaxEffective )
			{
				ReturnToPool();
				return;
			}

			transform.localScale = Vector3.Lerp( Vector3.zero, m_LocalScaleEmitted, 1f - disappearanceLife / lifeMaxEffective );

			// The collider is turned off so that the shrinking projectile cannot trigger another
			// impact.
			m_Collider.enabled = false;
		}

		protected void UpdateDisappearance_Vfx()
		{
			ComposedVfx composedVfx = WelroLorPoolManager.GetFreeElement<ComposedVfx>( m_DisappearanceVfxPrefab );
			composedVfx.SetCompletionDelegate( ComposedVfx.s_ReturnToPoolCompleteFunc );
			composedVfx.Attach( transform, m_Collider.bounds, Vector3.zero );
			composedVfx.Detach();
			composedVfx.ActivateVFX();

			ReturnToPool();
		}

		public void SetEffect( ActionEffectLogic actionEffect, ushort sourceId, StatsComponent sourceStats, TargetableSide sourceSide, TargetableSide sourceAttackingSide )
		{
			m_ActionEffect = actionEffect;

			m_SourceId = sourceId;
			m_SourceStats.Reset( sourceStats );
			m_SourceSide = sourceSide;
			m_SourceAttackingSide = sourceAttackingSide;
		}

		public void Emit( int projectileCollisionLayer, Vector3 position, Quaternion rotation, Vector3 scale, float lifeMax = 10f, float lifeAppearanceMax = 0f, float velocity = 100f, float angle = 0f, bool killOffScreen = false )
		{
			gameObject.layer = projectileCollisionLayer;
			transform.parent = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.transform;
			// The emitter's scale multiplies the current local scale, and the result becomes the
			// target for both the appearance and shrink lerps.
			transform.localScale = Vector3.Scale( transform.localScale, scale );
			transform.position = position;
			transform.rotation = rotation;

			m_LocalScaleEmitted = transform.localScale;
			ResetLife( lifeMax, lifeAppearanceMax );
			// Calling this immediately means that, with an appearance distance, the scale starts
			// at zero (1 - max/max) rather than full size.
			UpdateAppearance();

			m_killOffScreen = killOffScreen;

			m_ColliderVelocity = velocity;

			// AddForce uses its default force mode, so the velocity argument is applied as a
			// force; ResetPhysics zeroes velocity when the projectile is reset.
			m_Rigidbody.AddForce( rotation * Vector3.forward * velocity );

			m_HasCollided = false;
		}

		public virtual void ImpactEnvironment( Vector3 contactPoint )
		{
			if ( m_ActionEffect is AttackEffectLogic )
			{
				AttackEffectLogic actionEffect = m_ActionEffect as AttackEffectLogic;
				actionEffect.StartHitVFX( contactPoint, TargetableSide.None, 0f, 1f, false, false );
			}

			ReturnToPool();
		}

		public virtual void ImpactHuman( Targetable human )
		{
			ImpactTargetable( human );
		}

		public virtual void ImpactMonster( Targetable monster )
		{
			ImpactTargetable( monster );
		}

		public virtual void ImpactTargetable( Targetable character )
		{
			m_SourceActionFormReport.Position = transform.position;
			m_ActionEffect.ClearTargets();
			m_ActionEffect.AddTarget( character );
			m_ActionEffect.ApplyActionEffectToTargets( m_SourceStats, m_SourceId, m_SourceActionFormReport );

			ReturnToPool();
		}

		public override void OnReturnToPool( bool populating )
		{
			Reset();
		}

		public override void OnBackFromPool()
		{
			Initialize();
		}

		public void ResetLife( float lifeMax = float.MinValue, float lifeAppearanceMax = 0f )
		{
			// float.MinValue means keep the current life maximum, while the appearance maximum is
			// always replaced and defaults to zero.
			if ( lifeMax != float.MinValue )
			{
				m_LifeMax = lifeMax;
			}

			m_LifeAppearanceMax = lifeAppearanceMax;

			m_Life = m_LifeMax;
			m_LifeAppearance = m_LifeAppearanceMax;

			m_PreviousPosition = transform.position;
		}

		public bool UpdateLife()
		{
			// Copying the current height into the previous position makes only horizontal movement
			// count: moving 3 forward and 4 up costs 3 life.
			m_PreviousPosition.y = transform.position.y;

			float move = Vector3.Distance( m_PreviousPosition, transform.position );

			m_Life -= move;
			m_LifeAppearance = Mathf.Max( 0f, m_LifeAppearance - move );

			m_PreviousPosition = transform.position;

			return IsAlive();
		}

		public bool IsAlive()
		{
			return m_Life > 0f;
		}

		private bool ShouldBekilled()
		{
			// The off-screen test uses the position recorded by the last UpdateLife or ResetLife.
			return m_killOffScreen && ExtendedMath.IsOffScreen( SingletonMonoBehaviour<CameraManager>.Instance.GetCamera(), m_PreviousPosition, 0.1f );
		}

		private void OnCollisionEnter( Collision collision )
		{
			// Emit clears m_HasCollided, so each launch produces at most one impact even when
			// several contacts arrive.
			if ( m_HasCollided )
				return;

			Targetable targetable = collision.collider.gameObject.GetComponent<Targetable>();
			if ( !targetable )
			{
				m_HasCollided = true;
				ImpactEnvironment( collision.contacts[ 0 ].point );
				return;
			}

			if ( targetable.Side == TargetableSide.Human )
			{
				m_HasCollided = true;
				ImpactHuman( targetable );
				return;
			}
			// Destructibles count as monsters only for human-sourced projectiles; any other side,
			// including destructibles hit by other sources, falls through to an environment
			// impact.
			if ( (targetable.Side == TargetableSide.Monster) ||
				 (targetable.Side == TargetableSide.Destructible && m_SourceSide == TargetableSide.Human) )
			{
				m_HasCollided = true;
				ImpactMonster( targetable );
				return;
			}

			m_HasCollided = true;
			ImpactEnvironment( collision.contacts[ 0 ].point );
		}

		private void ResetPhysics()
		{
			m_Rigidbody.velocity = Vector3.zero;
		}

		protected void EnablePhysics()
		{
			m_Collider.enabled = true;
		}

		protected void DisablePhysics()
		{
			ResetPhysics();

			m_Collider.enabled = false;
		}

		protected void Show()
		{
			SetVisibility( true );
		}

		protected void Hide()
		{
			SetVisibility( false );
		}

		protected void SetVisibility( bool isVisible )
		{
			// Only direct children are toggled; the root object and its collider stay active, so
			// the collider is handled by EnablePhysics and DisablePhysics.
			for ( int i = 0; i < transform.childCount; ++i )
			{
				transform.GetChild( i ).gameObject.SetActive( isVisible );
			}
		}

	}
}
