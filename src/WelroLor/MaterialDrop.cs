using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class MaterialDrop : ResourceDrop, IComparable<MaterialDrop>
	{
		public MaterialType MaterialType;
		public MaterialElement MaterialElement;

		/// <summary>
		/// Default ctor of MaterialDrop.
		/// </summary>
		/// <param name="quantity">Quantity.</param>
		/// <param name="materialType">Material type.</param>
		/// <param name="element">Element.</param>
		public MaterialDrop(uint quantity, MaterialType materialType, MaterialElement element, DropRarity dropRarity) : base(quantity)
		{
			// All fields are set before DropRarity, whose setter builds the collectible key.
			MaterialElement = element;
			MaterialType = materialType;
			DropRarity = dropRarity;
		}

		public override string ToString()
		{
			// For example, Ore and Fire give "Materials_Ore_Fire".
			string convertedString = string.Format("Materials_{0}_{1}", MaterialType.ToString(), MaterialElement.ToString());
			return convertedString;
		}

		public override DropType GetDropType()
		{
			return DropType.Material;
		}

		#region IComparable implementation
		/// <summary>
		/// Compare this MaterialDrop to an other.
		/// </summary>
		/// <param name="other">The other MaterialDrop.</param>
		public int CompareTo(MaterialDrop other)
		{
			if (null == other)
			{
				return 1;
			}

			// first compare material type
			if (MaterialType != other.MaterialType)
			{
				// Different types are ordered by rarity, then by type when rarities are equal.
				if (GearMaterial.GetRarity(MaterialType) != GearMaterial.GetRarity(other.MaterialType))
				{
					return (GearMaterial.GetRarity(MaterialType) > GearMaterial.GetRarity(other.MaterialType) ? 1 : -1);
				}
				return MaterialType.CompareTo(other.MaterialType);
			}

			// then compare element
			return other.MaterialElement.ToString().CompareTo(MaterialElement.ToString());
		}
		#endregion
	}
}
