/*
 * Serializable dungeon data holding floors, landmarks, event triggers, spawner data and
 * precomputed pool sizes. Element counts and drop-source counts are handed to SpawnersNEW, and
 * landmark lookups go to the FloorInfo at a floor index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public sealed class DungeonInfo : MightyScriptableObject, ISerializationCallbackReceiver
	{
		[SerializeField]
		private uint m_EnemyCount;

		public List<FloorInfo> Floors;

		public List<LandmarkInfo> Landmarks;

		public DungeonGameEventTriggerDictionary GameEventTriggers;

		public DungeonSpawnersInfo SpawnersNEW;


		public DungeonPoolsInfo PrecomputedPoolInfo;

		/// <summary>
		/// Returns the serialized value as stored; it is not computed from the spawner data.
		/// </summary>
		public uint EnemyCount {
			get {
				return m_EnemyCount;
			}
		}

		public IDictionary<GameplayElementType , uint> GameplayElementsCount {
			get {
				return SpawnersNEW.GetGameElementCount();
			}
		}

		public DungeonInfo()
		{
			Floors = new List<FloorInfo>();
			Landmarks = new List<LandmarkInfo>();
			SpawnersNEW = new DungeonSpawnersInfo();
			GameEventTriggers = new DungeonGameEventTriggerDictionary();
		}
		public void GetDropSourceCount(ref DropSourceCount dropSourceCount)
		{
			// Takes the preset from the level that is running, so MightyBaseGame.Instance and its
			// CurrentLevel must already exist.
			SpawnersNEW.IncreaseDropSourceCount(ref dropSourceCount, MightyBaseGame.Instance.CurrentLevel.Preset);
		}

		public IDictionary<GameplayElementType, uint> GetElementCount(int floorIndex)
		{
			return SpawnersNEW.ComputeGameElementCount(floorIndex);
		}

		public LandmarkInfoList GetLandmarks(PresetInfo preset, int floorIndex)
		{
			// Floors is indexed directly, so floorIndex must lie in 0..Floors.Count-1 or the List
			// indexer throws.
			return Floors[floorIndex].GetLandmarks(preset);
		}
	}
}
