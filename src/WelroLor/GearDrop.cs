/*
 * A gear drop described by type, maximum rank, maximum affix level and element. It formats as a
 * gear ID string and reports DropType.Gear. CompareTo orders gear drops for ranking: Neutral
 * element first, then rank, then affix level, then type name. The explicit IAffixMatchComparable
 * members expose the affix level and the slot derived from the gear type.
 */
using System;
using UnityEngine;
using WelroLor;

namespace WelroLor
{
	[Serializable]
	public class GearDrop : Drop, IComparable<GearDrop>, IAffixMatchComparable
	{
		/// <summary>
		/// The gear type.
		/// </summary>
		public GearType GearType = GearType.Chest;
		public byte RankLevelMax = 1;
		public byte AffixLevelMax = 0;
		public GearElement Element;

		/// <summary>
		/// A rank below 1 throws before any field is set. DropRarity is assigned last, and its
		/// setter builds the collectible key.
		/// </summary>
		public GearDrop(GearType gearType, byte rankLevelMax, byte affixLevelMax, GearElement element, DropRarity dropRarity)
		{
			if (rankLevelMax < 1)
			{
				throw new ArgumentOutOfRangeException("rankLevelMax must be >= 1");
			}

			GearType = gearType;
			RankLevelMax = rankLevelMax;
			AffixLevelMax = affixLevelMax;
			Element = element;
			DropRarity = dropRarity;
		}

		#region IAffixMatchComparable implementation

		byte IAffixMatchComparable.AffixLevelMax
		{
			get { return AffixLevelMax; }
		}

		GearSlot IAffixMatchComparable.GearSlot
		{
			// The slot is looked up from GearType each time it is read, not stored.
			get { return GearSystemData.GetSlotFromGearType(GearType); }
		}

		#endregion

		public override string ToString()
		{
			// For example, Helmet, rank 3, affix 2, Fire gives "Gear_Helmet_SR_3_QU_2_Fire".
			string convertedString = string.Format("Gear_{0}_SR_{1}_QU_{2}_{3}",
				GearType.ToString(),
				RankLevelMax,
				AffixLevelMax,
				Element.ToString()
			);

			return convertedString;
		}

		public override DropType GetDropType()
		{
			return DropType.Gear;
		}

		#region IComparable implementation
		/// <summary>
		/// Compare this GearDrop to an other.
		/// </summary>
		/// <param name="other">The other GearDrop.</param>
		public int CompareTo(GearDrop other)
		{
			// Any drop is greater than null.
			if (null == other)
			{
				return 1;
			}

			// first compare element, Neutral is the higher
			if (Element != other.Element)
			{
				// Neutral ranks above every other element. Two different non-Neutral elements
				// count as equal here and fall through to the rank check.
				if (Element == GearElement.Neutral || other.Element == GearElement.Neutral)
				{
					return (Element == GearElement.Neutral ? 1 : -1);
				}
			}

			// then compare rank max
			if (RankLevelMax != other.RankLevelMax)
			{
				// A higher maximum rank is greater, whatever the affix level.
				return (RankLevelMax > other.RankLevelMax ? 1 : -1);
			}

			// then compare affixe max
			if (AffixLevelMax != other.AffixLevelMax)
			{
				return (AffixLevelMax > other.AffixLevelMax ? 1 : -1);
			}

			// finaly compare gear type
			return other.GearType.ToString().CompareTo(GearType.ToString());
		}
		#endregion
	}
}
