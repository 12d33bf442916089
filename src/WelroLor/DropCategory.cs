namespace WelroLor
{
	/// <summary>
	/// Keys of DropManager's undistributed drop lists (the same values as DropType.Gear and
	/// DropType.Material).
	/// </summary>
	public enum DropCategory
	{
		ItemsGroupIndex		= (int)DropType.Gear,
		MaterialsGroupIndex	= (int)DropType.Material,
	}
}
