/*
 * Tracks a stackable status effect on a character and reports its lifecycle to three lists of
 * watcher delegates: started, stopped and progress-changed. Start always stores the latest
 * modifiers and tracking markers, but only when the stack count is zero does it record the source
 * id, fire the started watchers and start cosmetics. The base class never raises m_StackCount;
 * derived classes such as AfflictionCooldownModifier change it around their calls to Start and
 * Stop. Stop and Reset both notify the stopped watchers before clearing every watcher list, and
 * only Stop also ends the cosmetics.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WelroLor
{
    public abstract class Affliction : IAffliction
    {
        /// <summary>
        /// Initialize is virtual, so a derived override runs here, before the derived constructor
        /// body and before derived field state is set.
        /// </summary>
        protected Affliction(AfflictionData afflictionData)
        {
            Initialize(afflictionData);
        }
        
        public bool IsActive()
        {
            return m_StackCount > 0;
        }

        /// <summary>
        /// Stopped watchers are notified before the lists are cleared so they still hear this stop.
        /// Unlike Stop, StopCosmetics is not called.
        /// </summary>
        public virtual void Reset()
        {
            m_StackCount = 0;
            m_SourceId = 0;
            OnAlterationStopped();
            ClearWatchers();
        }

        public virtual void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, AfflictionDataModifiers afflictionDataModifiers)
        {
            m_afflictionDataModifiers = afflictionDataModifiers;
            m_SourceActionTrackingMarkers = sourceActionTrackingMarkers;
            
            // A repeat Start while stacks remain keeps the first source id and does not fire the
            // started watchers again. The modifiers and markers above are still replaced by this
            // call's values.
            if (m_StackCount > 0)
            {
                return;
            }
            
            m_SourceId = sourceId;
            // Started watchers run before cosmetics start, so anything they register is in place
            // first.
            OnAlterationStarted(m_AfflictionData.m_Icon);
            StartCosmetics(character);
        }

        public virtual void Update(GameCharacter character)
        {
            // The cast to byte wraps counts above 255, for example 256 becomes 0.
            OnAlterationProgressChanged(GetProgress(), (byte) m_StackCount);
        }

        public abstract float GetProgress();
        
        public virtual void Stop(GameCharacter character)
        {
            // Stop returns early while any stack remains, so a derived class must decrement
            // m_StackCount before calling this.
            if(m_StackCount > 0)
                return;
            OnAlterationStopped();
            ClearWatchers();
            StopCosmetics(character);
        }

        public abstract void StartCosmetics(GameCharacter character);
        public abstract void StopCosmetics(GameCharacter character);

        /// <summary>
        /// Copies fetter flags onto the character's own component. If every bit is set, all fetters
        /// are set at once. Otherwise indices 0 to 2 are copied one by one. For example, a source
        /// with only bit 1 set clears index 0, sets index 1 and clears index 2, and leaves any
        /// higher bits of the character unchanged.
        /// </summary>
        public void SetActionFetters(GameCharacter character, MightyActionFettersComponent actionFetters)
        {
            MightyActionFettersComponent characterActionFetters = character.AfflictionComponent.AfflictionActionFettersComponent;
            if (actionFetters.IsFetteredAll())
            {
                characterActionFetters.SetAllActionFetter(true);
            }
            else
            {
                // Only the first three ActionEffectTypes values are copied in this branch.
                int actionFettersCount = 3;
                for (int iAction = 0; iAction < actionFettersCount; iAction++)
                {
                    var actionFetter = (ActionEffectTypes) iAction;
                    characterActionFetters.SetActionFetter(actionFetter, actionFetters.IsFettered(actionFetter));
                }
            }
        }
        
        public AfflictionType GetAfflictionType()
        {
            return m_AfflictionData.GetAfflictionType();
        }

        public virtual void Initialize(AfflictionData afflictionData)
        {
            m_AfflictionData = afflictionData;
        }
        
        public bool IsSharingSameSource(ushort sourceId)
        {
            // m_SourceId is 0 before the first Start and after Reset, so a source id of 0 matches
            // an inactive affliction.
            return m_SourceId == sourceId;
        }

        public bool IsSharingSameData(AfflictionData afflictionData)
        {
            return m_AfflictionData == afflictionData;
        }

        public void RegisterAlterationStartedWatcher(OnAlterationStarted watcher)
        {
            m_AlterationStartedWatchers.Add(watcher);
        }
        
        public void RegisterAlterationStoppedWatcher(OnAlterationStopped watcher)
        {
            m_AlterationStoppedWatchers.Add(watcher);
        }

        public void RegisterAlterationProgressChangedWatcher(OnAlterationProgressChanged watcher)
        {
            m_AlterationProgressChangedWatchers.Add(watcher);
            // A new progress watcher is called at once with the current progress and stack count,
            // so it does not wait for the next Update.
            watcher.Invoke(GetProgress(), (byte) m_StackCount);
        }

        public void ClearWatchers()
        {
            m_AlterationStartedWatchers.Clear();
            m_AlterationStoppedWatchers.Clear();
            m_AlterationProgressChangedWatchers.Clear();
        }

        /// <summary>
        /// Each started watcher gets the icon and may hand back a progress callback and a stopped
        /// callback. Non-null ones are registered, and registering a progress callback invokes it
        /// immediately. The count is read before the loop, so started watchers added during it are
        /// not called this time.
        /// </summary>
        private void OnAlterationStarted(Sprite alterationIcon)
        {
            OnAlterationProgressChanged onAlterationProgressChanged = null;
            OnAlterationStopped onAlterationStopped = null;
            
            int watchersCount = m_AlterationStartedWatchers.Count;
            for (int iStartWatcher = 0; iStartWatcher < watchersCount; ++iStartWatcher)
            {
                m_AlterationStartedWatchers[iStartWatcher].Invoke(alterationIcon, out onAlterationProgressChanged, out onAlterationStopped);
                if (onAlterationProgressChanged != null)
                {
                    RegisterAlterationProgressChangedWatcher(onAlterationProgressChanged);
                    onAlterationProgressChanged = null;
                }
                if (onAlterationStopped != null)
                {
                    RegisterAlterationStoppedWatcher(onAlterationStopped);
                    onAlterationStopped = null;
                }
            }
        }

        private void OnAlterationStopped()
        {
            int watchersCount = m_AlterationStoppedWatchers.Count;
            for (int i = 0; i < watchersCount; ++i)
            {
                m_AlterationStoppedWatchers[i].Invoke();
            }
        }

        /// <summary>
        /// When stackSize is omitted it defaults to 1.
        /// </summary>
        private void OnAlterationProgressChanged(float alterationProgress, byte stackSize = 1)
        {
            int watchersCount = m_AlterationProgressChangedWatchers.Count;
            for (int i = 0; i < watchersCount; ++i)
            {
                m_AlterationProgressChangedWatchers[i].Invoke(alterationProgress, stackSize);
            }
        }
        
        protected AfflictionData m_AfflictionData;
        
        protected AfflictionDataModifiers m_afflictionDataModifiers;
        protected ushort m_SourceId;
        protected MightyActionTrackingMarkers m_SourceActionTrackingMarkers;
        /// <summary>
        /// Number of active stacks. IsActive, Start and Stop all test it against zero.
        /// </summary>
        protected int m_StackCount;

        private List<OnAlterationStarted> m_AlterationStartedWatchers = new List<OnAlterationStarted>();
        private List<OnAlterationStopped> m_AlterationStoppedWatchers = new List<OnAlterationStopped>();
        private List<OnAlterationProgressChanged> m_AlterationProgressChangedWatchers = new List<OnAlterationProgressChanged>();
    }
}
