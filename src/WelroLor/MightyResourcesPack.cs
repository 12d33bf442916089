/*
 * Stores unsigned counts: current currencies indexed by MightyCurrencyType, lifetime totals and
 * purchase counts per currency, and a material grid indexed by material type and element. Packs
 * serve as holdings, costs and rewards. Contains and ComputeDebts compare two packs, AddResources
 * adds one pack into another, and PayCost deducts one while reporting currency spends to
 * MightyTrackingManager. OndeserializeAction rebuilds the counters that older loaded data may
 * lack.
 */
using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class MightyResourcesPack
	{
		public const int MaterialCount = 15;
		public const int MaterialElementCount = 5;

		public const int CurrencyCount = 8;
		
		[SerializeField]
		private uint[] m_currencies = new uint[CurrencyCount];
		[SerializeField]
		private uint[] m_lifeTimeCurrencies = new uint[CurrencyCount];
		[SerializeField]
		private uint[] m_purchaseCurrenciesCounter = new uint[CurrencyCount];

		/// <summary>
		/// Indexed as [material type, element], sized MaterialCount by MaterialElementCount.
		/// </summary>
		[SerializeField]
		private uint[,] m_materials = new uint[MaterialCount, MaterialElementCount];

		public MightyResourcesPack() { }

		public uint[] Currencies { get { return m_currencies; } }

		public uint SoftCurrency { get { return this.Currencies[(int)MightyCurrencyType.Soft]; } }
		public uint HardCurrency { get { return this.Currencies[(int)MightyCurrencyType.Hard]; } }
		public uint ShardCurrency { get { return this.Currencies[(int)MightyCurrencyType.Shard]; } }
		public uint ExperienceCurrency { get { return this.Currencies[(int)MightyCurrencyType.Experience]; } }

		public uint[,] Materials { get { return m_materials; } }

		/// <summary>
		/// Null or empty lifetime and purchase arrays are recreated zeroed, and existing ones are
		/// kept, so adding and spending can index them.
		/// </summary>
		public void OndeserializeAction()
		{
			if (m_lifeTimeCurrencies == null || m_lifeTimeCurrencies.Length == 0)
			{
				m_lifeTimeCurrencies = new uint[CurrencyCount];
			}
			if (m_purchaseCurrenciesCounter == null || m_purchaseCurrenciesCounter.Length == 0)
			{
				m_purchaseCurrenciesCounter = new uint[CurrencyCount];
			}
		}

		/// <summary>
		/// Clears current currencies and materials only; lifetime totals and purchase counters keep
		/// their values.
		/// </summary>
		public void Reset()
		{
			for (int i = CurrencyCount - 1; i >= 0; --i)
			{
				m_currencies[i] = 0;
			}
			for (int i = 0; i < MaterialElementCount; ++i)
			{
				for (int j = 0; j < MaterialCount; ++j)
				{
					m_materials[j, i] = 0;
				}
			}
		}

		/// <summary>
		/// True when every entry of the argument is at most the matching entry here. For example, a
		/// cost of 30 Soft against 30 held passes, and 31 does not.
		/// </summary>
		public bool Contains(MightyResourcesPack resources)
		{
			for (int i = 0; i < CurrencyCount; ++i)
			{
				if (resources.Currencies[i] > this.Currencies[i])
				{
					return false;
				}
			}
			for (int i = 0; i < MaterialCount; ++i)
			{
				for (int j = 0; j < MaterialElementCount; ++j)
				{
					if (resources.Materials[i, j] > this.Materials[i, j])
					{
						return false;
					}
				}
			}
			return true;
		}


		/// <summary>
		/// Currencies go through AddCurrency so lifetime totals grow too; materials have no
		/// lifetime record.
		/// </summary>
		public void AddResources(MightyResourcesPack pack)
		{
			for (int i = 0; i < CurrencyCount; ++i)
			{
				this.AddCurrency(i, pack.Currencies[i]);
			}

			for (int i = 0; i < MaterialCount; ++i)
			{
				for (int j = 0; j < MaterialElementCount; ++j)
				{
					m_materials[i, j] += pack.Materials[i, j];
				}
			}
		}

		public void AddCurrency(int currencyType, uint quantity)
		{
			m_currencies[currencyType] += quantity;
			m_lifeTimeCurrencies[currencyType] += quantity;
		}

		public void AddCurrency(MightyCurrencyType currencyType, uint quantity)
		{
			this.AddCurrency((int)currencyType, quantity);
		}

		/// <summary>
		/// Writes cost minus resources only where the result is positive and leaves other debt
		/// entries untouched, so debts should start zeroed. For example, a cost of 50 against 30
		/// held writes 20, while a cost of 20 against 30 writes nothing.
		/// </summary>
		public static void ComputeDebts(
			MightyResourcesPack resources,
			MightyResourcesPack cost,
			ref MightyResourcesPack debts
		)
		{
			for (int i = 0; i < CurrencyCount; ++i)
			{
				int debtDiff = (int)cost.Currencies[i] - (int)resources.Currencies[i];
				if (debtDiff > 0)
				{
					debts.Currencies[i] = (uint)debtDiff;
				}
			}
			for (int i = 0; i < MaterialCount; ++i)
			{
				for (int j = 0; j < MaterialElementCount; ++j)
				{
					int debtDiff = (int)cost.Materials[i, j] - (int)resources.Materials[i, j];
					if (debtDiff > 0)
					{
						debts.Materials[i, j] = (uint)debtDiff;
					}
				}
			}
		}

		/// <summary>
		/// Clones the arrays so later changes here leave the default pack intact. Lifetime and
		/// purchase counters are not copied.
		/// </summary>
		public void SetupFromDefault(MightyResourcesPack defaultResourcePack)
		{
			m_currencies = defaultResourcePack.Currencies.Clone() as uint[];
			m_materials = defaultResourcePack.Materials.Clone() as uint[,];
		}

		private bool HasEnoughCurrency(int currencyType, uint quantity)
		{
			return m_currencies[currencyType] >= quantity;
		}

		public bool HasEnoughCurrency(MightyCurrencyType currencyType, uint quantity)
		{
			return this.HasEnoughCurrency((int)currencyType, quantity);
		}

		/// <summary>
		/// On success the purchase counter rises by one per call, not by quantity. That count goes
		/// into the tracking event along with the currency's enum name, the player's level and the
		/// current energy. On a shortfall nothing changes and no event is sent.
		/// </summary>
		private bool SpendCurrency(int currencyType, uint quantity, string itemId, string shopId, uint itemQuantity = 1, string promotionType = "null", int itemLevel = 0, string itemName = "null", string itemType = "null")
		{
			if (!this.HasEnoughCurrency(currencyType, quantity))
			{
				return false;
			}

			m_currencies[currencyType] -= quantity;
			m_purchaseCurrenciesCounter[currencyType]++;

			string currencyName = Enum.GetName(typeof(MightyCurrencyType), currencyType);

			var profile = MightyGlobalData.Instance.PlayerProfile;
			uint itemCurrencyCounter = m_purchaseCurrenciesCounter[currencyType];
			int playerEnergy = EnergyManager.Instance.CurrentEnergy;

			MightyTrackingManager.SecondaryStoreEvent(itemId, (int)itemQuantity, promotionType, currencyName, quantity, profile.Experience.CurrentLevel, itemCurrencyCounter, shopId, itemLevel, itemName, itemType, playerEnergy);

			return true;
		}
		
		/// <summary>
		/// Currencies are checked and spent one type at a time, so an exception for a later type
		/// leaves earlier deductions in place; Contains checks everything beforehand. Every
		/// currency type reaches SpendCurrency, including those that cost 0, and each such call
		/// raises its purchase counter and sends an event.
		/// </summary>
		public void PayCost(MightyResourcesPack cost, string itemId, string shopId, string promotionType, MightyTrackingManager.GearTrackingData gearData)
		{
			for (int currencyType = 0; currencyType < CurrencyCount; ++currencyType)
			{
				uint quantity = cost.Currencies[currencyType];

				if (!HasEnoughCurrency(currencyType, quantity))
				{
					throw new Exception("Could not afford cost : " + ((MightyCurrencyType)currencyType).ToString() + " x" + quantity.ToString());
				}

				SpendCurrency(currencyType, quantity, itemId, shopId, 1, promotionType, gearData.iLvl, gearData.Name, gearData.Slot);
			}
			for (int materialType = 0; materialType < MaterialCount; ++materialType)
			{
				for (int elemType = 0; elemType < MaterialElementCount; ++elemType)
				{
					uint quantity = cost.Materials[materialType, elemType];
					if (quantity > m_materials[materialType, elemType])
					{
						throw new Exception("Could not afford cost : " + ((MaterialType)materialType).ToString() + " (" + ((MaterialElement)elemType).ToString() + ") x" + quantity.ToString());
					}

					m_materials[materialType, elemType] -= quantity;
				}
			}
		}

		public bool SpendCurrency(MightyCurrencyType ct, uint quantity, string itemId, string shopId, uint itemQuantity, string promotionType, MightyTrackingManager.GearTrackingData gearData)
		{
			return this.SpendCurrency((int)ct, quantity, itemId, shopId, itemQuantity, promotionType, gearData.iLvl, gearData.Name, gearData.Slot);
		}

		/// <summary>
		/// Without gear data, the tracking fields are sent as the text null with level 0.
		/// </summary>
		public bool SpendCurrency(MightyCurrencyType ct, uint quantity, string itemId, string shopId, uint itemQuantity = 1, string promotionType = "null")
		{
			return this.SpendCurrency((int)ct, quantity, itemId, shopId, itemQuantity, promotionType, 0, "null", "null");
		}

		/// <summary>
		/// Lists only nonzero entries, one per line, under Currencies and Materials headings.
		/// </summary>
		public override string ToString()
		{
			string str = string.Empty;
			str += "Currencies:\n";
			for (int currencyType = 0; currencyType < CurrencyCount; ++currencyType)
			{
				uint quantity = this.Currencies[currencyType];
				if (quantity > 0)
				{
					str += ((MightyCurrencyType)currencyType).ToString() + " x" + quantity.ToString() + "\n";
				}
			}

			str += "Materials:\n";
			for (int materialType = 0; materialType < MaterialCount; ++materialType)
			{
				for (int elemType = 0; elemType < MaterialElementCount; ++elemType)
				{
					uint quantity = m_materials[materialType, elemType];
					if (quantity > 0)
					{
						str += ((MaterialType)materialType).ToString() + "(" + ((MaterialElement)elemType).ToString() + ")" + " x" + quantity.ToString() + "\n";
					}
				}
			}

			return str;
		}
	}
}
