/*
 * Chest reward prop: sets the chest drop source before the base Awake runs, and always reports
 * tracked progression as 1.
 */
using UnityEngine;

namespace WelroLor
{
    public class ChestProp : RewardingProp
    {
        public override void Awake()
        {
			m_dropSourceType = GameplayElementType.Chest;
            base.Awake();
        }
		
		public override float GetTrackedProgression()
		{
			return 1.0f;
		}

        public override RewardingPropType GetRewardingPropType()
        {
            return RewardingPropType.Chest;
        }
    }
}
