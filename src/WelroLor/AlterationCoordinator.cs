/*
 * Keeps a grid of alteration icons packed from the left while alterations start and stop in any
 * order. Awake pre-builds a pool of wrappers, each pairing one instantiated tracker child with its
 * slot index; OnAlterationStarted hands the caller two delegates bound to the next free wrapper,
 * so slots 0 up to the enabled count are the used ones. A stop only queues the wrapper's index,
 * and the next Refresh compacts the live trackers toward slot 0 before letting each used tracker
 * draw its latest values. Trackers never move in the hierarchy; data and wrappers move instead, so
 * the delegates callers hold keep reaching their own icon.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(GridLayoutGroup))]
    public sealed class AlterationCoordinator : MonoBehaviourExtended
    {
        [SerializeField] private GameObject           m_AlterationTrackerPrefab;
        /// <summary>
        /// Initial pool size; a byte, like the enabled count and the indices read back during
        /// compaction.
        /// </summary>
        [SerializeField] private byte                 m_AlterationTrackerDefaultCount = 10;

        /// <summary>
        /// Ordered by slot: the wrapper at position i owns the tracker in grid slot i and has Index
        /// i, which both InstantiateAlterationTracker and SwapAlterationTrackers keep true.
        /// </summary>
        private List<AlterationTrackerWrapper>        m_AlterationTrackers;
        /// <summary>
        /// Number of slots in use, counted from position 0; stopped slots still count until the
        /// next compaction.
        /// </summary>
        private byte                                  m_AlterationTrackerEnabledCount;
        /// <summary>
        /// Slot indices of alterations that stopped since the last compaction;
        /// RefreshAlterationTrackerPositions consumes and clears them.
        /// </summary>
        private List<int>                             m_AlterationTrackersDisabled;

        private void Awake()
        {
            m_AlterationTrackers = new List<AlterationTrackerWrapper>(m_AlterationTrackerDefaultCount);            
            m_AlterationTrackersDisabled = new List<int>(m_AlterationTrackerDefaultCount);
            for (byte index = 0; m_AlterationTrackerDefaultCount > index; ++index)
                InstantiateAlterationTracker();
        }        
        
        /// <summary>
        /// Grows the pool by one: the new wrapper takes the next list position as its Index, and
        /// its tracker is parented without keeping world position so the GridLayoutGroup places it.
        /// </summary>
        private AlterationTrackerWrapper InstantiateAlterationTracker()
        {
            var alterationTrackerWrapper = new AlterationTrackerWrapper();
            m_AlterationTrackers.Add(alterationTrackerWrapper);
            alterationTrackerWrapper.Index = m_AlterationTrackers.Count - 1;
            var alterationTrackerGameObject = Instantiate(m_AlterationTrackerPrefab);
            alterationTrackerGameObject.transform.SetParent(transform, false);
            var alterationTracker = alterationTrackerGameObject.GetComponent<AlterationTracker>();
            alterationTrackerWrapper.AlterationCoordinatorRef = this;
            alterationTrackerWrapper.AlterationTracker = alterationTracker;
            return alterationTrackerWrapper;
        }

        /// <summary>
        /// Stable identity handed out through delegates; compaction may change its Index and
        /// tracker, but the delegate target stays this same object.
        /// </summary>
        private sealed class AlterationTrackerWrapper
        {
            public AlterationCoordinator              AlterationCoordinatorRef;
            public AlterationTracker                  AlterationTracker;
            public int                                Index = int.MinValue;
            
            public void OnAlterationStarted(Sprite alterationIcon, out OnAlterationProgressChanged onAlterationProgressChanged, out OnAlterationStopped onAlterationStopped)
            {
                AlterationCoordinatorRef.OnAlterationStarted(alterationIcon, out onAlterationProgressChanged, out onAlterationStopped);
            }
            
            public void OnAlterationProgressChanged(float alterationProgress, byte stackSize = 1)
            {
                AlterationTracker.OnAlterationProgressChanged(alterationProgress, stackSize);
            }

            public void OnAlterationStopped()
            {
                // Reports the wrapper's current Index, which after a compaction may differ from
                // the slot it started in.
                AlterationCoordinatorRef.OnAlterationStopped(Index);
            }
        }
        
        /// <summary>
        /// Reuses the first slot past the used ones and grows the pool only when every slot is in
        /// use; e.g. with 10 slots and 10 enabled, a call creates slot 10 and the count becomes 11.
        /// </summary>
        public void OnAlterationStarted(Sprite alterationIcon, out OnAlterationProgressChanged onAlterationProgressChanged, out OnAlterationStopped onAlterationStopped)
        {
            var alterationTrackerPoolSize = m_AlterationTrackers.Count;
            if (alterationTrackerPoolSize == m_AlterationTrackerEnabledCount)
                InstantiateAlterationTracker();
            var alterationTrackerWrapper = m_AlterationTrackers[m_AlterationTrackerEnabledCount];
            alterationTrackerWrapper.AlterationTracker.SetAlterationIcon(alterationIcon);
            onAlterationProgressChanged = alterationTrackerWrapper.OnAlterationProgressChanged;
            onAlterationStopped = alterationTrackerWrapper.OnAlterationStopped;
            ++m_AlterationTrackerEnabledCount;
        }

        /// <summary>
        /// Only queues the slot; the tracker keeps its icon and the enabled count is unchanged
        /// until the next Refresh.
        /// </summary>
        public void OnAlterationStopped(int alterationTrackerWrapperIndex)
        {
            m_AlterationTrackersDisabled.Add(alterationTrackerWrapperIndex);
        }

        #region State
        public override void ManualUpdate()
        {
            Refresh();
        }
        #endregion State

        #region Visual
        /// <summary>
        /// Compaction runs before the per-tracker updates, so data cloned into a lower slot is
        /// drawn in the same frame; nothing runs while GUI time is paused or the object is
        /// inactive.
        /// </summary>
        public void Refresh()
        {
            var dt = TimeManager.GUIDeltaTime;
            if (dt == 0 || !gameObject.activeInHierarchy)
                return;

            RefreshAlterationTrackerPositions();            
            for (byte index = 0; index < m_AlterationTrackerEnabledCount; ++index)
            {
                var AlterationTrackerWrapper = m_AlterationTrackers[index];
                AlterationTrackerWrapper.AlterationTracker.ManualUpdate();
            }
        }

        private void RefreshAlterationTrackerPositions()
        {
            byte alterationTrackerWrapperDisabledCount = (byte)m_AlterationTrackersDisabled.Count;
            if (alterationTrackerWrapperDisabledCount == 0)
                return;

            // First pass resets each stopped tracker, which nulls its sprite and makes IsEmpty
            // true, and finds the lowest stopped slot, the first gap to fill.
            byte minIndexAlterationTrackerWrapperDisabled = byte.MaxValue;
            for (byte index = 0; index < alterationTrackerWrapperDisabledCount; ++index)
            {
                byte indexAlterationTrackerWrapperDisabled = (byte)m_AlterationTrackersDisabled[index];
                var alterationTrackerWrapperDisabled = m_AlterationTrackers[indexAlterationTrackerWrapperDisabled];
                alterationTrackerWrapperDisabled.AlterationTracker.Reset();
                if (minIndexAlterationTrackerWrapperDisabled > indexAlterationTrackerWrapperDisabled)
                    minIndexAlterationTrackerWrapperDisabled = indexAlterationTrackerWrapperDisabled;
            }
            // A is the current gap and B walks the slots above it; each live tracker fills A, then
            // A advances to the next slot, now the lowest gap. Example: enabled 4, stopped {1,2}:
            // slot 2 is empty and skipped, slot 3 is cloned into 1, A becomes 2, and the count
            // drops to 2.
            var alterationTrackerWrapperDisabledA = m_AlterationTrackers[minIndexAlterationTrackerWrapperDisabled];
            for (byte index = (byte)(minIndexAlterationTrackerWrapperDisabled + 1); index < m_AlterationTrackerEnabledCount; ++index)
            {              
                var alterationTrackerWrapperDisabledB = m_AlterationTrackers[index];
                var alterationTrackerDisabled = alterationTrackerWrapperDisabledB.AlterationTracker;
                if (alterationTrackerDisabled.IsEmpty())
                    continue;
                // Copying and resetting leaves slot B empty; the swap then points the live
                // caller's wrapper at slot A's tracker, where its data now sits.
                alterationTrackerDisabled.CloneDataTo(alterationTrackerWrapperDisabledA.AlterationTracker);
                alterationTrackerDisabled.Reset();                
                SwapAlterationTrackers(alterationTrackerWrapperDisabledA, alterationTrackerWrapperDisabledB);                
                alterationTrackerWrapperDisabledA = m_AlterationTrackers[++minIndexAlterationTrackerWrapperDisabled];
            }
            // One per queued entry, since every queued slot has become an empty slot at the top of
            // the used range.
            m_AlterationTrackerEnabledCount -= alterationTrackerWrapperDisabledCount;
            m_AlterationTrackersDisabled.Clear();
        }

        /// <summary>
        /// Exchanges the two wrappers' list positions, Index values and trackers, so each tracker
        /// stays in its grid slot and each slot's wrapper still carries that slot's index; only
        /// which wrapper object sits in a slot changes.
        /// </summary>
        private void SwapAlterationTrackers(AlterationTrackerWrapper alterationTrackerWrapperA, AlterationTrackerWrapper alterationTrackerWrapperB)
        {
            int indexAlterationTrackerWrapperA = alterationTrackerWrapperA.Index;
            var alterationTrackerA = alterationTrackerWrapperA.AlterationTracker;
            alterationTrackerWrapperA.Index = alterationTrackerWrapperB.Index;
            alterationTrackerWrapperA.AlterationTracker = alterationTrackerWrapperB.AlterationTracker;
            m_AlterationTrackers[indexAlterationTrackerWrapperA] = alterationTrackerWrapperB;
            m_AlterationTrackers[alterationTrackerWrapperB.Index] = alterationTrackerWrapperA;
            alterationTrackerWrapperB.AlterationTracker = alterationTrackerA;
            alterationTrackerWrapperB.Index = indexAlterationTrackerWrapperA;
        }
        #endregion Visual
     }
}
