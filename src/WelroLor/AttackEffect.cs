/*
 * Attack effect asset holding damage parameters, cast and hit shake factors, and the hit,
 * critical, deadly and environment VFX and SFX to play. CreateActionEffectLogic builds an
 * AttackEffectLogic from it.
 */
using UnityEngine;
using System;
using Mighty.Tools;

namespace WelroLor
{
    [Serializable]
    public class AttackEffect : ActionEffect
    {
        [Header("Damage parameters")]
        public DamageParametersType m_damageParametersType;
        /// <summary>
        /// Exposed to formulas under the name AfflictEffect_DamageParametersValue.
        /// </summary>
        [FormulaVariable("AfflictEffect_DamageParametersValue", "Dégâts totaux fait par l’affliction.")]
        public float m_damageParametersValue;

        [Tooltip("Shake that starts when the action is started or when the ActivationTimeStamp is triggered")]
        public float m_onCastShakeFactor;

        /// <summary>
        /// Selects whether the cast shake above waits for the ActivationTimeStamp inherited from
        /// ActionEffect.
        /// </summary>
        [Tooltip("The shake will activate depending on the ActivationTimeStamp parameter")]
        public bool m_onCastShakeOnActivation;

        /// <summary>
        /// Separate prefabs for normal, critical, deadly, environment and destructible hits.
        /// </summary>
        [Header("VFX")]
        public GameObject m_hitVFX;
        public GameObject m_criticalVFX;
        public GameObject m_deadlyVFX;
        public GameObject m_environmentHitVFX;
        public GameObject m_destructibleHitVFX;

        [Header("SFX")]
        public SoundData m_hitSFX;
        public SoundData m_criticalSFX;
        public SoundData m_deadlySFX;

        public float m_secondaryStrikeModifier = 1;

        public bool m_canBeEscaped = true;

        [Header("ShakeParameters")]
        [Tooltip("Shake that starts when the target is hit (if set to 0f, no shake is triggered)")]
        public float m_onHitShakeFactor = 1f;

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new AttackEffectLogic(this);
        }
    }
}
