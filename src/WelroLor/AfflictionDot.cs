/*
 * Runs a damage-over-time affliction. Each Start pushes one stack's damage into a bounded queue,
 * evicting the oldest entry when the queue is full, then restarts the tick timer and spreads the
 * summed stack damage over the configured tick count. Update advances the timer by game delta time
 * and hits the character through TriggerDotTick whenever a tick boundary falls inside the frame.
 * It stops once the scaled duration has elapsed. A tick count of 1 skips all of this and deals the
 * damage once at Start, and Stop clears the queue and stack count.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;


namespace WelroLor
{
    public sealed class AfflictionDot : SimpleAffliction<AfflictionDotEffectData>
    {
        // data
        private AttackReport m_AttackReportBuffer;

        /// <summary>
        /// Per-stack damage in application order; its length follows m_StackCount and never exceeds
        /// m_AfflictionData.m_StackSize.
        /// </summary>
        private Queue<float> m_Stack;
        private float m_Damage;
        /// <summary>
        /// Scratch stats reused by ComputeStackDamage, reset from the source stats on each
        /// stats-based roll.
        /// </summary>
        private StatsComponent m_DamageModifier;

        // state management
        private float m_TickTimer;
        /// <summary>
        /// Stays infinite until InitializeTicks runs, so the modulo in ShouldTriggerTick returns
        /// the timer itself.
        /// </summary>
        private float m_TickDuration = float.PositiveInfinity;

        public AfflictionDot(AfflictionData afflictionData, AfflictionDotEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData)
        {
            m_Stack = new Queue<float>(afflictionData.m_StackSize);
            m_DamageModifier = new StatsComponent();

            m_AttackReportBuffer = new AttackReport();
        }

        /// <summary>
        /// An normalized float value representing the elapsed time of an application on a character.
        /// </summary>
        /// <returns>A normalized float value representing the elapsed time of an application on a character.
        /// It is generally used for UI purpose.</returns>
        public override float GetProgress()
        {
            // Uses the unscaled effect duration while ticks use the scaled one; e.g. duration 4
            // with a timer of 2 gives 0.5.
            return Mathf.Min(m_TickTimer, m_AfflictionEffectData.m_Duration) / m_AfflictionEffectData.m_Duration;
        }

        public override void Reset()
        {
            base.Reset();

            m_Stack.Clear();
        }

        /// <summary>
        /// Deals the current per-tick m_Damage as magical damage attributed to m_SourceId, then
        /// passes the damages recorded in the reused attack report to the game's damage tracking
        /// under the source markers.
        /// </summary>
        public void TriggerDotTick(GameCharacter character)
        {
            // hit
            character.Hit(ActionEffectTypes.Magical, m_Damage, false, m_SourceId, 0f, false, ref m_AttackReportBuffer);

            // track damage
            MightyBaseGame.Instance.TrackDamage(m_SourceActionTrackingMarkers,
                                                m_AttackReportBuffer.Damages);
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats, 
            ActionFormReport sourceActionFormReport, 
            MightyActionTrackingMarkers sourceActionTrackingMarkers, 
            ushort sourceId, 
            AfflictionDataModifiers afflictionDataModifiers)
        {
            // A single-tick dot deals its stack damage immediately and skips base.Start, stacking
            // and timers.
            if (HasSingleTick())
            {
                // These fields are set by hand because base.Start is skipped, and
                // ComputeStackDamage reads m_afflictionDataModifiers, so that field must be
                // assigned before it is called.
                m_SourceId = sourceId;
                m_SourceActionTrackingMarkers = sourceActionTrackingMarkers;
                m_afflictionDataModifiers = afflictionDataModifiers;
                // With one tick, the whole stack damage lands in a single hit and is not divided
                // by the tick count.
                m_Damage = ComputeStackDamage(sourceStats);
                TriggerDotTick(character);
                return;
            }
            
            base.Start(character,
                       sourceStats,
                       sourceActionFormReport,
                       sourceActionTrackingMarkers,
                       sourceId, 
                       afflictionDataModifiers);

            // At full capacity the oldest stack is evicted and the count stays the same; e.g. with
            // stack size 3 and 3 stacks, the first entry is dropped and the count stays at 3.
            if (m_StackCount == m_AfflictionData.m_StackSize)
            {
                m_Stack.Dequeue();
            }
            else
            {
                m_StackCount += 1;
            }

            // Each application rolls its own damage from the current source stats, and then the
            // tick timer restarts for the whole stack.
            m_Stack.Enqueue(ComputeStackDamage(sourceStats));
            InitializeTicks();
            ComputeAfflictionDamage();
        }

        public override void Update(GameCharacter character)
        {
            // Checked before the timer advances, so the frame that crosses the end still fires its
            // tick and Stop happens on the following Update.
            if (AreTicksConsumed())
            {
                // OVER! :-(
                Stop(character);
                return;
            }

            // update
            float dt = TimeManager.GameDeltaTime;
            m_TickTimer += dt;

            // A tick fires when the timer crossed a multiple of m_TickDuration during this frame,
            // that is, when the remainder is no larger than dt. The first frame after Start always
            // qualifies because the timer then equals dt.
            if (ShouldTriggerTick(dt))
            {
                // trigger
                TriggerDotTick(character);
            }

            base.Update(character);
        }

        public override void Stop(GameCharacter character)
        {
            // stop
            m_StackCount = 0;
            m_Stack.Clear();

            base.Stop(character);
        }

        public void ComputeAfflictionDamage()
        {
            // Sums every queued stack and splits it evenly over the ticks; e.g. stacks of 30 and
            // 60 with 3 ticks give 30 per tick.
            m_Damage = 0f;
            foreach (float stackDamage in m_Stack)
            {
                m_Damage += stackDamage;
            }
            m_Damage /= m_AfflictionEffectData.m_TickCount;
        }

        public float ComputeStackDamage(StatsComponent sourceStats)
        {
            float stackDamage = 0f;
            // Fixed multiplies the configured damage by the duration modifier. Stats rolls attack
            // damage from a copy of the source stats and scales it the same way. Any other type
            // yields 0.
            switch (m_AfflictionEffectData.m_DamageParametersType)
            {
                case DamageParametersType.Fixed:
                    stackDamage = m_AfflictionEffectData.m_Damage * m_afflictionDataModifiers.Duration;
                    break;

                case DamageParametersType.Stats:
                    bool random = false;
                    m_DamageModifier.Reset(sourceStats);
                    // Zeroing critical chance keeps the stats roll from critting.
                    m_DamageModifier.CHC = 0.0f;
                    stackDamage = m_DamageModifier.ComputeAttackDamage(out random) * m_AfflictionEffectData.m_Damage * m_afflictionDataModifiers.Duration;
                    break;
            }
            return stackDamage;
        }

        private bool HasSingleTick()
        {
            return m_AfflictionEffectData.m_TickCount == 1;
        }

        private bool HasMultipleTicks()
        {
            return m_AfflictionEffectData.m_TickCount > 1;
        }

        /// <summary>
        /// Dividing the scaled duration by TickCount - 1 places ticks at both ends; e.g. duration
        /// 4, modifier 1 and 3 ticks give a tick duration of 2, with ticks near 0, 2 and 4 seconds.
        /// Start reaches this only when the tick count is not 1.
        /// </summary>
        private void InitializeTicks()
        {
            // tick duration computed by dividing by the tick count minus one 
            // because there are two effects at the start and the end of the application:
            // - the damages applied to the character (here, one tick)
            // - the decay of the application (due to shorter duration the more tick are applied, n ticks)
            m_TickDuration = (m_AfflictionEffectData.m_Duration * m_afflictionDataModifiers.Duration) / (m_AfflictionEffectData.m_TickCount - 1);
            m_TickTimer = 0.0f;
        }

        private bool ShouldTriggerTick(float dt)
        {
            return (m_TickTimer % m_TickDuration).FloatLessOrEquals(dt);
        }

        private bool AreTicksConsumed()
        {
            // The end uses the same scaled duration that InitializeTicks divides up.
            return (m_TickTimer).FloatGreaterOrEquals(m_AfflictionEffectData.m_Duration * m_afflictionDataModifiers.Duration);
        }
    }
}
