namespace WelroLor
{
    using UnityEngine;

    /// <summary>
    /// Base class for all condition : They need to be added to an AffixUpgrade
    /// </summary>
    public abstract class BaseAffixCondition : ScriptableObject
    {
        private HumanGamePlayer m_player;

        protected HumanGamePlayer Player
        {
            get { return m_player; }
        }

        public abstract bool SetParameter(string parameter);

        /// <summary>
        /// Determine if the condition is reached
        /// </summary>
        public abstract bool IsReached(IBaseAffixEventReport report);

        /// <summary>
        /// Inititalize condition : cache information independent from the condition (Ex: player.GetComponentInChildren<MyComp>())
        /// </summary>
        public virtual void Initialize(HumanGamePlayer player)
        {
            // Stored for subclasses; IsReached receives per-event data through the report instead.
            m_player = player;
        }
    }
}
