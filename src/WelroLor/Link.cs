/*
 * A pooled link object draws a growing beam from one character's center bone to another's. It
 * applies an action effect to its targets at fixed intervals and raises the stats it applies after
 * every tick. Awake builds the LinkFSM, audio component and line renderer; StartLink copies the
 * LinkData into fields, attaches VFX and sound, then switches the FSM to Alive. Each frame, Update
 * drives the FSM, whose Alive update ticks, moves the beam and VFX, and ends the link once its
 * duration passes, the target stops being targetable or the beam reaches the maximum distance.
 * Returning to the pool clears the fields and sets the FSM back to Dead.
 */
using Rendavio;
using System;

using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class LinkData
	{
		[Header("Logic")]
		public float m_duration;
		/// <summary>
		/// Seconds between ticks, not a rate: OnAliveUpdate divides the elapsed time by it, and
		/// zero or less disables ticking.
		/// </summary>
		public float m_tickFrequency;
		public float m_tickStatIncreaseFactor;
		/// <summary>
		/// Zero or less turns the distance check off.
		/// </summary>
		public float m_maxDistance;
		[Header("Visual")]
		public GameObject m_linkPrefab;
		public LinkComingFrom m_linkComingFrom;
		/// <summary>
		/// Fraction of the beam length grown per second; zero shows the full beam at once.
		/// </summary>
		public float m_linkSpeed;
		public GameObject m_casterVfx;
		public GameObject m_targetVfx;
		public SoundData m_linkSfx;
	}

	public class LinkForm : TargetForm
	{
		public LinkData m_data;

		public override ActionFormLogic CreateActionFormLogic()
		{
			return new LinkFormLogic( this );
		}
	}

	public class Link : PoolElement
	{
		private ActionEffectLogic m_effect;
		/// <summary>
		/// Copy of the caster's stats taken at StartLink; each tick applies it and then adds
		/// m_increaseStats to it, so later ticks use larger values.
		/// </summary>
		private StatsComponent m_sourceStats = new StatsComponent();
		private StatsComponent m_increaseStats = new StatsComponent();
		private LineRenderer m_lineRenderer;
		private Targetable m_target;
		private Transform m_casterCenterBone;
		private Transform m_targetCenterBone;
		private ushort m_sourceId;
		private bool m_wasChanneled;
		private LinkComingFrom m_linkComingFrom;
		private float m_speed;
		private float m_duration;
		private float m_tickFrequency;
		/// <summary>
		/// Number of ticks already applied since entering Alive, compared each frame with the tick
		/// index the timer has reached.
		/// </summary>
		private int m_hasTicked;
		private float m_maxDistance;
		private ComposedVfx m_casterVfxComponent;
		private ComposedVfx m_targetVfxComponent;
		private AudioComponent m_audioComponent;
		private SoundData m_soundData;
		private LinkFSM m_FSM;

		private ActionFormReport m_sourceActionFormReport = new ActionFormReport();


		/// <summary>
		/// Length of the drawn segment, recomputed every frame by UpdateLineRenderers and read by
		/// the max-distance check.
		/// </summary>
		private float m_dist;
		private float m_timer;

		private const string c_vfxBoneName = "Bip001_Bone_Fx_Center";

		public Link()
		{
		}

		public void Awake()
		{
			m_FSM = new LinkFSM( this );
			m_audioComponent = new GameAudioComponent( transform );
			m_lineRenderer = GetComponent<LineRenderer>();
		}

		public void StartLink( ActionEffectLogic logic, StatsComponent sourceStats, Targetable caster, Targetable target, ushort sourceId, bool wasChanneled, LinkData data)
		{
			m_effect = logic;
			m_sourceStats.Reset( sourceStats );
			m_target = target;
			m_casterCenterBone = caster.transform.FindDeepChild( c_vfxBoneName );
			m_targetCenterBone = target.transform.FindDeepChild( c_vfxBoneName);
			m_duration = data.m_duration;
			m_linkComingFrom = data.m_linkComingFrom;
			m_speed = data.m_linkSpeed;
			m_tickFrequency = data.m_tickFrequency;
			m_wasChanneled = wasChanneled;
			m_maxDistance = data.m_maxDistance;
			// The first six stat slots of m_increaseStats all get the same factor before
			// MultInPlace combines them with the copied source stats.
			for (int i = 0; i < 6; ++i)
			{
				m_increaseStats.SetStatFromType((GameStats)i, data.m_tickStatIncreaseFactor);
			}
			m_increaseStats.MultInPlace( m_sourceStats );
			m_sourceId = sourceId;
			m_soundData = data.m_linkSfx;
			AttachVfx( data.m_casterVfx, out m_casterVfxComponent );
			AttachVfx( data.m_targetVfx, out m_targetVfxComponent );
			StartLinkSfx();
			// Entering Alive must come last, since OnAliveEnter resets the timer and tick count
			// and the first Alive update reads every field set above.
			m_FSM.State = (int)LinkFSM.LinkStates.Alive;
		}

		private void AttachVfx( GameObject vfxPrefab, out ComposedVfx composedVfx )
		{
			composedVfx = null;
			if ( vfxPrefab == null)
			{
				return;
			}

			composedVfx = WelroLorPoolManager.GetFreeElement<ComposedVfx>(vfxPrefab, null);
			composedVfx.SetCompletionDelegate( ComposedVfx.s_ReturnToPoolCompleteFunc );
			composedVfx.ActivateVFX();
		}

		public override void OnReturnToPool( bool populating )
		{
			base.OnReturnToPool( populating );
			m_effect = null;
			m_sourceStats.Reset();
			m_increaseStats.Reset();
			m_target = null;
			m_casterCenterBone = null;
			m_casterVfxComponent = null;
			m_targetCenterBone = null;
			m_targetVfxComponent = null;
			m_duration = 0;
			m_tickFrequency = 0;
			m_sourceId = 0;
			m_soundData = null;
			m_maxDistance = 0.0f;
			m_dist = 0.0f;
			transform.SetParent( null );
			transform.position = Vector3.zero;
			transform.rotation = Quaternion.identity;
			// Setting Dead leaves Alive, so OnAliveUpdate stops running until the next StartLink.
			m_FSM.State = (int)LinkFSM.LinkStates.Dead;
		}

		public void AbortLink( IMightyActionSource source )
		{
			m_sourceActionFormReport.IsChanneled = m_wasChanneled;
			// The effect's targets are cleared before Abort runs with the report carrying the
			// channeled flag.
			m_effect.ClearTargets();
			m_effect.Abort( source, m_sourceActionFormReport );
			ReturnToPoolCustom();
		}

		public void ReturnToPoolCustom()
		{
			// VFX and sound are stopped before ReturnToPool because OnReturnToPool nulls the VFX
			// and sound references these calls need.
			StopLinkVfx();
			StopLinkSfx();
			ReturnToPool();
		}

		private void UpdateLineRenderers()
		{
			Vector3 casterPos;
			Vector3 targetPos;
			// With speed 2, progress is 0.5 at 0.25 s and stays clamped at 1 from 0.5 s on.
			float progress = m_speed == 0.0f ? 1.0f : Mathf.Clamp01(m_speed * m_timer);
			if (m_linkComingFrom == LinkComingFrom.Caster)
			{
				casterPos = m_casterCenterBone.position;
				targetPos = Vector3.Lerp( m_casterCenterBone.position, m_targetCenterBone.position, progress );
				// Both vfx components are checked here, because AttachVfx
				// leaves one null when its prefab is missing.
				if ( m_casterVfxComponent != null ) m_casterVfxComponent.transform.position = casterPos;
				if ( m_targetVfxComponent != null ) m_targetVfxComponent.transform.position = targetPos;
			}
			else
			{
				// When the link comes from the target, the beam starts at the target bone and
				// grows toward the caster, so the caster VFX follows the moving tip while the
				// target VFX stays at the start.
				casterPos = m_targetCenterBone.position;
                targetPos = Vector3.Lerp(m_targetCenterBone.position, m_casterCenterBone.position, progress);
				if ( m_casterVfxComponent != null ) m_casterVfxComponent.transform.position = targetPos;
				if ( m_targetVfxComponent != null ) m_targetVfxComponent.transform.position = casterPos;
			}

            Vector3 diff = casterPos - targetPos;
            m_dist = diff.magnitude;
            // The object sits at the segment's midpoint, faces along it and is scaled on Z by its
            // length.
            transform.position = targetPos - 0.5f * (targetPos - casterPos);
            transform.rotation = Quaternion.LookRotation(diff);
            transform.localScale = new Vector3(1, 1, m_dist);

            m_lineRenderer.SetPosition(0, casterPos);
            m_lineRenderer.SetPosition(1, targetPos);
		}

		private void StopLinkVfx()
		{
			if ( m_casterVfxComponent != null )
			{
				m_casterVfxComponent.EndVfx();
			}

			if (m_targetVfxComponent != null)
			{
				m_targetVfxComponent.EndVfx();
			}
		}

		private void StartLinkSfx()
		{
			if ( m_soundData != null )
			{
				m_audioComponent.Play( m_soundData );
			}
		}

		private void StopLinkSfx()
		{
			// Sound is only stopped and detached while it is still playing.
			if (m_soundData != null && m_audioComponent.IsPlaying( m_soundData ) )
			{
				m_audioComponent.StopSoft( m_soundData );
				m_audioComponent.Detach( m_soundData );
			}
		}

		private void Update()
		{
			m_FSM.ManualUpdate();
		}

		#region states
		protected sealed class LinkFSM : FlexibleFSM
		{
			public enum LinkStates
			{
				Dead,
				Alive,
			}

			private Link m_linkRef;

			public LinkFSM( Link linkRef )
			{
				m_linkRef = linkRef;
				InitialState = (int)LinkStates.Dead;
				CreateStatesFromEnum( typeof( LinkStates ) );
			}

			void OnEnterAlive()
			{
				m_linkRef.OnAliveEnter();
			}

			void OnUpdateAlive()
			{
				m_linkRef.OnAliveUpdate();
			}

			void OnLeaveAlive()
			{
				m_linkRef.OnAliveExit();
			}
		}

		protected void OnAliveEnter()
		{
			m_timer = 0.0f;
			m_hasTicked = 0;
		}

		protected void OnAliveUpdate()
		{
			// Skips frames where no effect is set, such as after OnReturnToPool cleared it.
			if (m_effect == null)
			{
				return;
			}

			m_timer += TimeManager.GameDeltaTime;

			if (m_tickFrequency > 0.0f)
			{
				// Example with m_tickFrequency 0.5: no tick happens until the timer reaches 0.5,
				// and at 1.2 s tick is 2. Because m_hasTicked grows by one per frame, a long frame
				// that skips several periods is caught up one tick per frame.
				int tick = (int)Mathf.Floor(m_timer / m_tickFrequency);
				if (m_hasTicked < tick)
				{
					m_effect.ApplyActionEffectToTargets( m_sourceStats, m_sourceId, m_sourceActionFormReport );
					// The increase is added after applying, so the first tick uses the stats
					// copied at StartLink.
					m_sourceStats.AddInPlace( m_increaseStats );
					m_hasTicked++;
				}
			}

			m_sourceActionFormReport.Position = transform.position;
			UpdateLineRenderers();
			// The distance test uses the drawn length, which grows with progress, not the full
			// caster-to-target distance.
			if (m_timer >= m_duration || !m_target.IsTargetable() || ( m_maxDistance > 0.0f && m_dist >= m_maxDistance) )
			{
				if (m_wasChanneled)
				{
					// A channeled link does not return itself here; ending it is left to the
					// caster's AbortAction.
					ICharacterCommandsCallbacks caster = WelroLorEntitiesManager.Instance.GetCharacter( m_sourceId );
					caster.AbortAction();
				}
				else
				{
					ReturnToPoolCustom();
				}
			}
		}

		protected virtual void OnAliveExit()
		{
		}
		#endregion
	}
}
