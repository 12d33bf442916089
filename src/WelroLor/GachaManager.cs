/*
 * Opens a gacha purchase: loads the given drop definitions, generates drops and fills a fresh
 * reward pack with them. The pack is seeded, tagged with tracking info, added to the player
 * profile and saved right away. Only then is the shop hidden and the drop opening started. Awake
 * must initialize the drop manager before OpenGacha is called.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	[System.Serializable]
	public class GachaManager : MonoBehaviour
	{
		#region Editor Variables
		[SerializeField]
		[Header("RewardSource")]
		private RewardSource m_rewardSource;
		#endregion

		private GachaDropManager m_dropManager = new GachaDropManager();

		private GachaRewardPack m_rewardPack = new GachaRewardPack();

		void Awake()
		{
			m_dropManager.Initialize();
		}

		public void OpenGacha(GachaData data, GachaType gachaType, string packName, ShopPackCurrency priceCurrency, float priceAmount)
		{

			m_dropManager.LoadDropTables(data.DropDefinitions);
			m_dropManager.GenerateDrops();

			//
			// UNPACKING
			//
			m_rewardPack = new GachaRewardPack();
			m_rewardPack.Clear();
			m_rewardPack.Initialize(m_rewardSource);
			m_rewardPack.RngSeed = MightyGlobals.GenerateRngSeed();

			// Save tracking Info
			ShopPackCurrency trackingCurrency = priceCurrency;
			float trackingAmount = priceAmount;
			// For example, a type X with pack name "starter" gives "X_starter".
			string packId = gachaType.ToString() + "_" + packName;

			m_rewardPack.SaveTrackingInfo(packId, trackingCurrency, trackingAmount);

			m_dropManager.FillRewardPack(m_rewardPack);
			MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			profile.RewardPacks.Add(m_rewardPack);
			profile.IsDirty = true;

			// Saved before the opening starts, so the pack is already stored in the profile.
			SingletonMonoBehaviour<SaveManager>.Instance.Save(profile);

			SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateShopButtonBetterMarker();

			SingletonMonoBehaviour<MightyMenuSystem>.Instance.HideShopUI();
			SingletonMonoBehaviour<MightyDropOpening>.Instance.TryStartDropOpening();
		}
	}
}
