/*
 * Hands out heal potions as drops: one potion after enough enemy kills, only while the player's
 * health is low, and only up to the level's potion cap. Clone creates a fresh instance that
 * carries the current level's HealPotionData, and Initialize then sets up the pool, sets the heal
 * amount and subscribes to the player's health changes. EvaluateDropCount, called once per
 * defeated source, updates the counters and returns 0 or 1. OnRetry clears the counters for a new
 * attempt.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public sealed class HealPotionDistributor : CollectibleDistributor
    {
        public MightyActionData HealAction;

        [NonSerialized]
        private HealPotionData Data;
        [NonSerialized]
        private int m_distributedPotionCount;
        [NonSerialized]
        private int m_enemyKillCounter;
        [NonSerialized]
        private bool m_playerLowHealth;

        public override void Initialize()
        {
            // The pool starts with room for the full potion count and doubles in size if it runs
            // out.
            WelroLorPoolManager._CreatePoolIfNeeded(m_CollectiblePoolPrefab, null, Rendavio.PoolEmptyStrategy.Extend_Double, Data.PotionCount);

            // The cast requires the action's effect to be a HealEffect. Clone copies the
            // HealAction reference, so this writes the heal amount into the shared action data.
            HealEffect healEffect = (HealEffect)HealAction.m_effect;
            healEffect.m_HealParametersValue = Data.PotionHealRegen;

            GameCharacter m_humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;
            m_humanPlayer.RegisterHealthProgressWatcher(OnPlayerHealthChanged);
        }

        public override CollectibleDistributor Clone()
        {
            HealPotionDistributor cd = ScriptableObject.CreateInstance<HealPotionDistributor>();
            cd.m_CollectiblePoolPrefab = m_CollectiblePoolPrefab;
            cd.HealAction = HealAction;
            // The settings are taken from the level that is current at clone time.
            cd.Data = MightyBaseGame.Instance.CurrentLevel.HealPotionData;
            return cd;
        }

        public override int EvaluateDropCount(GameplayElementType sourceType)
        {
            m_cachedDropCount = 0;

            if (sourceType != GameplayElementType.Enemy)
            {
                return m_cachedDropCount;
            }

            // Every enemy counts, even after the cap is reached or while the player's health is
            // fine.
            m_enemyKillCounter++;

            // Once the cap is reached, for example 5 potions, no more potions drop until OnRetry.
            if (m_distributedPotionCount == Data.PotionCount)
            {
                return m_cachedDropCount;
            }

            if (m_enemyKillCounter < Data.EnemyKillCount)
            {
                return m_cachedDropCount;
            }

            // The kill counter is not reset while health is fine. With 15 kills needed and a
            // healthy player, the 20th kill drops a potion at once if health has fallen low by
            // then.
            if (!m_playerLowHealth)
            {
                return m_cachedDropCount;
            }

            m_enemyKillCounter = 0;

            m_distributedPotionCount++;
            m_cachedDropCount++;

            return m_cachedDropCount;
        }

        public override void OnRetry()
        {
            m_distributedPotionCount = 0;
            m_enemyKillCounter = 0;
            m_playerLowHealth = false;
        }

        private void OnPlayerHealthChanged(float newHealthPercentage)
        {
            // With a threshold of 0.2, health at exactly 20% already counts as low.
            m_playerLowHealth = newHealthPercentage <= Data.PlayerHpPercentage;
        }
    }
}
