/*
 * Serializable reward made of a type, a float quantity and a material id. GiveReward applies it to
 * the global player profile, then saves the profile locally and requests an online save. Currency
 * and experience quantities go through a uint cast and energy through an int cast. Material
 * rewards go through Drop.GetDrop to find the material cell.
 */
using System;
using Rendavio;
using UnityEngine;
using Object=UnityEngine.Object;

namespace WelroLor{
	
	[Serializable]
	public class ProgressionReward : object
	{
	    public enum RewardType{
	        SoftCurrency = 0,
	        HardCurrency = 1,
	        Experience = 2,
	        Material = 3,
			Energy = 4,
        };
		[SerializeField]
		public ProgressionReward.RewardType m_rewardType;
		[SerializeField]
		public float m_quantity;
        [SerializeField]
        public String m_materialId = string.Empty;

	    public ProgressionReward()
	        : base()
	    {
		}
		
		public bool ValidateReward()
		{
			return true;
		}

		public void GiveReward()
		{
			MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			
			switch (m_rewardType)
			{
				case ProgressionReward.RewardType.SoftCurrency:
					// The uint cast truncates the float: 2.9 gives 2.
					profile.Resources.AddCurrency(MightyCurrencyType.Soft, (uint)m_quantity);
					profile.IsDirty = true;
					break;
				case ProgressionReward.RewardType.HardCurrency:
					profile.Resources.AddCurrency(MightyCurrencyType.Hard, (uint)m_quantity);
					profile.IsDirty = true;
					break;
				case ProgressionReward.RewardType.Experience:
					profile.Experience.RewardExperience((uint)m_quantity);
					profile.IsDirty = true;
					break;
				case ProgressionReward.RewardType.Material:
					GiveMaterial(profile);
					break;
				case ProgressionReward.RewardType.Energy:
					EnergyManager.Instance.RequestGiveEnergy((int)m_quantity);
					break;
				default:
					break;
			}

			// The profile is saved for every reward type, Energy and unknown types included,
			// before the online save is requested.
			SaveManager.Instance.Save(profile);
            OnlineMainProcess.Instance.SaveOnlineProfile(true);
        }

	    private void GiveMaterial(MightyPlayerProfile pp)
	    {
	        // The cast throws if GetDrop returns an object that is not a MaterialDrop.
	        MaterialDrop material = (MaterialDrop)Drop.GetDrop(m_materialId, (uint)m_quantity);
	        int materialType = (int)material.MaterialType;
	        int materialElement = (int)material.MaterialElement;
	        // Materials is indexed by material type first, then element.
	        pp.Resources.Materials[materialType, materialElement] += material.Quantity;
	        pp.IsDirty = true;
	    }
	}
}
