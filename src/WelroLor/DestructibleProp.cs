/*
 * Destructible reward prop: sets the destructible drop source before the base Awake runs, and
 * reports the destructible prop type.
 */
using UnityEngine;

namespace WelroLor
{
    public class DestructibleProp : RewardingProp
    {
        public override void Awake()
        {
			m_dropSourceType = GameplayElementType.Destructible;
            base.Awake();
        }

        public override RewardingPropType GetRewardingPropType()
        {
            return RewardingPropType.Destructible;
        }
    }
}
