namespace WelroLor
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Base class used to add an action on a GameCharacter.
    /// </summary>
    [Serializable]
    public abstract class AffixEffect_ActionOnCharacter : BaseAffixEffect
    {
        [Serializable]
        public struct AffixEffectActionParameters : IActionEffectParameters
        {
            public float PowerRatio;
            public float DurationRatio;
            public float RangeRatio;

            float IActionEffectParameters.PowerRatio
            {
                get { return PowerRatio; }
                set { PowerRatio = value; }
            }

            float IActionEffectParameters.DurationRatio
            {
                get { return DurationRatio; }
                set { DurationRatio = value; }
            }

            float IActionEffectParameters.RangeRatio
            {
                get { return RangeRatio; }
                set { RangeRatio = value; }
            }
        }

        /// <summary>
        /// Action inspector widget
        /// </summary>
        public MightyActionData ActionData = null;

        /// <summary>
        /// Action runtime instance made from the widget
        /// </summary>
        private MightyActionData ActionDataInstance;

        /// <summary>
        /// Action that will be triggered by the effect
        /// </summary>
        private MightyCharacterAction m_action;

        /// <summary>
        /// Parameters of the effectifier on the action
        /// </summary>
        public AffixEffectActionParameters m_affixEffectActionParameters;

        /// <summary>
        /// Part of the player lifecycle
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Create a data instance and modify it before it enters in a new action.

            //  Need to make runtime instance of the scriptable object widget
            ActionDataInstance = UnityEngine.Object.Instantiate(ActionData) as MightyActionData;

            //  Tell the ActionData instance that it is ok to initiate the values shot at it
            ActionDataInstance.m_effect.PowerRatio = m_affixEffectActionParameters.PowerRatio;
            ActionDataInstance.m_effect.RangeRatio = m_affixEffectActionParameters.RangeRatio;
            ActionDataInstance.m_effect.DurationRatio = m_affixEffectActionParameters.DurationRatio;

            //  We create an action from the instance of the action widget
            m_action = new MightyCharacterAction(ActionDataInstance);
        }

        /// <summary>
        /// Part of the player lifecycle
        /// </summary>
        protected void InitializeAndStartAction(GameCharacter actionSource)
        {
            // Order matters: initialize, then start, then force the normalized time to 1 so the
            // action resolves immediately.
            m_action.Initialize(actionSource);

            StartAction(actionSource);

            m_action.OnNormalizedTimeUpdate(1, actionSource);
        }

        /// <summary>
        /// Part of the player lifecycle
        /// </summary>
        protected virtual void StartAction(GameCharacter actionSource)
        {
            bool isActionRejected;
            m_action.StartAction(actionSource, out isActionRejected, false, 1f);
        }

        protected MightyAction ActionRef
        {
            get { return m_action; }
        }

        public override float PowerRatio
        {
            get { return m_affixEffectActionParameters.PowerRatio; }
            set { m_affixEffectActionParameters.PowerRatio = value; }
        }

        public override float DurationRatio
        {
            get { return m_affixEffectActionParameters.DurationRatio; }
            set { m_affixEffectActionParameters.DurationRatio = value; }
        }

        public override float RangeRatio
        {
            get { return m_affixEffectActionParameters.RangeRatio; }
            set { m_affixEffectActionParameters.RangeRatio = value; }
        }
    }
}
