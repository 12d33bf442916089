/*
 * Tracks rift-mode progress as two fractions and pushes them to registered callbacks. A timer
 * counts up to m_duration through UpdateTimer. Completion counts defeated enemies that were not
 * spawned against the enemy count of the current level's dungeon. ManualStart hooks the
 * enemy-death delegate of the shared game event system, OnRetry zeroes both values, and each
 * change is sent to the matching watcher list in registration order.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public sealed class MightyRiftGameSystem : WelroLorSystem
    {
        [SerializeField]
        private float m_duration = 45;

        [SerializeField]
        private RiftDropManager m_dropManager;

        [SerializeField]
        private StoryObjectiveManager m_objectivesManager;

        [SerializeField]
        private float m_timer;

        public override GameDropManager DropManager { get { return m_dropManager; } }
        public override StoryObjectiveManager ObjectiveManager { get { return m_objectivesManager; } }

        private List<OnTimerProgressChanged> m_TimerProgressWatchers = new List<OnTimerProgressChanged>();
        private List<OnCompletionProgressChanged> m_CompletionProgressWatchers = new List<OnCompletionProgressChanged>();

        /// <summary>
        /// For example, m_timer 22.5 with m_duration 45 gives 0.5.
        /// </summary>
        public float TimerProgress { get { return (m_timer / m_duration); } }
        /// <summary>
        /// The float cast avoids integer division: 3 of 12 enemies gives 0.25. While m_EnemyCount
        /// is still 0, 0/0f yields NaN.
        /// </summary>
        public float CompletionProgress { get { return (m_DefeatedEnemyCount / (float)m_EnemyCount); } }

        /// <summary>
        /// New watchers get 0 at once, not the current progress; registering the same callback
        /// twice makes it run twice.
        /// </summary>
        public void RegisterTimerProgressWatcher(OnTimerProgressChanged watcher)
        {
            m_TimerProgressWatchers.Add(watcher);
            watcher(0.0f);
        }

        public void RegisterCompletionProgressWatcher(OnCompletionProgressChanged watcher)
        {
            m_CompletionProgressWatchers.Add(watcher);
            watcher(0.0f);
        }

        public void ClearWatchers()
        {
            m_TimerProgressWatchers.Clear();
            m_CompletionProgressWatchers.Clear();
        }

        public void OnTimerProgressChanged(float timerProgress)
        {
            for (int i = 0; i < m_TimerProgressWatchers.Count; ++i)
            {
                m_TimerProgressWatchers[i](timerProgress);
            }
        }

        public void OnCompletionProgressChanged(float completionProgress)
        {
            for (int i = 0; i < m_CompletionProgressWatchers.Count; ++i)
            {
                m_CompletionProgressWatchers[i](completionProgress);
            }
        }

        private uint m_EnemyCount;
        private uint m_DefeatedEnemyCount;

        protected override void InitializeCollectibleDropsPools()
        {
            // Do nothing
        }

        public override void ManualStart()
        {
            base.ManualStart();
            // Each call adds another subscription on the delegate, so EnemyDeath runs once per
            // ManualStart call made.
            GameEvent.d_OnEnemyDeath += EnemyDeath;
        }

        public override void OnRetry()
        {
            base.OnRetry();
            ResetTimer();
            ResetDefeatedEnemyCount();
        }

        public void ResetTimer()
        {
            m_timer = 0;
            OnTimerProgressChanged(TimerProgress);
        }

        public void ResetDefeatedEnemyCount()
        {
            EmptyMightyLevel levelInfo = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
            // The total is re-read from the current level's dungeon on every reset.
            m_EnemyCount = levelInfo.Dungeon.EnemyCount;
            m_DefeatedEnemyCount = 0;
            OnCompletionProgressChanged(CompletionProgress);
        }

        public void UpdateTimer(float deltaTime)
        {
            // Clamped at m_duration: timer 44, delta 2 and duration 45 give 45, so TimerProgress
            // tops out at 1.
            m_timer = Mathf.Min(m_duration, m_timer + deltaTime);
            OnTimerProgressChanged(TimerProgress);
        }

        #region GameEvents

        private void EnemyDeath(EnemyData eData, bool isSpawnedEnemy)
        {
            // Enemies reported as spawned do not count toward completion.
            if (isSpawnedEnemy == true)
            {
                return;
            }

            ++m_DefeatedEnemyCount;
            OnCompletionProgressChanged(CompletionProgress);
        }

        #endregion
    }
}
