/*
 * On any impact, this projectile launches a MightyAction instead of simply returning to the pool:
 * it stops physics, hides its children, then advances the action in Update until the action
 * finishes. It serves as the action's own source, reporting the id, stats and sides that
 * BaseProjectile.SetEffect stored. Reset clears the started flag and the timer so that a pooled
 * instance begins fresh.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public sealed class ActionProjectile : BaseProjectile, IMightyActionSource
	{
		[SerializeField]
		private MightyActionData m_ActionData;
		private MightyAction m_Action;

		private bool m_IsActionStarted;
		private float m_ActionTime;
		private AudioComponent m_AudioComponent;

		protected override void Awake()
		{
			base.Awake();
			m_Action = new MightyAction( m_ActionData );
			m_Action.Initialize( this );
		}

		public override void Reset()
		{
			base.Reset();

			m_IsActionStarted = false;
			m_ActionTime = 0f;
		}

		public override void ImpactEnvironment( Vector3 contactPoint )
		{
			StartAction();
		}

		public override void ImpactHuman( Targetable human )
		{
			ImpactTargetable( human );
		}

		public override void ImpactMonster( Targetable monster )
		{
			ImpactTargetable( monster );
		}

		/// <summary>
		/// Unlike the base version, this neither sets the report position nor returns to the pool;
		/// after the effect is applied, the action takes over the rest of the projectile's life.
		/// </summary>
		public override void ImpactTargetable( Targetable character )
		{
			m_ActionEffect.ClearTargets();
			m_ActionEffect.AddTarget( character );
			m_ActionEffect.ApplyActionEffectToTargets( m_SourceStats, m_SourceId, m_SourceActionFormReport );

			StartAction();
		}

		public void StartAction()
		{
			bool bLoop;
			m_Action.StartAction( this, out bLoop, false, 1f );
			DisablePhysics();
			Hide();
			m_IsActionStarted = true;
		}

		private void Update()
		{
			if ( !m_IsActionStarted )
			{
				return;
			}

			// With no custom duration, the action jumps straight to its end at time 1; with a
			// duration of 2 and 0.5 s elapsed, the normalized time is 0.25.
			float normalizedTime = 1f;
			if ( m_Action.AnimationCustomDuration > 0f )
			{
				m_ActionTime = Mathf.Min( m_Action.AnimationCustomDuration, m_ActionTime + TimeManager.GameDeltaTime );
				normalizedTime = m_ActionTime / m_Action.AnimationCustomDuration;
			}

			m_Action.OnNormalizedTimeUpdate( normalizedTime, this );

			// m_ActionTime is clamped to the duration, so this exact match is reached once time
			// runs out; with a zero duration, m_ActionTime stays 0 and also matches, so the action
			// ends in the first Update.
			if ( m_ActionTime == m_Action.AnimationCustomDuration )
			{
				m_Action.ResetAction( this );
				ReturnToPool();
			}	
		}

		public Transform GetTransform()
		{
			return gameObject.transform;
		}

		public Transform GetMainHandTransform()
		{
			return null;
		}

		public Targetable GetTargetable()
		{
			return null;
		}

		/// <summary>
		/// Self and Ally map to the source's own side and Enemy to its attacking side; Target and
		/// every other value throw.
		/// </summary>
		public TargetableSide GetTargetSideFromTargetType( TargetTypes m_targetType )
		{
			switch ( m_targetType )
			{
				case TargetTypes.None:
					return TargetableSide.None;

				// Himself without doubt.
				case TargetTypes.Self:
					return m_SourceSide;

				// Not really relevant here.
				case TargetTypes.Ally:
					return m_SourceSide;

				// Not really relevant here.
				case TargetTypes.Enemy:
					return m_SourceAttackingSide;

				// Target should always be calculated, beforehand.
				case TargetTypes.Target:
					throw new System.Exception( "Unknown behaviour." );

				default:
					throw new System.Exception( "Unknown behaviour." );
			}
		}

		public TargetableSide GetCharacterSide()
		{
			return m_SourceSide;
		}

		public TargetableSide GetCharacterAttackingSide()
		{
			return m_SourceAttackingSide;
		}

		public StatsComponent GetCurrentStats()
		{
			return m_SourceStats;
		}

		public ushort GetCharacterId()
		{
			return m_SourceId;
		}

		public AudioComponent GetAudioComponent()
		{
			return m_AudioComponent;
		}

	}
}
