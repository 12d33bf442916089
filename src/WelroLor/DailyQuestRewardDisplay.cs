/*
 * Fills one reward slot from a ProgressionReward. The quantity is written as text, and the icon
 * sprite is taken by reward type from the textures on the MightyMenuSystem singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    public class DailyQuestRewardDisplay : MonoBehaviour
    {
        [SerializeField]
        public Image m_rewardIcon;
        [SerializeField]
        public Text m_rewardQuantity;

        public void SetupFromReward(ProgressionReward reward)
        {
            m_rewardQuantity.text = reward.m_quantity.ToString();

            Sprite rewardTexture = null;
            MightyMenuSystem mightyMenu = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            // Only these four reward types map to a sprite; any other type leaves rewardTexture
            // null, and that null is assigned to the icon.
            switch (reward.m_rewardType)
            {
                case ProgressionReward.RewardType.SoftCurrency:
                    {
                        rewardTexture = mightyMenu.SoftCurrencyTexture;
                    }
                    break;
                case ProgressionReward.RewardType.HardCurrency:
                    {
                        rewardTexture = mightyMenu.HardCurrencyTexture;
                    }
                    break;
                case ProgressionReward.RewardType.Experience:
                    {
                        rewardTexture = mightyMenu.XpTexture;
                    }
                    break;
                case ProgressionReward.RewardType.Energy:
                    {
                        rewardTexture = mightyMenu.EnergyTexture;
                    }
                    break;
            }

            m_rewardIcon.sprite = rewardTexture;
        }
    }
}
