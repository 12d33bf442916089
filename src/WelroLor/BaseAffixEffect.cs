namespace WelroLor
{
    using WelroLor;
    using UnityEngine;

    /// <summary>
    /// Base class of the effects : Effects need to be added to an affix upgrade
    /// </summary>
    public abstract class BaseAffixEffect : ScriptableObject
    {
        /// <summary>
        /// Ratios let generic code scale any effect; effects that do not use a ratio report 0 or 1
        /// and ignore assignments.
        /// </summary>
        public abstract float PowerRatio { get; set; }
        public abstract float DurationRatio { get; set; }
        public abstract float RangeRatio { get; set; }

        public virtual void Initialize()
        {}

        public abstract void StartAffixEffect(IBaseAffixEventReport report);

        /// <summary>
        /// Check if effect is correctly initialized (used to be sure when affix are dynamically created).
        /// </summary>
        public virtual string CheckIntegrity(AffixUpgrade affixUpgrade) { return null; }
    }
}
