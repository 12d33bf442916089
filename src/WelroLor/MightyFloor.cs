/*
 * Builds one floor from a FloorInfo by creating a child GameObject with a MightyRoom for each
 * room, then chaining the rooms so each one after the first is rotated and moved until its
 * entrance meets the previous room's exit. Reset and InsertRoom both end in UpdateRoomChain.
 * UpdateRoomChain lays out the rooms in list order, recomputes the floor's XZ bounds, can
 * deactivate tall deep environment elements through HideEnvironmentsImp, and enables shadows.
 * AutoHideElements and MaxElementHeight must be set before Reset to take effect. The exit and
 * boss-intro trigger methods add colliders to the last room once the chain is built.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
	public class MightyFloor : MonoBehaviour
	{
		#region private types
		public delegate void HideCallback(GameObject go);

		/// <summary>
		/// Finds environment elements in a room that are tall enough to block the view, testing
		/// their XZ footprint against part of the room's world-space footprint.
		/// </summary>
		public static class HideEnvironmentsImp
		{
			/// <summary>
			/// Transforms the two bottom corners of the room's local bounds to world space and
			/// reorders them into min and max, so the rectangle is correct whatever the room's
			/// rotation. Only the triangle top-left, top-right, bottom-right is tested, which is
			/// the half of the footprint on the high-X, high-Z side of the diagonal from (minX,
			/// maxZ) to (maxX, minZ).
			/// </summary>
			public static void HidePotentialOccludersInRoom(MightyRoom room, float maxHeight, HideCallback	callback)
			{
				var min	= room.transform.localToWorldMatrix.MultiplyPoint(
					new Vector3(room.LocalBounds.min.x, 0f, room.LocalBounds.min.z));
				// compute corners
				var max	= room.transform.localToWorldMatrix.MultiplyPoint(
					new Vector3(room.LocalBounds.max.x, 0f, room.LocalBounds.max.z));

				var minX = Mathf.Min(min.x, max.x);
				var maxX = Mathf.Max(min.x, max.x);
				var minZ = Mathf.Min(min.z, max.z);
				var maxZ = Mathf.Max(min.z, max.z);
				// The Vector3 converts implicitly to Vector2 and drops its zero z, so x holds
				// world X and y holds world Z.
				Vector2 quadBottomRight	= new Vector3(maxX, minZ);
				Vector2 quadTopRight	= new Vector3(maxX, maxZ);
				Vector2 quadTopLeft		= new Vector3(minX, maxZ);

				var envs = room.GetComponentsInChildren<EnvironmentElement>();
				for(int i = 0; i < envs.Length; ++i)
				{
					var env			= envs[i];
					float height	= 0f;
					Vector2	pos		= new Vector2(env.transform.position.x, env.transform.position.z);
					Vector2[]	corners	= GetBounds(env.gameObject, out height);
					// Only elements with the Deep alias whose merged renderer height reaches
					// maxHeight are considered; an element with no renderers gets height 0 and is
					// skipped whenever maxHeight is positive.
					if(height < maxHeight || env.Info.Alias != EnvironmentAliases.Deep)
						continue;
					// The element's pivot is tested first, then each of its four bound corners;
					// the callback fires at most once per element.
					if(TestTriangle(quadTopLeft, quadTopRight, quadBottomRight, pos))
					{
						callback(envs[i].gameObject);
					}
					else
					{
						foreach(var corner in corners)
						{
							if(TestTriangle(quadTopLeft, quadTopRight, quadBottomRight, corner))
							{
								callback(envs[i].gameObject);
								break;
							}
						}
					}
				}
			}
			/// <summary>
			/// True when test lies inside the triangle or on one of its edges, for the vertex order
			/// the caller uses. Example with a 0..10 square: (8,8) gives edge values 20, 20 and 60
			/// and passes, while (2,2) gives 80, 80 and -60 and fails.
			/// </summary>
			private static bool TestTriangle(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 test)
			{
				return TestSide(p0, p1, test) >= 0f &&
						TestSide(p1, p2, test) >= 0f &&
						TestSide(p2, p0, test) >= 0f;
			}
			/// <summary>
			/// Signed cross product of the edge p0→p1 with p0→test; it is zero when test lies on
			/// the line through the edge.
			/// </summary>
			private static float TestSide(Vector2 p0, Vector2 p1, Vector2 test)
			{

				return (p1.y - p0.y) * (test.x - p0.x) + (- p1.x + p0.x) * (test.y - p0.y);
			}
			/// <summary>
			/// Merges the world-space bounds of the object's renderers, leaving out those on
			/// objects listed in EnvironmentMeshWithShadows.Shadows. Returns the four XZ corners
			/// and passes the merged height through the out parameter.
			/// </summary>
			private static Vector2[] GetBounds(GameObject go, out float height)
			{
				var	renderList	= new List<Renderer>(go.GetComponentsInChildren<Renderer>());

				EnvironmentMeshWithShadows shadows = go.GetComponent<EnvironmentMeshWithShadows>();
				if(shadows != null)
				{
					renderList.RemoveAll(r => shadows.Shadows.Contains(r.gameObject));
				}

				// With no renderers left, returns an empty corner array and a height of 0.
				if(renderList.Count == 0)
				{
					height = 0f;
					return new Vector2[]{
					};
				}

				var localBounds = renderList[0].bounds;
				for(int i = 1; i < renderList.Count; ++i)
					localBounds.Encapsulate(renderList[i].bounds);
				height	= localBounds.size.y;

				return new Vector2[]{
					new Vector2(localBounds.center.x - localBounds.extents.x,localBounds.center.z - localBounds.extents.z),
					new Vector2(localBounds.center.x + localBounds.extents.x,localBounds.center.z - localBounds.extents.z),
					new Vector2(localBounds.center.x + localBounds.extents.x,localBounds.center.z + localBounds.extents.z),
					new Vector2(localBounds.center.x - localBounds.extents.x,localBounds.center.z + localBounds.extents.z)
				};
			}
		}

		#endregion
		#region members
		public		const int					NullRoomIndex	= int.MaxValue;
		private		List<MightyRoom>			m_rooms		= new List<MightyRoom>();
		/// <summary>
		/// Floor footprint in world XZ with y fixed at zero; ComputeBounds is the only method that
		/// updates it.
		/// </summary>
		private		Bounds						m_bounds	= new Bounds();
		private		FloorInfo					m_floorInfo;
		private		PresetInfo					m_presetInfo;
		#endregion
		#region properties
		public List<MightyRoom>						Rooms			{ get {	return m_rooms; } }
		public PresetInfo 							Preset			{ get { return m_presetInfo; } set { m_presetInfo = value; } }

		public FloorInfo							Model			{ get { return m_floorInfo; } set { m_floorInfo = value; } }

		public int									RoomCount		{ get { return m_rooms.Count; }			}
		public Bounds								Bounds			{ get { return m_bounds;	} }
		public FloorInfo							FloorInfo		{ get { return m_floorInfo; } }
		/// <summary>
		/// Both require at least one room; on an empty list the index throws.
		/// </summary>
		public MightyRoomEntrance					FloorEntrance	{ get { return Rooms[0].RoomEntrance; } }
		public MightyRoomExit						FloorExit		{ get { return Rooms[Rooms.Count - 1].RoomExit; } }

		/// <summary>
		/// Read by UpdateRoomChain; when true, the elements chosen by HideEnvironmentsImp are
		/// deactivated.
		/// </summary>
		public bool AutoHideElements
		{
			get;

			set;
		}

		/// <summary>
		/// Minimum height passed to HideEnvironmentsImp; shorter elements are never hidden.
		/// </summary>
		public float MaxElementHeight
		{
			get;

			set;
		}

		#endregion
		#region Reset

		/// <summary>
		/// Destroys the current rooms, creates one room per entry in floorInfo in order, then lays
		/// out the chain.
		/// </summary>
		public void Reset(FloorInfo floorInfo)
		{
			RemoveRooms();

			// An ArgumentNullException stops room creation. The rooms already added are kept, and
			// the floor info is still stored and the layout still runs.
			try
			{
				for(var i = 0; i < floorInfo.Rooms.Count; ++i)
				{
					var roomInfo = floorInfo.Rooms[i];
					AddRoomImp(roomInfo);
				}
			}
			catch(ArgumentNullException e)
			{
				Sanity.Assert(e == null, "The given floor info contains a null room.");
			}

			m_floorInfo = floorInfo;
			UpdateRoomChain();
		}
		#endregion
		#region operations

		/// <summary>
		/// Rejects a null entry, inserts it at a clamped index and lays out the whole chain again;
		/// returns the index actually used.
		/// </summary>
		public int InsertRoom(int index, RoomInFloorInfo roomInFloorInfo)
		{
			if(roomInFloorInfo == null)
			{
				throw new System.ArgumentNullException("roomInfo");
			}

			int res = InsertRoomImp(index, roomInFloorInfo);
			UpdateRoomChain();

			return res;
		}

		/// <summary>
		/// Destroys every room object and empties the list before Unity unloads assets that are no
		/// longer referenced.
		/// </summary>
		public void RemoveRooms()
		{
			for(var i = 0; i < m_rooms.Count; ++i)
			{
				ObjectHelpers.DestroyObject(m_rooms[i].gameObject);
			}
			m_rooms.Clear();
			Resources.UnloadUnusedAssets();
		}

		/// Retrieve the room at position worldPosition,
		/// null if there is no room under.
		public MightyRoom GetRoomUnder(Vector3 worldPosition)
		{
			MightyRoom room = null;
			int roomIndex = GetRoomIndexUnder(worldPosition);
			if(roomIndex != -1)
			{
				room = m_rooms[roomIndex];
			}
			return room;
		}

		/// <summary>
		/// Returns the first room whose local bounds contain the point once its height is zeroed,
		/// so only the XZ footprint counts; returns -1 when no room does.
		/// </summary>
		public int GetRoomIndexUnder(Vector3 worldPosition)
		{
			for(int i = 0; i < m_rooms.Count; ++i)
			{
				Vector3 localPos = m_rooms[i].transform.worldToLocalMatrix
									.MultiplyPoint(worldPosition);
				localPos.y = 0f;
				if(m_rooms[i].LocalBounds.Contains(localPos))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Start position and orientation both come from the first room, so they need a built
		/// floor.
		/// </summary>
		public Vector3 GetStartPosition()
		{
			return m_rooms[0].RoomEntrance.transform.position;
		}

		public Quaternion GetStartOrientation()
		{
			return RoomEnvironmentBuilder.FindOrientation(m_rooms[0].RoomInfo, m_rooms[0].RoomExit.TileIndex);
		}

		/// <summary>
		/// Adds a trigger box to the last room's exit, half a tile wide, half a tile deep and 15
		/// units tall, plus a FloorTrigger; each call adds another pair of components.
		/// </summary>
		public void SetFloorExitTrigger()
		{
			Vector3 tileSize = m_presetInfo.GetTileSize() / 2;
			MightyRoomExit exit = m_rooms[m_rooms.Count - 1].GetComponentInChildren<MightyRoomExit>();
			BoxCollider collider = exit.gameObject.AddComponent<BoxCollider>();
			collider.isTrigger = true;
			collider.size = new Vector3(tileSize.x, 15f, tileSize.z);
			exit.gameObject.AddComponent<FloorTrigger>();

		}

		/// <summary>
		/// Shifts the last room's entrance half a tile along its own negative X axis, then adds a 6
		/// by 1 by 2 trigger box and a BossIntroTrigger.
		/// </summary>
		public void SetBossIntroTrigger()
		{
			var room = m_rooms[m_rooms.Count - 1];
			MightyRoomEntrance entrance = room.GetComponentInChildren<MightyRoomEntrance>();
			BoxCollider collider = entrance.gameObject.AddComponent<BoxCollider>();
			Vector3 tileSize = Preset.GetTileSize() / 2;
			entrance.transform.position += entrance.transform.rotation * new Vector3(-tileSize.x, 0f, 0f);
			collider.isTrigger = true;
			collider.size = new Vector3(6f, 1f, 2f);
			entrance.gameObject.AddComponent<BossIntroTrigger>();
		}
		#endregion
		#region Landmarks
		/// <summary>
		/// Instantiates the landmarks stored in the floor info under the current preset's name; a
		/// preset with no entry gets no landmarks.
		/// </summary>
		private void InstanciateLandmarks()
		{
			var presetKey = m_presetInfo.Name;
			LandmarkInfoList landmarkList;
			if(m_floorInfo.Landmarks.TryGetValue(presetKey, out landmarkList))
			{
				var count = landmarkList.Count;
				for(var i = 0; i < count; ++i)
				{
					InstanciateLandmark(landmarkList[i]);
				}
			}
		}

		/// <summary>
		/// World position and rotation are set after parenting, so they come from the landmark
		/// info.
		/// </summary>
		private void InstanciateLandmark(LandmarkInfo landmarkInfo)
		{
			var instance = m_presetInfo.InstanciatePrefab(MightyDataManager.Instance, EnvironmentAliases.Landmark, landmarkInfo.PresetElementIndex,
			                                     landmarkInfo.Position, landmarkInfo.Rotation, true);
			instance.transform.SetParent(transform);
			instance.transform.position = landmarkInfo.Position;
			instance.transform.rotation = landmarkInfo.Rotation;
		}

		#endregion
		#region Rooms
		/// <summary>
		/// Appends a room whose index is the list count before adding; its GameObject is named
		/// after the room and parented to the floor.
		/// </summary>
		private int AddRoomImp(RoomInFloorInfo roomInFloorInfo)
		{
			int roomIndex = m_rooms.Count;

			RoomInfo roomInfo	= roomInFloorInfo.Room;
			var go				= new GameObject(roomInfo.Name);
			MightyRoom room		= go.AddComponent<MightyRoom>();
			room.Reset(roomInFloorInfo, m_presetInfo, roomIndex);
			m_rooms.Add(room);
			go.transform.SetParent(transform);
			return roomIndex;
		}

		private int InsertRoomImp(int index, RoomInFloorInfo roomInFloorInfo)
		{
			//Get the index
			int roomIndex	= Math.Max(0, Math.Min(index, m_rooms.Count - 1));

			RoomInfo	roomInfo	= roomInFloorInfo.Room;
			GameObject	go			= new GameObject(roomInfo.Name);
			MightyRoom	room		= go.AddComponent<MightyRoom>();
			room.Reset(roomInFloorInfo, m_presetInfo, roomIndex);
			m_rooms.Insert(roomIndex, room);

			return roomIndex;
		}

		private void EnableShadows()
		{
			for (int i = 0; i < m_rooms.Count; i++) 
			{
				var room = m_rooms [i].GetComponent<MightyRoom> ();
				room.EnableShadows ();
			}
		}

		#endregion
		#region private methods

		/// <summary>
		/// Places every room after the first relative to its predecessor, in list order, so each
		/// previous exit is already in its final place when the next room is attached. The first
		/// room keeps its own transform.
		/// </summary>
		private void UpdateRoomChain()
		{
			int adjustment = 0;
			for(int i = 1; i < m_rooms.Count; ++i)
			{
				MightyRoom first = m_rooms[i - 1].GetComponent<MightyRoom>();
				MightyRoom second = m_rooms[i].GetComponent<MightyRoom>();

				MightyRoomExit exit			= first.GetComponentInChildren<MightyRoomExit>();
				MightyRoomEntrance entrance	= second.GetComponentInChildren<MightyRoomEntrance>();

				//Calculate the rotation
				CardinalDirectionHelper.CardinalDirections exitDir		= CardinalDirectionHelper.FindDirection(first, exit.TileIndex);
				CardinalDirectionHelper.CardinalDirections entranceDir	= CardinalDirectionHelper.FindDirection(second, entrance.TileIndex);
				// The entrance direction is inverted so that a matching exit and entrance pair
				// compares equal.
				entranceDir = CardinalDirectionHelper.InvertDirection(entranceDir);

				int difference = 0;
				if(exitDir == CardinalDirectionHelper.CardinalDirections.Null)
				{
					throw new Exception("Trying to insert a Boss room at an invalid position.");
				}

				if(i > 0 && entranceDir == CardinalDirectionHelper.CardinalDirections.Null)
				{
					throw new Exception("Trying to insert a Entry room at an invalid position.");
				}

				// Each step of the enum difference is a quarter turn, so difference = -90 ×
				// (exitDir - entranceDir); exit value 3 and entrance value 1 give -180 degrees.
				if(exitDir != entranceDir)
				{
					int distance = (int)exitDir - (int)entranceDir;
					if(distance > 0)
					{
						for(int j = 0; j < distance; ++j)
						{
							difference -= 90;
						}
					}
					else if(distance < 0)
					{
						for(int j = 0; j < Math.Abs(distance); ++j)
						{
							difference += 90;
						}
					}
				}
				// The rotation is absolute, so the running total is added: differences of -90 and
				// then +180 leave the second room at -90 degrees and the third at 90.
				second.transform.rotation = Quaternion.AngleAxis(difference + adjustment, Vector3.up);
				adjustment = difference + adjustment;
				//Rooms are rotated


				Vector3 entrancePoint = second.EntranceConnexionPoint;
				Vector3 alignOffset = new Vector3();
				// The point is transformed only after the rotation is set, so the offset matches
				// the room's final orientation; only X and Z are aligned and the height is left as
				// is.
				entrancePoint = second.transform.TransformPoint(entrancePoint);
				alignOffset.x = exit.transform.position.x - entrancePoint.x;
				alignOffset.z = exit.transform.position.z - entrancePoint.z;
				second.transform.position += alignOffset;
			}

			// Bounds are computed once every room is placed, and hiding runs after that.
			ComputeBounds();
			if(AutoHideElements)
			{
				ForEachElementToHide((go)=>
				                     {
					go.SetActive(false);
				});
			}


				
			EnableShadows();
		}

		void ForEachElementToHide(HideCallback hideCallback)
		{
			for(int i = 0; i < m_rooms.Count; ++i)
			{
				var r = m_rooms[i];
				HideEnvironmentsImp.HidePotentialOccludersInRoom(r, MaxElementHeight, hideCallback);
			}
		}

		/// <summary>
		/// Takes each room's world-space bounds center plus and minus its local extents. With no
		/// rooms, min stays at float.MaxValue and max at float.MinValue.
		/// </summary>
		void ComputeBounds()
		{
			Vector3 min = new Vector3(float.MaxValue, 0f, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, 0f, float.MinValue);
			for(int i = 0; i < m_rooms.Count; ++i)
			{
				MightyRoom room = m_rooms[i].GetComponent<MightyRoom>();
				Vector3 roomPos = m_rooms[i].transform.TransformPoint(room.LocalBounds.center);
				min.x = Math.Min(roomPos.x - room.LocalBounds.extents.x, min.x);
				max.x = Math.Max(roomPos.x + room.LocalBounds.extents.x, max.x);
				min.z = Math.Min(roomPos.z - room.LocalBounds.extents.z, min.z);
				max.z = Math.Max(roomPos.z + room.LocalBounds.extents.z, max.z);
			}
			m_bounds.SetMinMax(min, max);
		}

		#endregion
	}
}
