/*
 * Stores spawners per floor, keyed by an integer floor index, and totals gameplay elements over
 * them. Floors are created on demand by AddSpawner or explicitly by AddFloor. Totals are built by
 * zeroing every element type and then letting each floor add its spawners into the same
 * dictionary. The all-floor total is cached in a serialized field that only a null value or force
 * refreshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class DungeonSpawnersInfo {

		[SerializeField]
		private FloorDictionary m_floorsSpawners = new FloorDictionary();

		[SerializeField]
		ElementCounts m_elementCounts;

		/// <summary>
		/// Edits made through AddFloor, RemoveFloor, SetFloor or AddSpawner do not update the
		/// cached counts; pass force as true to rebuild them.
		/// </summary>
		public IDictionary<GameplayElementType, uint> GetGameElementCount(bool force = false) {
			if (m_elementCounts == null || force) {
				m_elementCounts = ComputeGameElementCount();
			}
			return m_elementCounts;
		}

		/// <summary>
		/// Picks one above the highest existing key, and never less than 1, because the running
		/// maximum starts at 0. An empty set gives floor 1; keys {0, 2} give 3; a set holding only
		/// negative keys also gives 1.
		/// </summary>
		public int AddFloor()
		{
			int lastOne = 0;
			foreach(KeyValuePair<int, FloorSpawnersInfo> pair in m_floorsSpawners)
			{
				lastOne = Math.Max(pair.Key, lastOne);
			}
			return AddFloor(lastOne + 1);
		}

		public int AddFloor(int index)
		{
			m_floorsSpawners.Add(index, new FloorSpawnersInfo());
			return(index);
		}

		public void RemoveFloor(int index)
		{
			m_floorsSpawners.Remove(index);
		}

		public void SetFloor(int index, FloorSpawnersInfo info)
		{
			m_floorsSpawners[index] = info;
		}

		public List<int> GetFloorIndexes()
		{
			return new List<int>(m_floorsSpawners.Keys);
		}

		/// <summary>
		/// Creates and stores an empty floor the first time a floor index is seen, so callers do
		/// not have to call AddFloor first.
		/// </summary>
		public void AddSpawner(int floorIndex, int roomIndex, SpawnerInfo spawnerInfo)
		{
			FloorSpawnersInfo floor = null;
			if (!m_floorsSpawners.TryGetValue(floorIndex, out floor)) {
				floor = new FloorSpawnersInfo();
				m_floorsSpawners[floorIndex] = floor;
			}

			floor.AddSpawner(roomIndex, spawnerInfo);
		}

		/// <summary>
		/// Returns null when the floor index has no entry.
		/// </summary>
		public FloorSpawnersInfo GetFloor(int floorIndex)
		{
			FloorSpawnersInfo floor = null;
			m_floorsSpawners.TryGetValue(floorIndex, out floor);
			return floor;
		}

		public bool ContainsFloor(int floorIndex)
		{
			return m_floorsSpawners.ContainsKey(floorIndex);
		}

		public void IncreaseDropSourceCount(ref DropSourceCount dropSourceCount, PresetInfo preset)
		{
			foreach (KeyValuePair<int, FloorSpawnersInfo> floorary in m_floorsSpawners)
			{
				floorary.Value.IncreaseDropSourceCount(ref dropSourceCount, floorary.Key, preset);
			}
		}

		/// <summary>
		/// Every type from Enemy up to, but not including, Count is set to 0 first, so types that
		/// no spawner produces still appear with a zero count.
		/// </summary>
		private ElementCounts ComputeGameElementCount() {
			ElementCounts elementCounts = new ElementCounts();
			for (GameplayElementType type = GameplayElementType.Enemy; type < GameplayElementType.Count; ++type) {
				elementCounts[type] = 0;
			}

			foreach (KeyValuePair<int, FloorSpawnersInfo> floorary in m_floorsSpawners) {
				floorary.Value.ComputeGameElementCount(elementCounts);
			}

			return elementCounts;
		}

		/// <summary>
		/// Unlike GetFloor, this makes no presence check, so floorIndex is expected to be a stored
		/// floor; ContainsFloor can test that first.
		/// </summary>
		public IDictionary<GameplayElementType, uint> ComputeGameElementCount(int floorIndex) {
			ElementCounts elementCounts = new ElementCounts();
			for (GameplayElementType type = GameplayElementType.Enemy; type < GameplayElementType.Count; ++type) {
				elementCounts[type] = 0;
			}

			m_floorsSpawners[floorIndex].ComputeGameElementCount(elementCounts);

			return elementCounts;
		}


		[Serializable]
		private class FloorDictionary : SerializableDictionary<int, FloorSpawnersInfo> { }

		[Serializable]
		private class ElementCounts : SerializableDictionary<GameplayElementType, uint> { }
	}
}
