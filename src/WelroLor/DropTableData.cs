/*
 * Serializable settings for how likely each kind of drop is, per source of the drop.
 * DistributionData chooses a SourcePickingData by source (Enemy, Chest, Destructible or Mimic).
 * That struct sends gear and material to ItemPickingChances, and coins and shards to
 * CurrencyPickingChances. The other currency kinds get zero chance and zero minimum. A drop type
 * that a level does not handle throws an Exception.
 */
using System;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[Serializable]
	public struct ItemDropChances
	{
		public float Gear;
		public float Material;

		/// <summary>
		/// Only Gear and Material have a chance here. Any other type throws.
		/// </summary>
		public float GetDropChances(DropType dropType)
		{
			switch (dropType)
			{
				case DropType.Gear:
					return Gear;
				case DropType.Material:
					return Material;
				default:
					throw new Exception("DropType \"" + dropType.ToString() + "\" is not valid for ItemDropChances.");
			}
		}
	}

	[Serializable]
	public struct CurrencyPickingChances : IPickingChance
	{
		public float CanDropProbability;

		public int MinCoinsDrop;
		public int MinShardsDrop;

		/// <summary>
		/// Coins and Shards share one probability. For example, a CanDropProbability of 0.4 returns
		/// 0.4 for either type.
		/// </summary>
		public float GetDropChance(DropType dropType)
		{
			switch (dropType)
			{
				case DropType.Coins:
					return 1f * CanDropProbability;
				case DropType.Shards:
					return 1f * CanDropProbability;
				default:
					throw new Exception("DropType \"" + dropType.ToString() + "\" is not valid for CoinsPickingChances.");
			}
		}

		public int GetMinDrop(DropType dropType)
		{
			switch (dropType)
			{
				case DropType.Coins:
					return MinCoinsDrop;
				case DropType.Shards:
					return MinShardsDrop;
				default:
					throw new Exception("DropType \"" + dropType.ToString() + "\" is not valid for CoinsPickingChances.");
			}
		}
	}


	[Serializable]
	public struct ItemPickingChances : IPickingChance
	{
		public float CanDropProbability;
		public ItemDropChances DropChances;

		public float GetDropChance(DropType dropType)
		{
			// The chance for the type is scaled by the overall chance. For example, Gear 0.25 with
			// CanDropProbability 0.8 gives 0.2. A type other than Gear or Material throws inside
			// GetDropChances.
			return (DropChances.GetDropChances(dropType) * CanDropProbability);
		}

		public int GetMinDrop(DropType dropType)
		{
			// Items have no minimum amount, whatever the type.
			return 0;
		}
	}

	[Serializable]
	public struct SourcePickingData
	{
		public CurrencyPickingChances CurrencyDrop;
		public ItemPickingChances ItemDrop;

		public float GetDropChance(DropType dropType)
		{
			// Experience, Hard, the three gacha keys and RaidTicket always get 0, so this source
			// never picks them by chance. An unlisted type throws.
			switch (dropType)
			{
				case DropType.Gear:
					return ItemDrop.GetDropChance(dropType);
				case DropType.Material:
					return ItemDrop.GetDropChance(dropType);
				case DropType.Coins:
					return CurrencyDrop.GetDropChance(dropType);
				case DropType.Shards:
					return CurrencyDrop.GetDropChance(dropType);
				case DropType.Experience:
					return 0f;
				case DropType.Hard:
					return 0f;
				case DropType.HardGachaKey:
					return 0f;
				case DropType.EventGachaKey:
					return 0f;
				case DropType.GuildGachaKey:
					return 0f;
				case DropType.RaidTicket:
					return 0f;
				default:
					throw new Exception("DropType \"" + dropType.ToString() + "\" is not valid for SourcePickingData.");
			}
		}

		public int GetMinDrop(DropType dropType)
		{
			// Uses the same routing as GetDropChance: items give 0, coins and shards their
			// configured minimum, and the other currencies 0.
			switch (dropType)
			{
				case DropType.Gear:
				case DropType.Material:
					return ItemDrop.GetMinDrop(dropType);

				case DropType.Coins:
				case DropType.Shards:
					return CurrencyDrop.GetMinDrop(dropType);

				case DropType.Experience:
				case DropType.Hard:
				case DropType.HardGachaKey:
				case DropType.EventGachaKey:
				case DropType.GuildGachaKey:
				case DropType.RaidTicket:
					return 0;

				default:
					throw new Exception("DropType \"" + dropType.ToString() + "\" is not valid for SourcePickingData.");
			}
		}
	}

	[Serializable]
	public struct DistributionData
	{
		public SourcePickingData Enemy;
		public SourcePickingData Chest;
		public SourcePickingData Destructible;
		public SourcePickingData Mimic;

		/// <summary>
		/// SourcePickingData is a struct, so the caller receives a copy. Changing it does not
		/// change this DistributionData.
		/// </summary>
		public SourcePickingData GetSourcePickingData(GameplayElementType dropSourceType)
		{
			switch (dropSourceType)
			{
				case GameplayElementType.Enemy:
					return Enemy;
				case GameplayElementType.Chest:
					return Chest;
				case GameplayElementType.Destructible:
					return Destructible;
				case GameplayElementType.Mimic:
					return Mimic;
				default:
					throw new Exception("DropSourceType \"" + dropSourceType.ToString() + "\" is not valid for DistributionData.");
			}
		}
		
	}
}
