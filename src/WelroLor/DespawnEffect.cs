/*
 * Effect asset with no settings of its own that builds a DespawnEffectLogic.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public class DespawnEffect : ActionEffect
    {
        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new DespawnEffectLogic(this);
        }
    }
}
