/*
 * Base asset for action effects: common sound, Vfx, activation timing and cooldown settings, plus
 * power, duration and range ratios that scale an effect at runtime. Each subclass returns its own
 * ActionEffectLogic from CreateActionEffectLogic.
 */
using UnityEngine;
using System;
using Mighty.Tools;


namespace WelroLor
{
    [Serializable]
    public abstract class ActionEffect : ScriptableObject, IActionEffectParameters
    {
        [Header("Common")]
        public SoundData m_effectSound;
        public EffectVfxData m_effectVfx;
        public bool m_hasTimeStampActivation;

        /// <summary>
        /// Unity limits the inspector value to the range 0 to 1.
        /// </summary>
        [Range(0f, 1f)]
        public float m_activationTimeStamp;

        public float m_cooldownDecreasePerEffect;
        public float m_cooldownDecreasePerHit;

        public abstract ActionEffectLogic CreateActionEffectLogic();


        /// <summary>
        /// Being private without SerializeField, these ratios are not serialized by Unity, so each
        /// starts at 1 (no scaling) on a new instance.
        /// </summary>
        private float m_powerRatio = 1f;
        private float m_durationRatio = 1f;
        private float m_rangeRatio = 1f;

        /// <summary>
        /// Virtual so CombinedEffect can forward a new value to its nested effects.
        /// </summary>
        public virtual float PowerRatio
        {
            get
            {
                return m_powerRatio;
            }
            set
            {
                m_powerRatio = value;
            }
        }

        public virtual float DurationRatio
        {
            get
            {
                return m_durationRatio;
            }
            set
            {
                m_durationRatio = value;
            }
        }

        public virtual float RangeRatio
        {
            get
            {
                return m_rangeRatio;
            }
            set
            {
                m_rangeRatio = value;
            }
        }
    }
}
