/*
 * An enemy that scatters coins each time it is hit and drops its bonus rewards through the story
 * drop manager. Initialize makes sure a pool exists for the coin effect that DropCoins draws from.
 * DropCoins drops around five navmesh positions and plays that effect on the mimic. PrepareRewards
 * sets the drop source from the bonus drops pack, and RewardPlayer drops its full count.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class Mimic : Enemy
    {
        // Constructors
        public Mimic()
        {
        }

        public override void Initialize(bool backFromPool)
        {
            base.Initialize(backFromPool);

            // Create a pool for the Drop Coins (if needs be)
            var vfxPrefab = SingletonMonoBehaviour<MightyDataManager>.Instance.MimicDropCoinsVfxPrefab;
            // The pool is created only if it is missing, with 5 elements and the Extend_Double
            // strategy.
            WelroLorPoolManager._CreatePoolIfNeeded(vfxPrefab, null, Rendavio.PoolEmptyStrategy.Extend_Double, 5);
        }

        /// <summary>
        /// Summoned-enemy setup is overridden to do nothing.
        /// </summary>
        public override void InitializeAsSummonedEnemy(int spawnDataIndex = 0, SpawnedCharacterDeathDelegate deathDelegate = null)
        {
        }

        // Overridden to drop coins each time the Mimic is hit.
        public override void Hit(ActionEffectTypes damageType, float baseDamage, bool isCritical, ushort sourceId, float shakeFactor, bool canBeEscaped, ref AttackReport attackReport)
        {
            // Coins drop before the damage is applied, on every hit.
            DropCoins();
            base.Hit(damageType, baseDamage, isCritical, sourceId, shakeFactor, canBeEscaped, ref attackReport);
        }

        public override void DropCoins()
        {
            m_dropDestinations.Clear();
            // Destinations are cleared and then refilled with 5 requested positions around the
            // mimic, passing false where RewardPlayer passes true.
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref m_dropDestinations, 5, transform.position, false);
            m_dropSource.Drop(transform.position, ref m_dropDestinations);

            // Also spawn a VFX to advertize
            var vfx = WelroLorPoolManager.GetFreeElement<VfxComponentBase>(SingletonMonoBehaviour<MightyDataManager>.Instance.MimicDropCoinsVfxPrefab, null);
            var go = vfx.GetGameObject();
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;
            vfx.ActivateVFX();
        }

        protected override void PrepareRewards()
        {
            try
            {
                // The cast assumes a StoryDropManager. A KeyNotFoundException thrown while setting
                // up the source or the pack is caught, and the mimic then has no rewards.
                StoryDropManager dropManager = (StoryDropManager)SingletonMonoBehaviour<WelroLorSystem>.Instance.DropManager;
                m_dropSource.Initialize(GameplayElementType.Mimic);
                m_dropSource.DropsPack = dropManager.DropDistributor.BonusDropsPack;
            }
            catch (KeyNotFoundException)
            {
                // No DropsPack for the Mimic => no Mimic rewards
            }

        }

        protected override void RewardPlayer()
        {
            m_dropDestinations.Clear();
            // The number of destinations requested matches the drop count; for example, 3 drops
            // request 3 positions.
            int numberRewardsToDrop = m_dropSource.GetDropCount();
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref m_dropDestinations, numberRewardsToDrop, transform.position, true);
            m_dropSource.DropAll(transform.position, ref m_dropDestinations);
        }
    }
}
