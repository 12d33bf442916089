/*
 * Condition that passes at random. Chance is read from a string parameter as a percentage and
 * compared with a draw from the shared AffixSystem generator.
 */
namespace WelroLor
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Random condition : 'Chance' is the chance to reach this condition (0-100)
    /// </summary>
    public class AffixCondition_Random : BaseAffixCondition
    {
        [Range(0f, 100f)]
        public float Chance;

        public override bool SetParameter(string parameter)
        {
            try
            {
                Chance = float.Parse(parameter);
                return true;
            }
            catch (Exception)
            {
                // On unparsable or null input, Chance keeps its previous value.
                return false;
            }
        }

        public override bool IsReached(IBaseAffixEventReport eventReport)
        {
            // NextDouble falls in [0,1), so the scaled draw falls in [0,100). Chance 25 passes
            // about one time in four, 0 never passes and 100 always passes.
            return Chance > AffixSystem.RNG.NextDouble() * 100;
        }
    }
}
