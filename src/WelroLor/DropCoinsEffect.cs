/*
 * Effect asset with no settings of its own that builds a DropCoinsEffectLogic.
 */
using UnityEngine;

namespace WelroLor
{
    public class DropCoinsEffect : ActionEffect
    {
        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new DropCoinsEffectLogic(this);
        }
    }
}
