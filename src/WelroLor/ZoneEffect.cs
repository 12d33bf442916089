/*
 * ZoneEffectData holds the serialized settings of an area effect, and ZoneEffect is a pooled area
 * that applies an action effect to targets inside it for a set duration. StartZoneEffect stores
 * the settings, starts visuals and sound, and moves the state machine to Alive; entering Alive
 * gathers candidate targets, and each frame Update drives the machine so candidates are tested and
 * new hits are given the effect. m_targettableMap remembers who was hit since the last gather, so
 * each target is affected once per gather cycle. Derived shapes add their own tests by overriding
 * IsValidTargettable. After the duration, the effect goes Dead and returns to the pool once its
 * visuals finish.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    [System.Serializable]
    public class ZoneEffectData
    {
        public TargetTypes TargetType = TargetTypes.Enemy;
        public ZoneEffectShapes ShapeType;
        public float Duration = 0.2f;
        public bool MultipleParameters;
        public bool ExcludeCaster;
		public bool SameFamilyAsCaster;
		/// <summary>
		/// Radius sizes the circle and cone tests and the vfx bounds; Angle is the cone's full
		/// opening in degrees.
		/// </summary>
		public float Radius;
        public float Angle;
        /// <summary>
        /// Seconds between re-gathers of candidates; zero or less means the list is gathered only
        /// once, on entering Alive.
        /// </summary>
        public float TickFrequency;
        public SoundData Sfx;
		public PoolableChainedComposedVfx Vfx = new PoolableChainedComposedVfx();
    }

    public abstract class ZoneEffect : PoolElement
    {
        protected ZoneEffectData m_data;
        private PoolableChainedComposedVfx m_vfx = new PoolableChainedComposedVfx();
        private StatsComponent m_sourceStats = new StatsComponent();
        protected ActionFormReport m_sourceActionFormReport = new ActionFormReport();
        private float m_Timer;
        /// <summary>
        /// Number of ticks already handled in the current Alive period.
        /// </summary>
        private int m_hasTicked;
        private AudioComponent m_sfx;
        private ActionEffectLogic m_effect;
        private TargetableSide m_targetSide;
        private Targetable m_caster;
        private List<Targetable> m_potentialTargettables = new List<Targetable>();
        /// <summary>
        /// Targets already hit since the last gather; only the keys are used.
        /// </summary>
        public Dictionary<Targetable, bool> m_targettableMap = new Dictionary<Targetable, bool>();

        public TargetableSide TargetSide { get { return m_targetSide; } }

        private IsValidTargettableDelegate m_isValidTargettable;
        private OnValidTargettableFoundDelegate m_onValidTargettableFound;

        // FSM
        protected ZoneEffectFSM m_FSM;
        #region Zone Effect FSM

        /// <summary>
        /// The ZoneEffect class knows which state it starts with and ends with
        /// but it doesn't know any state in between, we want to allow derived classes
        /// to add additional states
        /// </summary>
        protected sealed class ZoneEffectFSM : FlexibleFSM
        {
            #region Constructors
            public ZoneEffectFSM(ZoneEffect zoneEffectRef)
            {
                m_ZoneEffectRef = zoneEffectRef;

                // Set Initial State
                InitialState = (int)ZoneEffectStates.Dead;

                // Initialize States
                CreateStatesFromEnum(typeof(ZoneEffectStates));
            }
            #endregion Constructors

            #region State Enum
            public enum ZoneEffectStates
            {
                Dead = 0,
                Alive,
            }
            #endregion State Enum

            #region State Callbacks
            /// <summary>
            /// The candidate list is gathered before the timer reset, so the first Alive update
            /// already has targets to test.
            /// </summary>
            void OnEnterAlive()
            {
                m_ZoneEffectRef.GatherPotentialTargettableList();
                m_ZoneEffectRef.OnAliveEnter();
            }

            /// <summary>
            /// Targets are processed before the timer check, so the frame that reaches Duration
            /// still applies the effect.
            /// </summary>
            void OnUpdateAlive()
            {
                m_ZoneEffectRef.UpdateTargettableList();
                m_ZoneEffectRef.OnAliveUpdate();
            }

            void OnLeaveAlive()
            {
                m_ZoneEffectRef.OnAliveExit();
            }
            #endregion State Callbacks

            #region Private Data And Methods
            private ZoneEffect m_ZoneEffectRef;
            #endregion Private Data And Methods
        }
        #endregion Zone Effect FSM

        #region Pooling
        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
            m_targettableMap.Clear();
        }

        /// <summary>
        /// A running vfx delays the return; NoticeZoneEffectVfxComplete finishes it once the state
        /// is Dead.
        /// </summary>
        public void ReturnToPoolCustom()
        {
            if (m_vfx.IsRunning() == false)
            {
                ReturnToPool();
            }
        }

        public override void OnReturnToPool(bool populating)
        {
            base.OnReturnToPool(populating);

            m_data = null;
            m_caster = null;
            m_effect = null;

            transform.SetParent(null);
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            // Forcing Dead leaves a pooled element idle until the next StartZoneEffect.
            m_FSM.State = (int)ZoneEffectFSM.ZoneEffectStates.Dead;
        }

        public ushort SourceId { protected get; set; }
        #endregion Pooling

        public void SetSourceStats(StatsComponent currentStats)
        {
            m_sourceStats.Reset(currentStats);
        }

        #region Shape Factory
        /// <summary>
        /// Each shape maps to its own pool key; any other shape throws.
        /// </summary>
        public static ZoneEffect GetZoneEffect(ZoneEffectShapes shape)
        {
            switch (shape)
            {
                case ZoneEffectShapes.Cone:
                    return WelroLorPoolManager.GetFreeElement<ZoneEffectCone>("ZoneEffectCone", null);
                case ZoneEffectShapes.Circle:
                    return WelroLorPoolManager.GetFreeElement<ZoneEffectCircle>("ZoneEffectCircle", null);
                default:
                    throw new System.Exception("Shape type : \"" + shape.ToString() + "\" is not currently supported by ZoneEffectForm!");
            }
        }
        #endregion Shape Factory

        public ZoneEffect()
        {
            // The delegates are created once here, so the per-frame target checks do not allocate
            // new delegate instances.
            m_isValidTargettable = new IsValidTargettableDelegate(IsValidTargettable);
            m_onValidTargettableFound = new OnValidTargettableFoundDelegate(OnValidTargettableFound);
        }

        #region Unity updates
        private void Awake()
        {
            // m_FSM is used by Update and OnReturnToPool, so Awake must have run before either.
            m_FSM = new ZoneEffectFSM(this);
            m_sfx = new GameAudioComponent(transform);
        }
		
        private void Update()
        {
            m_FSM.ManualUpdate();
        }
        #endregion Unity updates

        #region Zone Effect Functionality
        /// <summary>
        /// m_data must be set before the vfx and sfx start because they read it, and Alive is set
        /// last because entering it gathers targets using the side and caster.
        /// </summary>
        public void StartZoneEffect(ZoneEffectData data, ActionEffectLogic effect, TargetableSide side, Targetable caster)
        {
            m_data = data;
            m_targetSide = side;
            m_caster = caster;
            m_effect = effect;

            // Start our effects and FSM
            StartZoneEffectVfx();
            StartZoneEffectSfx();
            m_FSM.State = (int)ZoneEffectFSM.ZoneEffectStates.Alive;
        }

        /// <summary>
        /// Dead is set first so a vfx completion callback fired by EndVfx sees Dead and returns the
        /// element; ReturnToPoolCustom then returns it at once if no vfx is running.
        /// </summary>
        private void StopZoneEffect()
        {
            // Stop our effects and FSM
            m_FSM.SetState((int)ZoneEffectFSM.ZoneEffectStates.Dead);
            StopZoneEffectVfx();
            StopZoneEffectSfx();
            ReturnToPoolCustom();
        }

        /// <summary>
        /// One last target pass runs, but the effect receives Abort instead of
        /// ApplyActionEffectToTargets before the zone stops.
        /// </summary>
        public void AbortZoneEffect(IMightyActionSource source, bool wasChanneled)
        {
            // Apply Effects to whoever we hit
            m_sourceActionFormReport.IsChanneled = wasChanneled;
            m_effect.ClearTargets();
            _CheckTargettables(ref m_potentialTargettables, m_isValidTargettable, m_onValidTargettableFound);

            // Apply Effect
            m_effect.Abort(source, m_sourceActionFormReport);
            StopZoneEffect();
        }

        // ------ VISUALS ------
        private void StartZoneEffectVfx()
        {
            m_vfx.Initialize(m_data.Vfx);
            if (m_vfx.HasMandatoryData())
            {
                // Anchor it!
                m_vfx.Attach(transform, new Bounds(transform.position, new Vector3(m_data.Radius, 1, m_data.Radius) * 2), Vector3.zero);

                // Default Color
                m_vfx.SetColor(Color.white);

                // Set callbacks!
                m_vfx.SetCompletionCallback(NoticeZoneEffectVfxComplete);

                // ACTION!
                m_vfx.ActivateVFX();
            }
        }
        /// <summary>
        /// While still Alive nothing happens here; StopZoneEffect handles the return later.
        /// </summary>
        private void NoticeZoneEffectVfxComplete(PoolableChainedComposedVfx vfx)
        {
            if (m_FSM.State == (int)ZoneEffectFSM.ZoneEffectStates.Dead)
            {
                ReturnToPoolCustom();
            }
        }

        public void StopZoneEffectVfx()
        {
            if (m_vfx.IsRunning() == true)
            {
                m_vfx.Detach();
                m_vfx.EndVfx();
            }
        }

        // ------ SFX ------
        private void StartZoneEffectSfx()
        {
            if (m_data.Sfx)
            {
                m_sfx.Play(m_data.Sfx);
            }
        }

        public void StopZoneEffectSfx()
        {
            // Only a sound that is still playing is faded out and detached.
            if (m_data.Sfx != null)
            {
                if (m_sfx.IsPlaying(m_data.Sfx))
                {
                    // Stop the sfx "nicely"
                    m_sfx.StopSoft(m_data.Sfx);

                    m_sfx.Detach(m_data.Sfx);
                }
            }
        }
        
        #endregion Zone Effect Functionality

        #region Targetables Functionality
        /// <summary>
        /// Clearing the hit map lets every candidate be hit again after each gather.
        /// </summary>
        public void GatherPotentialTargettableList()
        {
            m_targettableMap.Clear();
            m_potentialTargettables.Clear();
            MightyTargetManager.AppendTargetableEntities(m_targetSide, m_potentialTargettables);

            if (m_data.ExcludeCaster == true)
            {
                m_potentialTargettables.Remove(m_caster);
            }
			
			if (m_data.SameFamilyAsCaster == true)
			{
				// This filter reads m_caster, so a caster is required when SameFamilyAsCaster is
				// set.
				string casterFamilyId = m_caster.GetFamilyId();
				// The loop runs backwards so removing an entry does not shift unvisited ones.
				for (int i = m_potentialTargettables.Count -1; i >= 0 ; --i)
				{
					if (m_potentialTargettables[i].GetFamilyId() != casterFamilyId)
					{
						m_potentialTargettables.Remove(m_potentialTargettables[i]);
					}
				}
			}
        }

        /// <summary>
        /// A null list is ignored; each entry that passes the validity delegate is handed to the
        /// found delegate in list order.
        /// </summary>
        public static void _CheckTargettables(ref List<Targetable> potentialTargettables, IsValidTargettableDelegate isValidTargettableDelegate, OnValidTargettableFoundDelegate onValidTargettableFoundDelegate)
        {
            if (potentialTargettables == null)
                return; //invalid list

            for (int i = 0; i < potentialTargettables.Count; ++i)
            {
                if (isValidTargettableDelegate(potentialTargettables[i]) == true)
                {
                    onValidTargettableFoundDelegate(potentialTargettables[i]);
                }
            }
        }

        public static bool _IsValidTargettable(Targetable targettable, TargetableSide targetSide)
        {
            return Targetable.CanHit(targettable.Side, targetSide);
        }

        public delegate bool IsValidTargettableDelegate(Targetable t);
        public delegate void OnValidTargettableFoundDelegate(Targetable t);

        /// <summary>
        /// Checks side compatibility and whether the target was already hit; shape subclasses call
        /// this first and then add their own tests.
        /// </summary>
        protected virtual bool IsValidTargettable(Targetable potentialTargettable)
        {
            if (!_IsValidTargettable(potentialTargettable, m_targetSide))
                return false;

            // If this targettable has already been hit during this cycle, skip him
            if (m_targettableMap.ContainsKey(potentialTargettable))
            {
                return false;  // Already HIT
            }

            return true;
        }

        private void OnValidTargettableFound(Targetable targettable)
        {
            // Dictionary.Add would throw on a duplicate, but IsValidTargettable has already
            // rejected targets that are in the map.
            m_targettableMap.Add(targettable, true);
            m_effect.AddTarget(targettable);
        }

        /// <summary>
        /// Each frame the effect's target list is cleared and refilled with targets that are valid
        /// for the first time since the last gather, so only new hits receive the effect.
        /// </summary>
        private void UpdateTargettableList()
        {
            m_sourceActionFormReport.Position = transform.position;

            m_effect.ClearTargets();
            _CheckTargettables(ref m_potentialTargettables, m_isValidTargettable, m_onValidTargettableFound);
            // Apply Effects to whoever we hit
            m_effect.ApplyActionEffectToTargets(m_sourceStats, SourceId, m_sourceActionFormReport);
        }
        #endregion Targetables Functionality

        #region FSM Callbacks
        protected void OnAliveEnter()
        {
            m_Timer = 0.0f;
            m_hasTicked = 0;
        }

        protected void OnAliveUpdate()
        {
            // After a return to the pool m_data is null, so updates are skipped until the next
            // start.
            if (m_data == null) return;

            m_Timer += TimeManager.GameDeltaTime;
            if ((m_data.TickFrequency > 0.0f))
            {
                // Example: TickFrequency 0.5 and m_Timer 1.2 give 2 ticks due; if one was handled,
                // one more gather runs. Only one gather happens per frame, so a long frame catches
                // up over later frames.
                int numberOfTicks = (int)Mathf.Floor(m_Timer / m_data.TickFrequency);
                if (m_hasTicked < numberOfTicks)
                {
                    GatherPotentialTargettableList();
                    ++m_hasTicked;
                }
            }

            // Duration is in game seconds accumulated from GameDeltaTime.
            if (m_Timer >= m_data.Duration)
            {
                StopZoneEffect();
            }
        }

        /// <summary>
        /// Hook for derived classes when the zone leaves Alive.
        /// </summary>
        protected virtual void OnAliveExit()
        {
            // Nothing for now
        }
        #endregion FSM Callbacks
    }
}
