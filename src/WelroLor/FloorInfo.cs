/*
 * Serializable containers for per-floor data: landmark lists grouped by preset name, spawner lists
 * grouped by room index, and the FloorInfo asset that holds rooms and landmarks. Lists are created
 * on first add, and read methods return empty containers for unknown keys rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	[System.Serializable]
	public class FloorLandmarkInfo : SerializableDictionary<string, LandmarkInfoList>
	{
		/// <summary>
		/// The first landmark added for a preset name creates that name's list.
		/// </summary>
		public void AddLandmark(string presetName, LandmarkInfo info)
		{
			LandmarkInfoList list;
			if (!TryGetValue(presetName, out list))
			{
				list = new LandmarkInfoList();
				Add(presetName, list);
			}

			list.Add(info);
		}

		/// <summary>
		/// Does nothing when the preset name is unknown, and leaves an empty list stored after its
		/// last landmark is removed.
		/// </summary>
		public void RemoveLandmark(string presetName, LandmarkInfo info)
		{
			LandmarkInfoList list;
			if (TryGetValue(presetName, out list))
			{
				list.Remove(info);
			}
		}

		/// <summary>
		/// Returns a new array copy, so changing it does not change the stored list; an unknown
		/// name or a stored null list gives an empty array.
		/// </summary>
		public LandmarkInfo[] GetLandmarks(string presetName)
		{
			LandmarkInfoList list;
			if (!TryGetValue(presetName, out list) || list == null)
				list = new LandmarkInfoList();

			return list.ToArray();
		}

	}

	[System.Serializable]
	public sealed class FloorSpawnersInfo
	{
		[System.Serializable]
		public sealed class SpawnerList : System.Collections.Generic.IEnumerable<SpawnerInfo>
		{
			[SerializeField]
			private List<SpawnerInfo> m_spawners;

			public SpawnerInfo this[int index] {
				get {
					return m_spawners[index];
				}
				set {
					m_spawners[index] = value;
				}
			}

			public int Count {
				get {
					return m_spawners.Count;
				}
			}

			public SpawnerList() {
				m_spawners = new List<SpawnerInfo>();
			}

			public void Add(SpawnerInfo info) {
				m_spawners.Add(info);
			}

			public void AddRange(System.Collections.Generic.IEnumerable<SpawnerInfo> infos) {
				m_spawners.AddRange(infos);
			}

			public System.Collections.Generic.IEnumerator<SpawnerInfo> GetEnumerator() {
				return m_spawners.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return m_spawners.GetEnumerator();
			}
		}

		[System.Serializable]
		private sealed class SpawnerDictionary : SerializableDictionary<int, SpawnerList> { }

		[SerializeField]
		private SpawnerDictionary m_spawners = new SpawnerDictionary();

		/// <summary>
		/// The first spawner added to a room creates and stores that room's list.
		/// </summary>
		public void AddSpawner(int roomIndex, SpawnerInfo info)
		{
			SpawnerList list = null;
			if (!m_spawners.TryGetValue(roomIndex, out list))
			{
				list = new SpawnerList();
				m_spawners[roomIndex] = list;
			}
			list.Add(info);
		}

		/// <summary>
		/// Gives 0 for a room that has no entry.
		/// </summary>
		public int GetSpawnerCount(int roomIndex)
		{
			SpawnerList list = null;
			int count = 0;
			if (m_spawners.TryGetValue(roomIndex, out list))
			{
				count = list.Count;
			}
			return(count);
		}

		public int GetSpawnerCount()
		{
			int count = 0;
			foreach(KeyValuePair<int, SpawnerList> pair in m_spawners)
			{
				count += pair.Value.Count;
			}
			return(count);
		}

		/// <summary>
		/// For an unknown room this returns a fresh list that is not stored, so adding to it does
		/// not change the floor.
		/// </summary>
		public SpawnerList GetRoomSpawners(int roomIndex)
		{
			SpawnerList list = null;
			if (!m_spawners.TryGetValue(roomIndex, out list))
			{
				list = new SpawnerList();
			}
			return list;
		}

		/// <summary>
		/// Flattens every room into one new list, in the dictionary's enumeration order.
		/// </summary>
		public List<SpawnerInfo> GetAllSpawners()
		{
			List<SpawnerInfo> list = new List<SpawnerInfo>();
			foreach (KeyValuePair<int, SpawnerList> pair in m_spawners)
			{
				list.AddRange(pair.Value);
			}
			return(list);
		}

		public bool ContainsSpawnerInRoom(int roomIndex)
		{
			return m_spawners.ContainsKey(roomIndex);
		}

		public List<int> GetRoomIndexes()
		{
			return new List<int>(m_spawners.Keys);
		}

		/// <summary>
		/// Passes this floor's index on to each spawner together with the shared count.
		/// </summary>
		public void IncreaseDropSourceCount(ref DropSourceCount dropSourceCount, int floorIndex, PresetInfo preset)
		{
			List<SpawnerInfo> spawners = GetAllSpawners();
			foreach (SpawnerInfo spawner in spawners)
			{
				spawner.IncreaseDropSourceCount(ref dropSourceCount, floorIndex, preset);
			}
		}

		/// <summary>
		/// Adds into the caller's dictionary rather than making a new one, so totals accumulate
		/// across floors.
		/// </summary>
		public void ComputeGameElementCount(System.Collections.Generic.IDictionary<GameplayElementType, uint> counts) {
			foreach (KeyValuePair<int, SpawnerList> pair in m_spawners) {
				foreach (SpawnerInfo spawner in pair.Value) {
					spawner.ComputeGameElementCount(counts);
				}
			}
		}
	}

	[System.Serializable]
	public class LandmarkInfo
	{
		public Vector3 Position;
		public Quaternion Rotation;
		public int PresetElementIndex;
		public Vector3 Scale;

		/// <summary>
		/// Without this, Scale would be the zero vector that Vector3 defaults to.
		/// </summary>
		public LandmarkInfo()
		{
			Scale = Vector3.one;
		}
	}

	[System.Serializable]
	public class LandmarkInfoList : System.Collections.Generic.IEnumerable<LandmarkInfo>
	{
		[SerializeField]
		private List<LandmarkInfo> m_landmarks = new List<LandmarkInfo>();

		public int Count
		{
			get { return m_landmarks.Count; }
		}

		public LandmarkInfo this[int index]
		{
			get
			{
				return m_landmarks[index];
			}
			set
			{
				m_landmarks[index] = value;
			}
		}

		public void Add(LandmarkInfo info)
		{
			m_landmarks.Add(info);
		}

		/// <summary>
		/// LandmarkInfo does not override Equals, so this removes the first entry that is the same
		/// instance.
		/// </summary>
		public void Remove(LandmarkInfo info)
		{
			m_landmarks.Remove(info);
		}

		public System.Collections.Generic.IEnumerator<LandmarkInfo> GetEnumerator()
		{
			return m_landmarks.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_landmarks.GetEnumerator();
		}

		public LandmarkInfo[] ToArray()
		{
			return m_landmarks.ToArray();
		}
	}

	public class FloorInfo : MightyScriptableObject
	{
		public Rect BoundingBox;
		public List<RoomInFloorInfo> Rooms;
		public FloorLandmarkInfo Landmarks;

		public FloorInfo()
		{
			BoundingBox = new Rect();
			Rooms = new List<RoomInFloorInfo>();
			Landmarks = new FloorLandmarkInfo();
		}

		/// <summary>
		/// Looks up by preset.Name and returns the stored list itself, so edits to it persist; an
		/// unknown name gets a new list that is not stored.
		/// </summary>
		public LandmarkInfoList GetLandmarks(PresetInfo preset)
		{
			LandmarkInfoList list;
			if (!Landmarks.TryGetValue(preset.Name, out list))
			{
				list = new LandmarkInfoList();
			}
			return list;
		}
	}
}
