using System;

namespace WelroLor
{
	/// <summary>
	/// The gear equipped in a slot of the online profile's current equipment preset, stored as the
	/// gear's shareable text (Gear.GearToUrl); an empty slot is an empty string.
	/// </summary>
	public sealed class EquipedGearAccessor : Accessor<GearSlot, Gear>
	{
		public static string PropertyName(GearElement preset, GearSlot slot)
		{
			return preset + "_Gear_" + slot;
		}

		public override Gear this[GearSlot index]
		{
			get
			{
				string encoded = Owner[GetPropertyName(index)] as string;
				return string.IsNullOrEmpty(encoded) ? null : Gear.UrlToGear(encoded);
			}
			set { Owner[GetPropertyName(index)] = (value == null) ? string.Empty : Gear.GearToUrl(value); }
		}

		public override string GetPropertyName(GearSlot index)
		{
			return PropertyName(Owner.EquipmentPreset, index);
		}
	}

	/// <summary>
	/// A material type's counts per element, as the text "[n0,n1,...]".
	/// </summary>
	public sealed class MaterialsAccessor : Accessor<MaterialType, string>
	{
		public static string PropertyName(MaterialType index)
		{
			return "Material_" + index;
		}

		public override string GetPropertyName(MaterialType index)
		{
			return PropertyName(index);
		}
	}

	/// <summary>
	/// A stat of the online profile's current equipment preset (summed over its equipped gear).
	/// </summary>
	public sealed class GameStatsAccessor : Accessor<GameStats, float>
	{
		public static string PropertyName(GearElement preset, GameStats stat)
		{
			return preset + "_" + stat;
		}

		public override string GetPropertyName(GameStats index)
		{
			return PropertyName(Owner.EquipmentPreset, index);
		}
	}
}
