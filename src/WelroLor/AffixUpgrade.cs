namespace WelroLor
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// An affix upgrade contains conditions and effects
    /// </summary>
    [Serializable]
    public class AffixUpgrade
    {
        public BaseAffixCondition Condition1;
        public BaseAffixCondition Condition2;

        public BaseAffixEffect Effect;
        public BaseAffixEffect Effect2;

        private List<BaseAffixEffect> m_effectInstances = new List<BaseAffixEffect>();

        /// <summary>
        /// this is part of the equipment lifecycle OnPlugged
        /// Initialize effect instances
        /// </summary>
        public void OnPlugged(HumanGamePlayer player)
        {
            AddEffectInstance(Effect);
            AddEffectInstance(Effect2);

            foreach (var item in m_effectInstances)
            {
                item.Initialize();
            }

            //	initialize conditions for this player
            if (null != Condition1)
                Condition1.Initialize(player);

            if (null != Condition2)
                Condition2.Initialize(player);
        }

        private void AddEffectInstance(BaseAffixEffect effect)
        {
            if (null != effect)
            {
                BaseAffixEffect effectInstance = UnityEngine.Object.Instantiate(effect) as BaseAffixEffect;
                m_effectInstances.Add(effectInstance);
            }
        }

        public bool TryStart(IBaseAffixEventReport report)
        {
            if (CheckConditions(report) == false)
                return false;

            foreach (var effect in m_effectInstances)
            {
                effect.StartAffixEffect(report);
            }

            return true;
        }

        private bool CheckConditions(IBaseAffixEventReport report)
        {
            //report null is valid

            if (null != Condition1 && Condition1.IsReached(report) == false)
                return false;

            if (null != Condition2 && Condition2.IsReached(report) == false)
                return false;

            //both conditions succeeded
            return true;
        }

        public bool CheckIntegrity(AffixDefinition affix, List<string> errors)
        {
            bool hasError = false;

            // Check there's at least one valid effect
            Dictionary<string, BaseAffixEffect> effectsToTest = new Dictionary<string, BaseAffixEffect>();
            // Effect is required; Effect2 alone does not make the upgrade valid.
            if (Effect == null)
            {
                errors.Add("Effect not set on " + affix.Name);
                // Returns true, meaning an error was found, like the final return.
                return true; // Nothing more to do.
            }

            // Fill the EffectsToTest dictionary to check their integrity.
            effectsToTest.Add("Effect", Effect);
            if (Effect2 != null)
            {
                effectsToTest.Add("Effect2", Effect2);
            }

            // Check the integrity of the effect instances.
            foreach (KeyValuePair<string, BaseAffixEffect> pair in effectsToTest)
            {
                BaseAffixEffect effect = pair.Value;

                // See if the effect has a problem.
                string effectError = effect.CheckIntegrity(this); // Verify specific instance data.
                // Effects report a problem as a non-empty string; null or empty means valid.
                if (string.IsNullOrEmpty(effectError) == false)
                {
                    errors.Add(string.Format("Error on {0} : {1}", pair.Key, effectError));
                    hasError = true;
                }
            }

            return hasError;
        }
    }
}
