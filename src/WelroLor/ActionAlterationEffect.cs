/*
 * Holds the serializable settings of an action-time alteration (a factor, a duration, an optional
 * Vfx and two flags) and the effect asset that hands out scaled copies of them.
 * GetAlteredEffectData copies the stored settings and multiplies them by the asset's PowerRatio
 * and DurationRatio. CreateActionEffectLogic builds the ActionAlterationEffectLogic that passes
 * those copies to targets.
 */
using UnityEngine;
using System;


namespace WelroLor
{
    [Serializable]
    public struct ActionAlterationEffectData
    {
        public float ActionTimeFactor;
        public float Duration;
        public PoolableComposedVfx Vfx;
        public bool Infinite;
        public bool IsSilent;

        /// <summary>
        /// Infinite and IsSilent start false here; only the copy constructor or direct field writes
        /// set them.
        /// </summary>
        public ActionAlterationEffectData(float actionTimeFactor, float duration, PoolableComposedVfx vfx)
        {
            ActionTimeFactor = actionTimeFactor;
            Duration = duration;
            Vfx = vfx;
            Infinite = false;
            IsSilent = false;
        }

        public ActionAlterationEffectData(ActionAlterationEffectData data)
        {
            ActionTimeFactor = data.ActionTimeFactor;
            Duration = data.Duration;
            Vfx = data.Vfx;
            Infinite = data.Infinite;
            IsSilent = data.IsSilent;
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so each field hash is weighted before mixing;
            // a null Vfx contributes 0.
            return ActionTimeFactor.GetHashCode()
                    ^ 17 * Duration.GetHashCode()
                    ^ 23 * (Vfx == null ? 0 : Vfx.GetHashCode())
                    ^ 59 * Infinite.GetHashCode()
                    ^ 101 * IsSilent.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            ActionAlterationEffectData data = (ActionAlterationEffectData)obj;
            return data.ActionTimeFactor == ActionTimeFactor
                && data.Duration == Duration
                && data.Vfx == Vfx
                && data.Infinite == Infinite
                && data.IsSilent == IsSilent;
        }
    }

    [Serializable]
    public sealed class ActionAlterationEffect : ActionEffect
    {
        public ActionAlterationEffectData m_ActionAlterationEffectData = new ActionAlterationEffectData(1, 1, null);

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new ActionAlterationEffectLogic(this);
        }

        public ActionAlterationEffectData GetAlteredEffectData()
        {
            ActionAlterationEffectData data = new ActionAlterationEffectData(m_ActionAlterationEffectData);

            // E.g. a stored factor of 0.5 and duration of 3, with PowerRatio 2 and DurationRatio
            // 2, give factor 1 and duration 6; the asset's own data is left as is.
            data.ActionTimeFactor *= this.PowerRatio;
            data.Duration *= this.DurationRatio;
            // A DurationRatio of 0 or less marks the copy infinite, even though its Duration then
            // becomes zero or negative.
            data.Infinite = this.DurationRatio <= 0;
            return data;
        }
    }
}
