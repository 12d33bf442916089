using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary class="cd-public-class">
    /// The GameCharacter shield component.
    /// </summary>
    /// <remarks>
    /// Please note that this shield component can handle both 'limited' and 'unlimited' shields.
    /// Unlimited shields are silently defined in the configuration of the attacked mobs. There are an infinite number of it. This is a simplification of the actual decrease of the attack damage.
    /// Limited shields are defined by the character abilities. A limited shield is a shield that absorbs a given amount of damage. When all damages are absorbed, the shield vanishes.
    /// Another difference is that to activate a limited shield, the character has to cast a shield ability, whereas unlimited shields is a defense mechanism and not an active ability.
    /// This class separates the 2 magics at the "ApplyDamageReduction" and "StartShield" methods.
    /// </remarks>
    public sealed class CharacterShieldComponent : CharacterGameComponent
    {
        /// <summary class="cd-object-pool">
        /// Paser pool of shield datas
        /// </summary>
        private static List<CharacterShieldData> Pool = new List<CharacterShieldData>();

        /// <summary class="cd-object-pool">
        /// Release index of the pool of shield datas
        /// </summary>
        private static int PoolReleaseIndex = 0;

        /// <summary class="cd-object-pool">
        /// Free index of the pool of shield datas
        /// </summary>
        private static int PoolFreeIndex = 0;        

        /// <summary class="cd-private-class">
        /// Shieling information attached to a character.
        /// </summary>
        private sealed class CharacterShieldData
        {
            /// <summary class="cd-private-variable">
            /// Index in the pool.
            /// </summary>
            public int IndexInPool;

            /// <summary class="cd-private-variable">
            /// Timer to terminate this shield when the maximum duration is elapsed.
            /// </summary>
            public float ShieldTimer;

            /// <summary class="cd-private-variable">
            /// Shield HP. It is expressed in damage unit.
            /// </summary>
            public float ShieldHp;

            /// <summary class="cd-private-variable">
            /// Stores the identifier of the source character.
            /// </summary>
            public ushort SourceId;

            /// <summary class="cd-private-variable">
            /// Shield effect data.
            /// </summary>
            public ShieldEffectData ShieldEffectData;

            /// <summary class="cd-private-variable">
            /// Delegate to invoke when a targetable is unregistered
            /// </summary>
            public UnregisterShieldTargetable UnregisterDelegate;

            /// <summary class="cd-private-variable">
            /// VFX associated with this shield
            /// </summary>
            public PoolableChainedComposedVfx Vfx = new PoolableChainedComposedVfx();
        }

        #region variables
        /// <summary class="cd-private-variable">
        /// Shield array.
        /// </summary>
        private List<CharacterShieldData> m_shields;

        /// <summary class="cd-private-variable">
        /// How many percents are there of physical damage reduction.
        /// </summary>
        private float m_physicalDamageReduction = float.MaxValue;

        /// <summary class="cd-private-variable">
        /// How many percents are there of magical damage reduction.
        /// </summary>
        private float m_magicalDamageReduction = float.MaxValue;

        /// <summary class="cd-private-variable">
        /// A delegate to call when the cast of a shield is stopped (we need to tell the caster to finish its associated color and vfx).
        /// </summary>
        private StopShield m_stopShieldDelegate;
		
		/// <summary class="cd-private-variable">
        /// A delegate to remove cosmetics
        /// </summary>
        private PoolableChainedComposedVfxCompleteFunc m_shieldCosmeticDelegate;
        #endregion
      
        #region Public
        /// <summary class="cd-public-constructor">
        /// Constructor.
        /// </summary>
        /// <param name="character">Related GameCharacter.</param>
        public CharacterShieldComponent(GameCharacter character)
            : base(character)
        {
            m_shields = new List<CharacterShieldData>();
            m_shieldCosmeticDelegate = new PoolableChainedComposedVfxCompleteFunc(RemoveShieldCosmetics);
        }

        /// <summary>
        /// The pool's static list is split by two indexes: entries before PoolReleaseIndex are
        /// active, entries from PoolReleaseIndex up to PoolFreeIndex are released with their vfx
        /// still fading out, and the rest are free. The pool is shared by every character.
        /// </summary>
        private static CharacterShieldData GetCharacterShieldData()
        {
            if (PoolFreeIndex < Pool.Count)
            {
                return Pool_FreeToActive();
            }

            // The pool grows two entries at a time; each new entry's IndexInPool must match its
            // list position for Swap and the release steps to work.
            int capacityExtension = 2;
            Pool.Capacity += capacityExtension;
            for (int addedIndex = 0; addedIndex < capacityExtension; addedIndex++)
            {
                CharacterShieldData characterShieldData = new CharacterShieldData();
                characterShieldData.IndexInPool = PoolFreeIndex + addedIndex;
                
                Pool.Add(characterShieldData);
            }

            return Pool_FreeToActive();
        }

        private static CharacterShieldData Pool_FreeToActive()
        {
            // Only a single active entry per move is handled; the selected slot is the first free
            // entry and is swapped into place.
            int selectedIndex = PoolFreeIndex;

            if (selectedIndex < PoolFreeIndex)
            {
                Swap(Pool, selectedIndex, PoolFreeIndex);
            }

            if (selectedIndex > PoolReleaseIndex)
            {
                Swap(Pool, selectedIndex, PoolReleaseIndex);
            }

            ++PoolFreeIndex;
            ++PoolReleaseIndex;

            // Every Swap rewrites IndexInPool, and the later release steps rely on it to find an
            // entry's slot.
            return Pool[PoolReleaseIndex - 1];
        }

        private static void Pool_ActiveToRelease(CharacterShieldData characterShieldData)
        {
            PoolReleaseIndex = Mathf.Max(0, PoolReleaseIndex - 1);

            // Moving the entry to the old boundary puts it first in the released range.
            if (characterShieldData.IndexInPool < PoolReleaseIndex)
            {
                Swap(Pool, characterShieldData.IndexInPool, PoolReleaseIndex);
            }
        }

        private static void Pool_ReleaseToFree(CharacterShieldData characterShieldData)
        {
            PoolFreeIndex = Mathf.Max(0, PoolFreeIndex - 1);

            // Moving the entry to the new free boundary puts it first in the free range.
            if (characterShieldData.IndexInPool < PoolFreeIndex)
            {
                Swap(Pool, characterShieldData.IndexInPool, PoolFreeIndex);
            }
        }

        private static void Pool_ActiveToFree(CharacterShieldData characterShieldData)
        {
            // Both steps run in order, so a shield with no vfx passes straight from active to
            // free.
            Pool_ActiveToRelease(characterShieldData);
            Pool_ReleaseToFree(characterShieldData);
        }

        private static void Swap(IList<CharacterShieldData> list, int indexA, int indexB)
        {
            CharacterShieldData tempData = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tempData;

            list[indexA].IndexInPool = indexA;
            list[indexB].IndexInPool = indexB;
        }

        /// <summary class="cd-public-function">
        /// Resets this shielding component.
        /// </summary>
        public void Reset()
        {
            if (m_stopShieldDelegate != null)
            {
                // The caster is told to end its shield cast before any shield is removed.
                m_stopShieldDelegate();
            }

            StopShields();
        }

        /// <summary class="cd-public-function">
        /// Manual update.
        /// </summary>
        public void ManualUpdate()
        {
            int shieldCount = m_shields.Count;
            for (int shieldIndex = shieldCount - 1; shieldIndex >= 0; shieldIndex--)
            {
                CharacterShieldData shieldData = m_shields[shieldIndex];
                shieldData.ShieldTimer += TimeManager.GameDeltaTime;
                // A limited shield ends once it has absorbed its whole amount, because
                // ApplyDamageReduction lowers ShieldHp exactly to 0. The duration check is strict.
                if (shieldData.ShieldTimer > shieldData.ShieldEffectData.m_Duration || (shieldData.ShieldEffectData.m_IsLimited && shieldData.ShieldHp == 0f))
                {
                    // The loop runs backwards because StopShield removes by index.
                    StopShield(shieldIndex);
                }
            }
        }

        /// <summary class="cd-public-function">
        /// Setups the delegate that will be called when this character stops its shield cast.
        /// </summary>
        /// <param name="stopShieldDelegate">CasterComponent delegate that stops the color and VFX of the shield</param>
        public void OnCastShield(StopShield stopShieldDelegate)
        {
            m_stopShieldDelegate = stopShieldDelegate;
        }

        /// <summary class="cd-public-function">
        /// Applies a shield on this character.
        /// </summary>
        /// <param name="shieldData">Shield data to apply</param>
        /// <param name="sourceId">Source that applied the shield</param>
        /// <param name="unregisterTargetableDelegate">Delegate to invoke when a targetable is unregistered</param>
        public void StartShields(ShieldData shieldData, ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate)
        {
            int effectsCount = shieldData.m_EffectsData.Count;
            for (int effectIndex = 0; effectIndex < effectsCount; effectIndex++)
            {
                ShieldEffectData shield = shieldData.m_EffectsData[effectIndex];
                StartShield(shield, sourceId, unregisterTargetableDelegate);
            }
        }

        /// <summary class="cd-public-function">
        /// Applies a shield on this character.
        /// </summary>
        /// <param name="shield">Shield instance to apply</param>
        /// <param name="sourceId">Source that applied the shield</param>
        /// <param name="unregisterTargetableDelegate">Delegate to invoke when a targetable is unregistered</param>
        public void StartShield(ShieldEffectData shield, ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate)
        {
            CharacterShieldData shieldData = GetCharacterShieldData();
            shieldData.ShieldTimer = 0;
            shieldData.ShieldHp = 0;
            shieldData.ShieldEffectData = shield;
            shieldData.SourceId = sourceId;
            shieldData.UnregisterDelegate = unregisterTargetableDelegate;
            switch (shield.m_OffenseReductionType)
            {
                case OffenseReductionType.DamageAmount:
                    shieldData.ShieldHp = shield.m_OffenseReduction;
                    break;
                case OffenseReductionType.HpPercentage:
                    // HpPercentage uses the reduction value as a fraction of base HP: 0.2 with 500
                    // HP gives 100 shield HP.
                    shieldData.ShieldHp = shield.m_OffenseReduction * this.character.BaseStats.HP;
                    break;
            }
            
            m_shields.Add(shieldData);

            // The cached reduction ratios must be recomputed after every change to the list, or
            // ApplyDamageReduction uses a stale ratio.
            ComputeDamageReductions();

            if (shield.m_Vfx != null)
            {
                shieldData.Vfx.Initialize(shield.m_Vfx);
                character.AttachVfx(shieldData.Vfx, shield.m_VfxAttachmentOffsetFactor);
                shieldData.Vfx.ActivateVFX();
            }
        }

        /// <summary class="cd-public-function">
        /// Stops shields according to given shield data and source id.
        /// </summary>
        /// <param name="shieldData">Shield data to stop</param>
        /// <param name="sourceId">Source id</param>
        public void StopShields(ShieldData shieldData, ushort sourceId)
        {
            for (int shieldIndex = m_shields.Count - 1; shieldIndex >= 0; shieldIndex--)
            {
                CharacterShieldData shield = m_shields[shieldIndex];
                for (int effectIndex = 0; effectIndex < shieldData.m_EffectsData.Count; effectIndex++)
                {
                    ShieldEffectData shieldEffectData = shieldData.m_EffectsData[effectIndex];
                    // A match requires both the same effect data reference and the same source.
                    if (shield.ShieldEffectData == shieldEffectData && shield.SourceId == sourceId)
                    {
                        StopShield(shieldIndex);
                        // Once this shield is stopped, checking the remaining effects against it
                        // is skipped.
                        break;
                    }
                }
            }
        }

        /// <summary class="cd-public-function">
        /// Removes all shields from this character.
        /// </summary>
        public void StopShields()
        {
            int shieldCount = m_shields.Count;
            for (int shieldIndex = shieldCount - 1; shieldIndex >= 0; shieldIndex--)
            {
                StopShield(shieldIndex);
            }
        }

        /// <summary class="cd-public-function">
        /// Removes a given shield from this character.
        /// </summary>
        /// <param name="shieldIndex">Index of the shield to remove</param>
        public void StopShield(int shieldIndex)
        {
            CharacterShieldData shieldData = m_shields[shieldIndex];
            m_shields.RemoveAt(shieldIndex);

            // When a target is unregistered, its AI behavior is restarted, so we don't want this unless the shield that is going to be removed is the last of its kind (a targetable can receive multiple shields from the same shielder at the same time)
            bool unregisterTarget = true;
            for (int shieldListIndex = 0; shieldListIndex < m_shields.Count; shieldListIndex++)
            {
                CharacterShieldData searchedShieldData = m_shields[shieldListIndex];
                if (searchedShieldData.UnregisterDelegate == shieldData.UnregisterDelegate)
                {
                    unregisterTarget = false;
                    break;
                }
            }

            if (unregisterTarget)
            {
                // The delegate is invoked without a null check, so every shield must be started
                // with a delegate.
                shieldData.UnregisterDelegate();
            }

            ComputeDamageReductions();

            if (shieldData.ShieldEffectData.m_Vfx != null)
            {
                // A shield with a vfx stays in the released range until its end vfx completes;
                // RemoveShieldCosmetics then frees it. The shield data must not be reused before
                // then.
                Pool_ActiveToRelease(shieldData);
                shieldData.Vfx.SetCompletionCallback(m_shieldCosmeticDelegate);
                shieldData.Vfx.EndVfx();
            }
            else
            {
                Pool_ActiveToFree(shieldData);
            }
        }
        #endregion

        #region Private
        /// <summary class="cd-private-function">
        /// Callback to remove shield cosmetics after completion of the chained vfx
        /// </summary>
        private void RemoveShieldCosmetics(PoolableChainedComposedVfx completedVfx)
        {
            if (completedVfx == null)
            {
                return;
            }

            // Only the released range is searched, from the free boundary down to the release
            // boundary.
            for (int shieldIndex = PoolFreeIndex - 1; shieldIndex >= PoolReleaseIndex; shieldIndex--)
            {
                CharacterShieldData shieldData = Pool[shieldIndex];
                if(object.ReferenceEquals(shieldData.Vfx, completedVfx))
                {
                    Pool_ReleaseToFree(shieldData);
                    character.DetachVfx(completedVfx);
                    break;
                }
            }
        }

        /// <summary class="cd-private-function">
        /// Computes the reduction ratio.
        /// </summary>
        private void ComputeDamageReductions()
        {
            ComputePhysicalDamageReduction();
            ComputeMagicalDamageReduction();
        }

        /// <summary class="cd-private-function">
        /// Computes the physical reduction ratio.
        /// </summary>
        private void ComputePhysicalDamageReduction()
        {
            ComputeDamageReduction(ActionEffectTypes.Physical, ref m_physicalDamageReduction);
        }

        /// <summary class="cd-private-function">
        /// Computes the magical reduction ratio.
        /// </summary>
        private void ComputeMagicalDamageReduction()
        {
            ComputeDamageReduction(ActionEffectTypes.Magical, ref m_magicalDamageReduction);
        }

        /// <summary class="cd-private-function">
        /// Computes the reduction ratio.
        /// </summary>
        /// <param name="actionEffectType">Concerned action effect type</param>
        /// <param name="damageReduction">Damage reduciton ratio</param>
        private void ComputeDamageReduction(ActionEffectTypes actionEffectType, ref float damageReduction)
        {            
            // float.MaxValue means no ratio, and ApplyDamageReduction skips ratios above 1. The
            // smallest ratio among matching unlimited percentage shields wins, and they do not combine.
            damageReduction = float.MaxValue;

            int shieldCount = m_shields.Count;
            for (int shieldIndex = 0; shieldIndex < shieldCount; shieldIndex++)
            {
                ShieldEffectData shieldEffectData = m_shields[shieldIndex].ShieldEffectData;
                float shieldReductionAmount = shieldEffectData.m_OffenseReduction;
                
                if (!shieldEffectData.m_IsLimited && shieldEffectData.m_OffenseType.Contains(actionEffectType) && 
                    shieldEffectData.m_OffenseReductionType == OffenseReductionType.DamagePercentage &&
                    shieldReductionAmount < damageReduction)
                {
                    damageReduction = shieldReductionAmount;
                }
            }
        }

        /// <summary class="cd-public-function">
        /// Applies the shield's currently active on a given incoming (positive) damage value.
        /// </summary>
        /// <param name="actionEffectType">Type of action to apply the shield on</param>
        /// <param name="damage">The input damage to apply the shield(>= 0f).</param>
        /// <returns>The resulting damage value, after applying the shields (>= 0f).</returns>
        public float ApplyDamageReduction(ActionEffectTypes actionEffectType, float damage)
        {
            // Every type other than Magical uses the physical ratio.
            float shieldAbsorbedDamage = m_physicalDamageReduction;

            if (actionEffectType == ActionEffectTypes.Magical)
            {
                shieldAbsorbedDamage = m_magicalDamageReduction;
            }

            // A ratio of 1 or less multiplies the damage, so 0.3 turns 100 damage into 30. A
            // larger ratio, including the no-shield marker, is ignored.
            if (shieldAbsorbedDamage <= 1f)
            {
                damage *= shieldAbsorbedDamage;
            }

            // First subtract unlimited shields
            int shieldCount = m_shields.Count;
            for (int shieldIndex = shieldCount - 1; shieldIndex >= 0; shieldIndex--)
            {
                CharacterShieldData shieldData = m_shields[shieldIndex];
                if (!shieldData.ShieldEffectData.m_IsLimited && 
                    shieldData.ShieldEffectData.m_OffenseReductionType != OffenseReductionType.DamagePercentage &&
                    shieldData.ShieldEffectData.m_OffenseType.Contains(actionEffectType))
                {
                    // Unlimited shields subtract their HP on every hit and are never depleted, so
                    // they act as flat armor. DamagePercentage shields are left out here because
                    // the ratio above already handles them.
                    shieldAbsorbedDamage = Mathf.Min(damage, shieldData.ShieldHp);
                    damage -= shieldAbsorbedDamage;
                }
            }
            
            // Then the limited shields
            for (int shieldIndex = shieldCount - 1; shieldIndex >= 0; shieldIndex--)
            {
                CharacterShieldData shieldData = m_shields[shieldIndex];
                if (shieldData.ShieldEffectData.m_IsLimited && shieldData.ShieldEffectData.m_OffenseType.Contains(actionEffectType))
                {
                    shieldAbsorbedDamage = Mathf.Min(damage, shieldData.ShieldHp);
                    damage -= shieldAbsorbedDamage;
                    // Limited shields absorb damage newest first, and each one's HP drops until
                    // ManualUpdate removes it at zero.
                    shieldData.ShieldHp -= shieldAbsorbedDamage;
                }
            }

            // The floor at 0 guards against a negative ratio.
            return Mathf.Max(0f, damage);
        }

        #endregion
    }
}
