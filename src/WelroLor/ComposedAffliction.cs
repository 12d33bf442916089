/*
 * Groups several affliction effects under one AfflictionData. Start asks the character's
 * AfflictionComponent to apply each effect by index and tracks each new child returned in a
 * wrapper that watches for that child stopping. When a child stops, its wrapper removes itself
 * from the list. Update stops the composite once no children remain, and GetProgress reports the
 * least advanced child. The composite shows no cosmetics of its own.
 */
using System.Collections.Generic;

namespace WelroLor
{
    public sealed class ComposedAffliction : Affliction
    {
        // data
        private List<ChildAfflictionWrapper> m_EffectAfflictions;

        public ComposedAffliction(AfflictionData afflictionData) : base(afflictionData)
        {
            m_EffectAfflictions = new List<ChildAfflictionWrapper>(2);
        }

        /// <summary>
        /// An normalized float value representing the elapsed time of an application on a character.
        /// </summary>
        /// <returns>A normalized float value representing the elapsed time of an application on a character.
        /// It is generally used for UI purpose.</returns>
        public override float GetProgress()
        {
            // Returns the minimum over the children; e.g. children at 0.25 and 0.8 give 0.25. With
            // no children it reports 1.
            int size = m_EffectAfflictions.Count;
            if (size == 0)
            {
                return 1.0f;
            }

            float progress = float.MaxValue;
            for (int i = 0; i < size; ++i)
            {
                float childProgress = m_EffectAfflictions[i].Affliction.GetProgress();
                if (progress > childProgress)
                {
                    progress = childProgress;
                }
            }
            return progress;
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats,
            ActionFormReport sourceActionFormReport,
            MightyActionTrackingMarkers sourceActionTrackingMarkers,
            ushort sourceId,
            AfflictionDataModifiers afflictionDataModifiers)
        {
            base.Start(character, 
                       sourceStats,
                       sourceActionFormReport,
                       sourceActionTrackingMarkers,
                       sourceId, 
                       afflictionDataModifiers);

            int size = m_AfflictionData.m_EffectsData.Count;
            for (int i = 0; i < size; ++i)
            {
                // The index i selects which entry of m_EffectsData the component applies, and a
                // child already in the list may come back.
                IAffliction affliction = character.AfflictionComponent.Afflict(m_AfflictionData, 
                                                                               afflictionDataModifiers,
                                                                               sourceStats,
                                                                               sourceActionFormReport,
                                                                               sourceActionTrackingMarkers,
                                                                               sourceId,
                                                                               i);
                
                // Skipping known children keeps one wrapper and one stop watcher per child, so a
                // restacked child is neither listed twice nor removed twice.
                if (!IsAfflictionRunning(affliction))
                {
                    ChildAfflictionWrapper childAfflictionWrapper = new ChildAfflictionWrapper();
                    childAfflictionWrapper.ComposedAfflictionRef = this;
                    childAfflictionWrapper.Affliction = affliction;
                    childAfflictionWrapper.Affliction.RegisterAlterationStoppedWatcher(childAfflictionWrapper.OnAlterationStopped);

                    m_EffectAfflictions.Add(childAfflictionWrapper);
                }
            }
            // Counts composite applications; Stop resets the count to 0 however many were stacked.
            m_StackCount += 1;
        }

        public override void Update(GameCharacter character)
        {
            // Stop runs without an early return, so base.Update still executes on the stopping
            // frame.
            if (m_EffectAfflictions.Count == 0)
            {
                Stop(character);
            }
            
            base.Update(character);
        }

        public override void Stop(GameCharacter character)
        {
            m_StackCount = 0;
            base.Stop(character);
        }

        private void OnChildAfflictionStopped(ChildAfflictionWrapper childAfflictionWrapper)
        {
            // Called from the child's stop notification; List.Remove drops the first entry
            // matching this wrapper.
            m_EffectAfflictions.Remove(childAfflictionWrapper);
        }

        private bool IsAfflictionRunning(IAffliction affliction)
        {
            int size = m_EffectAfflictions.Count;
            for (int i = 0; i < size; ++i)
            {
                if (m_EffectAfflictions[i].Affliction == affliction)
                {
                    return true;
                }
            }
            return false;
        }

        public override void StartCosmetics(GameCharacter character)
        {
            
        }

        public override void StopCosmetics(GameCharacter character)
        {
            
        }
        public override void Initialize(AfflictionData afflictionData)
        {
            base.Initialize(afflictionData);
            List<AfflictionEffectData> effectsData = m_AfflictionData.m_EffectsData;
            int size = effectsData.Count;
            for (int i = 0; i < size; ++i)
            {
                effectsData[i].GenerateAffliction(m_AfflictionData);
            }
        }

        /// <summary>
        /// Pairs a child with its composite so the parameterless stop callback can report which
        /// wrapper to remove.
        /// </summary>
        private class ChildAfflictionWrapper
        {
            public ComposedAffliction ComposedAfflictionRef;
            public IAffliction Affliction;

            public void OnAlterationStopped()
            {
                ComposedAfflictionRef.OnChildAfflictionStopped(this);
            }
        }
    }
}
