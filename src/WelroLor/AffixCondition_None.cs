namespace WelroLor
{
    using UnityEngine;

    /// <summary>
    /// Reports that the conditions is reached everytime : Do not need any condition
    /// </summary>
    public sealed class AffixCondition_None : BaseAffixCondition
    {
        public override bool SetParameter(string parameter)
        {
            return true;
        }

        public override bool IsReached(IBaseAffixEventReport report)
        {
            return true;
        }
    }
}
