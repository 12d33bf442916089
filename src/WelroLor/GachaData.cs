/*
 * Asset holding the drop definitions a gacha rolls from, plus gear.
 */
using UnityEngine;

namespace WelroLor
{
	[System.Serializable]
	public class GachaData : MightyScriptableObject
	{
		public MightyDropDefinition[] DropDefinitions;
		public Gear[] BestGearDrops;
	}
}
