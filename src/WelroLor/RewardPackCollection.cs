/*
 * Serializable list of RewardPack, stored in player profiles under the RewardPacks name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace WelroLor
{
	[Serializable]
	public class RewardPackCollection : List<RewardPack>
	{
	}
}
