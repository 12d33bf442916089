/*
 * Generic base for afflictions driven by one effect asset of type T. It keeps that asset for
 * subclasses and manages a pooled VFX. StartCosmetics attaches the asset's prefab to the character
 * at the bone chosen by m_AfflictionBone and activates it, and StopCosmetics detaches it, ends it
 * and returns it to the pool. A return-to-pool watcher clears the references, so a later
 * StopCosmetics does nothing.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public abstract class SimpleAffliction<T> : Affliction where T : AfflictionEffectData, new()
    {
        /// <summary>
        /// The integer value of m_AfflictionBone indexes this table, so only the values 0 and 1 are
        /// in range.
        /// </summary>
        private static readonly string[] c_vfxBoneName = new string[]
        {
            "Bip001_Bone_Fx_Top",
            "Bip001_Bone_Fx_Center"
        };

        protected T m_AfflictionEffectData;

        protected VfxComponentBase m_Vfx;
        protected PoolElement m_VfxPoolElement;

        protected SimpleAffliction(AfflictionData afflictionData, T afflictionEffectData) : base(afflictionData)
        {
            m_AfflictionEffectData = afflictionEffectData;
        }

        public override void StartCosmetics(GameCharacter character)
        {
            T afflictionEffectData = m_AfflictionEffectData;

            // With no prefab nothing is attached, m_Vfx stays null and StopCosmetics returns
            // early.
            if (afflictionEffectData.m_VfxPrefab == null)
            {
                return;
            }

            character.AttachVfx<VfxComponentBase>(afflictionEffectData.m_VfxPrefab, c_vfxBoneName[(int)afflictionEffectData.m_AfflictionBone], out m_VfxPoolElement, out m_Vfx);
            // Clears both references whenever the element goes back to the pool.
            m_VfxPoolElement.ReturnToPoolWatcher.Add(NoticeVfxReturnToPool);
            m_Vfx.ActivateVFX();
        }

        public override void StopCosmetics(GameCharacter character)
        {
            if (m_Vfx == null)
            {
                return;
            }

            character.DetachVfx(m_Vfx);
            m_Vfx.EndVfx();
            m_VfxPoolElement.ReturnToPool();
        }

        private void NoticeVfxReturnToPool(PoolElement poolElement)
        {
            m_Vfx = null;
            m_VfxPoolElement = null;
        }
    }
}
