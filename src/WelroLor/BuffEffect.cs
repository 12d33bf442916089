/*
 * Defines buff data: a per-stat array of values with a relative flag, scaling and text formatting
 * of that array, Vfx settings, and the buff effect asset that holds six stat entries and builds a
 * BuffEffectLogic. Multiplying BuffEffectsData by a float returns a new array with every Value
 * scaled, leaving the original untouched.
 */
using UnityEngine;
using System;


namespace WelroLor
{
    [Serializable]
    public struct BuffEffectsData
    {
        public BuffStatEffectData[] BuffStatEffects;

        /// <summary>
        /// Each entry starts at Value 0, which IsSet treats as unset.
        /// </summary>
        public BuffEffectsData(int nbStats)
        {
            BuffStatEffects = new BuffStatEffectData[nbStats];
            for (int i = BuffStatEffects.Length - 1; i >= 0; i--)
            {
                BuffStatEffects[i] = new BuffStatEffectData();
            }
        }

        public BuffEffectsData(BuffEffectsData source)
        {
            // Clone makes a new array; since the entries are structs, changes to the copy do not
            // reach the source.
            BuffStatEffects = (BuffStatEffectData[])source.BuffStatEffects.Clone();
        }

        public static BuffEffectsData operator *(BuffEffectsData buffEffectsData, float f)
        {
            BuffEffectsData r = new BuffEffectsData(buffEffectsData);
            for (int i = buffEffectsData.BuffStatEffects.Length - 1; i >= 0; i--)
            {
                // E.g. an entry {Value 2, IsRelative true} times 1.5 becomes {Value 3, IsRelative
                // true}.
                r.BuffStatEffects[i] = buffEffectsData.BuffStatEffects[i] * f;
            }
            return r;
        }

        public override bool Equals(object obj)
        {
            BuffEffectsData other = (BuffEffectsData)obj;
            for (int i = 0; i < other.BuffStatEffects.Length; i++)
            {
                if (!other.BuffStatEffects[i].Equals(BuffStatEffects[i]))
                    return false;
            }
            return true;
        }
        public override int GetHashCode()
        {
            return BuffStatEffects.GetHashCode();
        }

        public override string ToString()
        {
            string s = "[";
            // Walks every GameStats value from STR up to COUNT and indexes the array by it, so the
            // array needs at least COUNT entries. Unset stats are skipped, giving e.g. [[STR +5]]
            // for one absolute bonus of 5.
            for (GameStats i = GameStats.STR; (int)i < (int)GameStats.COUNT; ++i)
            {
                BuffStatEffectData buffStatEffectData = BuffStatEffects[(int)i];
                if (buffStatEffectData.IsSet())
                {
                    s += string.Format("[{0} {1}]", i.ToString(), buffStatEffectData.ToString());
                }
            }
            s += "]";
            return s;
        }
    }

    [Serializable]
    public struct BuffStatEffectData
    {
        public float Value;
        public bool IsRelative;

        public BuffStatEffectData(BuffStatEffectData buffStatEffectData)
        {
            this = (BuffStatEffectData)buffStatEffectData.MemberwiseClone();
        }

        public bool IsSet()
        {
            return Value != 0;
        }

        public static BuffStatEffectData operator *(BuffStatEffectData buffStatEffectData, float f)
        {
            return new BuffStatEffectData(buffStatEffectData) { Value = buffStatEffectData.Value * f };
        }

        public override string ToString()
        {
            // Relative values print as a multiplier, others as an addition, with up to two
            // decimals: 1.5 relative gives x1.5 and 3 absolute gives +3.
            return (IsRelative) ? ("x" + Value.ToString("0.##")) : ("+" + Value.ToString("0.##"));
        }
    }

    [Serializable]
	public class BuffVfxData : ActionVfxData
	{
		public Vector3 AttachedSlotRotation = Vector3.zero;
		public Vector3 BBoxOffsetRatio = Vector3.zero;
	}

    [Serializable]
    public class BuffEffect : ActionEffect
    {
        [Mighty.Tools.FormulaVariable("BuffEffect_Duration", "Buff effect duration.")]
        public float m_duration = 1.0f;

        public bool m_unstackable;
        
        public BuffVfxData[] m_buffVfxArray;

        public bool m_isSilent = false;

        /// <summary>
        /// Six unset stat entries by default.
        /// </summary>
        public BuffEffectsData m_buffEffectsData = new BuffEffectsData(6);

        public BuffType m_customBuffType = BuffType.Undefined;

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new BuffEffectLogic(this);
        }
    }
}
