/*
 * Serializable MightyScriptableObject carrying a PostGearGenerationProcessParameters value;
 * RewardPack keeps its Guid.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace WelroLor
{
	[Serializable]
	public class RewardSource : MightyScriptableObject
	{
		#region Variables
		[SerializeField]
		public PostGearGenerationProcessParameters m_postGearGenerationProcessParameters;
		#endregion
		public RewardSource()
		{
		}
	}
}
