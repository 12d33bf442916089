/*
 * Base type for everything a drop table can give out, and the factory that turns an ID string into
 * a drop. GetDrop tries the ID as gear, then as material, then as a currency ID from
 * s_currencyTypeIds. It returns the first match, or null if none matches. Each subclass reports
 * its DropType. Setting DropRarity combines that type with the rarity into a cached collectible
 * key.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Rendavio;

namespace WelroLor
{
	[Serializable]
	public abstract class Drop
	{
		/// <summary>
		/// Maps currency IDs to currency types. The keys are matched exactly, so case matters.
		/// CurrencyDrop.ToString reads the same map in reverse, which gives one key per type
		/// because no value repeats.
		/// </summary>
		protected static Dictionary<string, MightyCurrencyType> s_currencyTypeIds = new Dictionary<string, MightyCurrencyType>
		{
			{ "SC", MightyCurrencyType.Soft },
			{ "HC", MightyCurrencyType.Hard },
			{ "SH", MightyCurrencyType.Shard },
			{ "XP", MightyCurrencyType.Experience },
			{ "Key_Gacha_HC", MightyCurrencyType.HardGachaKey },
			{ "Key_Gacha_Event", MightyCurrencyType.EventGachaKey },
			{ "Key_Gacha_Guild", MightyCurrencyType.GuildGachaKey },
			{ "Raid_Tickets", MightyCurrencyType.RaidTicket },
		};

		/// <summary>
		/// The rarity of this Drop.
		/// </summary>
		private DropRarity m_dropRarity;
		/// <summary>
		/// The key is rebuilt only when DropRarity is assigned, so GetCollectibleDropKey returns
		/// null until then. Subclass constructors assign it after setting the fields that
		/// GetDropType reads.
		/// </summary>
		public DropRarity DropRarity { get { return m_dropRarity; } set { m_dropRarity = value; m_collectibleDropKey = CreateCollectibleDropKey(GetDropType(), value); } }

		string m_collectibleDropKey;

		public abstract DropType GetDropType();

		/// <summary>
		/// Formats a collectible drop key.
		/// </summary>
		/// <returns>The formatted collectible drop key.</returns>
		/// <param name="dropType">The DropType to format.</param>
		/// <param name="dropRarity">The DropRarity to format.</param>
		public static string CreateCollectibleDropKey(DropType dropType, DropRarity dropRarity)
		{
			// For example, DropType.Gear with DropRarity.Common gives
			// "CollectibleDrop_Gear_Common", since the enum values format as their names.
			return string.Format("CollectibleDrop_{0}_{1}", dropType, dropRarity);
		}

		public string GetCollectibleDropKey()
		{
			return m_collectibleDropKey;
		}

		/// <summary>
		/// The order of the checks decides which kind wins if an ID would match more than one kind.
		/// If the ID matches none, GetCurrencyDrop returns null and so does this method.
		/// </summary>
		public static Drop GetDrop(string id, uint quantity)
		{
			WelroLor.Drop drop = null;

			drop = GetGearDrop(id);
			if (null != drop) { return drop; }	// It's gear drop

			drop = GetMaterialDrop(id, quantity);
			if (null != drop) { return drop; }	// It's material

			drop = GetCurrencyDrop(id, quantity);
			// return here weither it is currency or unknown drop
			return drop;
		}

		public static Drop GetGearDrop(string id)
		{
			GearType gearType;
			int rankMax;
			int affixeMax;
			GearElement gearElement;
			if (!Gear.GetGearDataFromID(id, out gearType, out rankMax, out affixeMax, out gearElement))
			{
				return null;
			}

			// Drops built from an ID always start as Common. The GearDrop constructor throws when
			// the rank after the cast is below 1, so such an ID raises an exception here instead
			// of returning null.
			return new GearDrop(gearType, (byte)rankMax, (byte)affixeMax, gearElement, WelroLor.DropRarity.Common);
		}

		public static Drop GetMaterialDrop(string id, uint quantity)
		{
			MaterialType materialType;
			MaterialElement materialElement;
			if (!GearMaterial.GetMaterialDataFromID(id, out materialType, out materialElement))
			{
				return null;
			}

			return new MaterialDrop(quantity, materialType, materialElement, WelroLor.DropRarity.Common);
		}

		public static Drop GetCurrencyDrop(string id, uint quantity)
		{
			// An unknown ID returns null, so GetDrop can report that no kind matched.
			if (!s_currencyTypeIds.ContainsKey(id))
			{
				return null;
			}

			MightyCurrencyType currencyType = s_currencyTypeIds[id];
			return new CurrencyDrop(quantity, currencyType, DropRarity.Common);
		}
	}
}
