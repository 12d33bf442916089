/*
 * Extends a reward pack with optional purchase details (type string, price and currency), recorded
 * by SaveTrackingInfo together with a flag that marks them present.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class GachaRewardPack : RewardPack
    {
        [SerializeField] private bool m_hasTrackingInfo;
        [SerializeField] private string m_gachaType;
        [SerializeField] private float m_gachaPrice;
        [SerializeField] private ShopPackCurrency m_gachaCurrency;

        public bool HasTrackingInfo { get { return m_hasTrackingInfo; } }
        public string GachaType { get { return m_gachaType; } }
        public float GachaPrice { get { return m_gachaPrice; } }
        public ShopPackCurrency GachaCurrency { get { return m_gachaCurrency; } }

        public void SaveTrackingInfo(string gachaType, ShopPackCurrency gachaCurrency, float gachaPrice)
        {
            m_hasTrackingInfo = true;
            m_gachaType = gachaType;
            m_gachaPrice = gachaPrice;
            m_gachaCurrency = gachaCurrency;
        }

        public override void Clear()
        {
            base.Clear();

            // Only the flag is reset here, while type, price and currency keep their last values,
            // so HasTrackingInfo alone tells whether they belong to the current contents.
            m_hasTrackingInfo = false;
        }
    }
}
