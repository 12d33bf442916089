/*
 * Bundles an upgrade's resource cost, a ushort upgrade level, a byte rank level and a UnityAction.
 */
using System;
using UnityEngine.Events;

namespace WelroLor
{
	public struct GearUpgradeCostAndResult
	{
		public MightyResourcesPack Cost;
		public ushort UpgradeLevel;
		public byte RankLevel;
		public UnityAction Action;
	}
}
