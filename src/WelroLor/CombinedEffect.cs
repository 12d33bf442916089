/*
 * Effect asset that groups several actions and keeps their effects scaled alike. Setting
 * PowerRatio or DurationRatio stores the value and writes it to the effect of every action in
 * m_combinedActions; RangeRatio is not forwarded. CreateActionEffectLogic builds a
 * CombinedEffectLogic.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    [Serializable]
    public class CombinedEffect : ActionEffect
    {
        public List<MightyActionData> m_combinedActions;

        public override float PowerRatio
        {
            get
            {
                // Reads only this asset's stored ratio, not the nested ones.
                return base.PowerRatio;
            }
            set
            {
                base.PowerRatio = value;
                for (int i = m_combinedActions.Count - 1; i >= 0; i--)
                {
                    m_combinedActions[i].m_effect.PowerRatio = value;
                }
            }
        }

        public override float DurationRatio
        {
            get
            {
                return base.DurationRatio;
            }
            set
            {
                base.DurationRatio = value;
                for (int i = m_combinedActions.Count - 1; i >= 0; i--)
                {
                    m_combinedActions[i].m_effect.DurationRatio = value;
                }
            }
        }

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new CombinedEffectLogic(this);
        }
    }
}
