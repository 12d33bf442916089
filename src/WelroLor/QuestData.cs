/*
 * Holds one quest's settings as a serialized asset: links to dungeon and preset variation data
 * stored as GUID strings, display localization ids, objectives, and a per-difficulty data array
 * indexed by the difficulty enum's integer value. The drop and reward getters fall back to lower
 * difficulties when the requested one has nothing, while metascore and energy cost are read only
 * from the exact difficulty. Before serialization the preset variation's GUID is copied from the
 * loaded object, and Load turns that GUID back into an object through the asset bundle manager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Quest data represents a quest that can be played by the player.
	/// </summary>
	public sealed class QuestData : MightyScriptableObject
	{
		#region Inspector Fields
		[System.NonSerialized]
		public DungeonInfo DungeonInfo = null;

		[SerializeField]
		[LoadOnDemand("DungeonInfo")]
		private string m_dungeonInfoGUID = null;
		
		[System.NonSerialized]
		public PresetVariationInfo PresetVariationInfo = null;

		[SerializeField]
		private string m_presetVariationInfoGUID = null;
		
		public string DungeonInfoGUID { get { return m_dungeonInfoGUID; } set { m_dungeonInfoGUID = value; } }
		public string PresetVariationInfoGUID { get { return m_presetVariationInfoGUID; } set { m_presetVariationInfoGUID = value; } }

		public string NameLocalizationId = "Hollow";

		public string DescriptionLocalizationId = "Dungeon I";

		public List<StoryObjective> DungeonObjectives = new List<StoryObjective>(3);

		public bool EpicBossIntro = false;

		/// <summary>
		/// The getters index this array with the difficulty's integer value, so that value must
		/// stay below the array length, which is 3 by default.
		/// </summary>
		public QuestDifficultyData[] DifficultiesData = new QuestDifficultyData[3];
		#endregion

		#region Data getters
		/// <summary>
		/// Walks down from the requested difficulty to index 0 and returns the first array that is
		/// non-null and non-empty. For example, asking for index 2 when entry 2 has no drops but
		/// entry 1 has some returns entry 1's drops. Returns null if no entry has any. The three
		/// getters below use the same fallback.
		/// </summary>
		public MightyDropDefinition[] GetDropDefinitions(StoryCastleDifficulty storyCastleDifficulty)
		{
			for (int i = (int)storyCastleDifficulty; i >= 0; --i)
			{
				MightyDropDefinition[] dropDefinitions = DifficultiesData[i].DropDefinitions;
				if (dropDefinitions != null && dropDefinitions.Length > 0)
					return dropDefinitions;
			}
			return null;
		}
		/// <summary>
		/// There is no fallback here: the exact difficulty's value is returned, even if it is 0.
		/// </summary>
		public uint GetMetascore(StoryCastleDifficulty storyCastleDifficulty)
		{
			return DifficultiesData[(int)storyCastleDifficulty].Metascore;
		}
		public int GetEnergyCost(StoryCastleDifficulty storyCastleDifficulty)
		{
			return DifficultiesData[(int)storyCastleDifficulty].EnergyCost;
		}
		public string[] GetBestGearDrops(StoryCastleDifficulty storyCastleDifficulty)
		{
			for (int i = (int)storyCastleDifficulty; i >= 0; --i)
			{
				string[] bestGearDrops = DifficultiesData[i].BestGearDrops;
				if (bestGearDrops != null && bestGearDrops.Length > 0)
					return bestGearDrops;
			}
			return null;
		}
		public string[] GetBestMaterialDrops(StoryCastleDifficulty storyCastleDifficulty)
		{
			for (int i = (int)storyCastleDifficulty; i >= 0; --i)
			{
				string[] bestMaterialDrops = DifficultiesData[i].BestMaterialDrops;
				if (bestMaterialDrops != null && bestMaterialDrops.Length > 0)
					return bestMaterialDrops;
			}
			return null;
		}
		public SerializedDrop[] GetObjectiveRewards(StoryCastleDifficulty storyCastleDifficulty)
		{
			for (int i = (int)storyCastleDifficulty; i >= 0; --i)
			{
				SerializedDrop[] objectiveRewards = DifficultiesData[i].ObjectiveRewards;
				if (objectiveRewards != null && objectiveRewards.Length > 0)
					return objectiveRewards;
			}
			return null;
		}
		#endregion

		#region Loading

		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
			// The GUID is overwritten only when a preset variation object is present, so an asset
			// whose object was never loaded keeps its serialized GUID.
			if (PresetVariationInfo != null)
			{
				m_presetVariationInfoGUID = PresetVariationInfo.Guid;
			}
		}

		public void Load()
		{
			base.Load();

			// Turns the serialized GUID back into the object that OnBeforeSerialize reads from,
			// which completes the round trip between the GUID field and the object field.
			PresetVariationInfo = MightyAssetBundleManager.Instance.GetPresetVariation(m_presetVariationInfoGUID);
		}
		
		#endregion
	}
}
