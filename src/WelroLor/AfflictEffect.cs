using UnityEngine;
using System;


namespace WelroLor
{
    /// <summary>
    /// An attack that also applies the affliction described by m_AfflictionData.
    /// </summary>
    [Serializable]
    public sealed class AfflictEffect : AttackEffect
    {
        // Contains all data about the affliction itself
        public AfflictionData m_AfflictionData;

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new AfflictEffectLogic(this);
        }
    }
}
