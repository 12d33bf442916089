/*
 * Loads the current level's quest data from MightyGlobalData, then builds one dungeon floor at a
 * time through the child MightyFloor. LoadFloor rebuilds the rooms, recentres the level, adds exit
 * or boss triggers and teleporter effects, then instantiates spawners, game event triggers and
 * landmarks from the dungeon info. Triggers find their game events by child index. In game it
 * counts back from the end of a room's children by its spawner count; in the editor it counts
 * forward in the spawner container past earlier rooms' spawners. Preset variations add clouds and
 * weather, kept in this object's fields.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public sealed class MightyLevel : EmptyMightyLevel
	{
		#region fields
		/// <summary>
		/// Prefab handed to the preset variation when clouds are created.
		/// </summary>
		[SerializeField]
		GameObject						m_cloudsPrefab			 			= null;
		/// <summary>
		/// The clouds and weather objects are passed by ref, so the variation can create or replace
		/// them and store the result here.
		/// </summary>
		[NonSerialized]
		GameObject						m_cloudsInstance					= null;
		GameObject						m_weather							= null;
		#endregion
		#region EmptyMightyLevel impl
		/// <summary>
		/// Quest data is read before CreateDungeon, which reads the dungeon info it sets; the first
		/// floor is always index 0.
		/// </summary>
		public override void ManualStart()
		{
			InitializeDungeonData();
			CreateDungeon(0);
		}

		void InitializeDungeonData()
		{
			// Without the global data singleton or a quest, nothing is loaded and the dungeon info
			// already held is used as is.
			if (!SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
				return;
			MightyGlobalData globalDataManager = SingletonMonoBehaviour<MightyGlobalData>.Instance;

			LevelDescriptionData questData = globalDataManager.CurrentLevelDesc;

			QuestData	dungeonQuest	= questData.GetQuestData();
			if(dungeonQuest == null)
				return;

			// The quest is loaded before drop definitions and rewards are read from it for the
			// castle difficulty.
			questData.LoadQuest();
			m_dropDefinitions	= dungeonQuest.GetDropDefinitions(questData.CastleDifficulty);

			// DifficultiesData is indexed by the difficulty value cast to int.
			m_difficultyLevel	= dungeonQuest.DifficultiesData[(int)questData.CastleDifficulty].DifficultyLevel;
			// Preset variation and dungeon info are replaced only in the normal flow; otherwise
			// the values already held are kept.
			if(MainProcess.Instance.IsNormalFlow)
			{
				m_presetVariationInfo = dungeonQuest.PresetVariationInfo;
				m_dungeonInfo = dungeonQuest.DungeonInfo;
			}
			m_castlDifficulty	= questData.CastleDifficulty;
			m_levelObjectives	= dungeonQuest.DungeonObjectives;
			m_objectiveRewards = dungeonQuest.GetObjectiveRewards(questData.CastleDifficulty);

			m_questIndex		= questData.QuestIndex;
			m_castleId			= questData.CastleID;
			m_questId			= dungeonQuest.name;

			var castleData = questData.GetCastleData();
			m_castleElement = castleData.Element;
		}
			
		/// <summary>
		/// Records the floor count and finds the child MightyFloor, gives the floor this level's
		/// preset before any room is built, then loads the starting floor.
		/// </summary>
		public override void CreateDungeon(int floorStartingIndex, bool inEditor = false)
		{
			m_currentFloorIndex	= floorStartingIndex;
			m_nbFloors			= m_dungeonInfo.Floors.Count;

			m_currentFloor		= GetComponentInChildren<MightyFloor>();
			m_currentFloor.Preset = Preset;
			LoadFloor(m_currentFloorIndex, inEditor);

		}
		public override void ApplyPresetVariation()
		{
			m_presetVariationInfo.ApplyVariation();
		}

		/// <summary>
		/// Stores the variation, then lets it create clouds under this object's parent and weather
		/// on the main camera using the directional light.
		/// </summary>
		public override void OnPresetVariationApplied(PresetVariationInfo variation)
		{
			m_presetVariationInfo = variation;
			m_presetVariationInfo.CreateClouds(transform.parent, m_cloudsPrefab, ref m_cloudsInstance);
			m_presetVariationInfo.CreateWeather(Camera.main.transform, MightyDataManager.Instance.DirectionalLight, ref m_weather);
		}

		/// <summary>
		/// Hide settings are copied before Reset because Reset lays out the rooms and applies
		/// hiding right away.
		/// </summary>
		protected override void LoadFloor(int floorIndex, bool inEditor)
		{
			m_currentFloor.AutoHideElements = AutoHideElements;
			m_currentFloor.MaxElementHeight = MaxElementHeight;
			m_currentFloor.Reset(m_dungeonInfo.Floors[floorIndex]);

			// Outside the editor the level is shifted by the floor's bounds center. With the level
			// at the origin and a center of (40, 0, -10), the level moves to (-40, 0, 10), which
			// centres the child floor on the origin.
			if (!inEditor)
			{
				var center = m_currentFloor.Bounds.center;
				transform.position	= transform.position - center;
			}

			if (floorIndex == m_dungeonInfo.Floors.Count - 1) 
			{
				SetLastDungeonRoom ();
			}

			// Triggers are set before the VFX, and spawners are created before event triggers,
			// which look up game events by room child index.
			SetCurrentTriggers ();			
			SetCustomVFX ();

			InstanciateSpawners(floorIndex);
			InstanciateGameEventTriggers(floorIndex);
			InstanciateLandmarks(floorIndex);
		}

		/// <summary>
		/// Returns null for an index at or past the room count.
		/// </summary>
		public override MightyRoom GetRoomByIndex(int roomIndex)
		{
			return roomIndex < m_currentFloor.RoomCount ? m_currentFloor.Rooms[roomIndex] : null;
		}

		void SetLastDungeonRoom()
		{
			m_currentFloor.Rooms [m_currentFloor.Rooms.Count - 1].SetLastDungeonRoom ();
		}

		/// <summary>
		/// Every floor except the last gets an exit trigger; the last floor gets the boss intro
		/// trigger instead.
		/// </summary>
		protected override void SetCurrentTriggers()
		{
			if(m_currentFloorIndex < m_nbFloors - 1)
			{
				m_currentFloor.SetFloorExitTrigger();
			}
			else
			{
				m_currentFloor.SetBossIntroTrigger();
			}
		}

		/// <summary>
		/// Moves the first room's entrance and the last room's exit by minus half a tile in X and
		/// plus half a tile in Z in local space. The teleporter-in and teleporter-out effects are
		/// then attached there and stored in the floor VFX fields.
		/// </summary>
		protected override void SetCustomVFX()
		{
			List<MightyRoom> rooms			= m_currentFloor.Rooms;
			MightyRoomEntrance entrance		= rooms[0].GetComponentInChildren<MightyRoomEntrance>();
			MightyRoomExit exit			    = rooms[rooms.Count-1].GetComponentInChildren<MightyRoomExit>();
			var tileSize					= Preset.GetTileSize() / 2;
			exit.transform.localPosition	+= new Vector3(-tileSize.x, 0f,  tileSize.z);
			entrance.transform.localPosition+= new Vector3(-tileSize.x, 0f,  tileSize.z);


			ComposedVfx.AttachComposedVFX(
				InGameVFX.Instance.TeleporterIn,
				entrance.transform,
				out m_floorEntranceVfx
			);

			ComposedVfx.AttachComposedVFX(
				InGameVFX.Instance.TeleporterOut,
				exit.transform,
				(ComposedVfxTimedFunc)null,
				0.4f,
				out m_floorExitVfx
			);

		}

		/// <summary>
		/// Out-of-range indices are ignored and the current floor stays loaded.
		/// </summary>
		public override void GoToFloor(int floorIndex)
		{
			if(floorIndex >= 0 && floorIndex < m_nbFloors)
			{
				m_currentFloorIndex	= floorIndex;
				LoadFloor(m_currentFloorIndex, false);
			}
		}

		/// <summary>
		/// Reads the spawner list for m_currentFloorIndex, which CreateDungeon and GoToFloor set
		/// before LoadFloor; rooms without spawners are skipped.
		/// </summary>
		private void InstanciateSpawners(int floorIndex, bool editorMode = false)
		{
			if(m_dungeonInfo.SpawnersNEW == null)
				return;

			FloorSpawnersInfo spawnerList = m_dungeonInfo.SpawnersNEW.GetFloor(m_currentFloorIndex);
			if (spawnerList == null)
				return;

			for(int i = 0; i < m_currentFloor.Rooms.Count; ++i)
			{
				var spawners = spawnerList.GetRoomSpawners (i);
				MightyRoom room = m_currentFloor.Rooms[i];
				if(spawners == null)
					continue;
				
				for(int j = 0; j < spawners.Count; ++j)
				{
					SpawnerInfo spawnerInfo = spawners[j];
					GameObject instance = UnityEngine.Object.Instantiate(MightyDataManager.Instance.SpawnerPrefab);

					MightySpawner spawner = instance.GetComponent<MightySpawner>();
					spawner.Reset(spawnerInfo, room, true);
					// The room counts only spawners that are not started by a game event trigger.
					if(spawnerInfo.StartCondition != SpawnerStartCondition.GameEventTrigger)
					{
						room.AddSpawner();
					}
					// In editor mode each spawner moves into the spawner container and keeps its
					// world placement.
					if(editorMode)
					{
						instance.transform.SetParent(m_spawnersContainer.transform, true);
					}
				}
			}
		}

		/// <summary>
		/// Uses the dungeon info's floor → room → trigger list mapping; a floor with no entry gets
		/// no triggers.
		/// </summary>
		public void InstanciateGameEventTriggers(int floorIndex, bool editorMode = false)
		{
			if(!m_dungeonInfo.GameEventTriggers.ContainsKey(floorIndex))
			{
				return;
			}

			// Reused for each room: cleared and sized to that room's trigger count.
			List<GameEventTrigger> roomEventTriggers = new List<GameEventTrigger>();
			var roomCount = m_currentFloor.Rooms.Count;
			for(int i = 0; i < roomCount; ++i)
			{
				if(!m_dungeonInfo.GameEventTriggers[floorIndex].ContainsKey(i))
				{
					continue;
				}
				MightyRoom room = m_currentFloor.Rooms[i];
				RoomGameEventTriggerList triggerList = m_dungeonInfo.GameEventTriggers[floorIndex][i];
				int triggerCount = triggerList.Count;
				roomEventTriggers.Clear();
				roomEventTriggers.Capacity = triggerCount;
				for(int j = 0; j < triggerCount; ++j)
				{
					RoomGameEventTriggerInfo triggerInfo = triggerList[j];
					GameObject instance = UnityEngine.Object.Instantiate(MightyDataManager.Instance.GameEventTriggerPrefab);
					GameEventTrigger trigger = instance.GetComponent<GameEventTrigger>();
					trigger.Initialize();
					// Each listed event is resolved to an IGameEvent, from the editor container or
					// from the room's children, and added to the trigger.
					for(int k = 0, eventsCount = triggerInfo.GameEventsToTrigger.Count; k < eventsCount; ++k)
					{
						RoomGameEventInfo eventToTrigger = triggerInfo.GameEventsToTrigger[k];
						IGameEvent foundGameEvent = null;
						if(editorMode)
						{
							foundGameEvent = FindGameEvent_Editor(eventToTrigger);
						}
						else
						{
							foundGameEvent = FindGameEvent_Game(eventToTrigger);
						}
						trigger.AddGameEvent(foundGameEvent);
					}

					trigger.GameEventTriggerInfo = triggerInfo;
					// Local position and rotation are set while the trigger has no parent, and
					// SetParent with worldPositionStays false later keeps them as room-relative
					// values.
					instance.transform.localPosition = room.RoomPositionToLocalPosition(triggerInfo.Transform);
					instance.transform.localRotation = triggerInfo.Transform.LocalOrientation;
					roomEventTriggers.Add(trigger);
				}

				// Parenting waits until all of the room's triggers are built, so the room child
				// count read by FindGameEvent_Game does not include them during the lookups.
				for (int l = 0; l < triggerCount; ++l)
				{
					GameEventTrigger trigger = roomEventTriggers[l];
					trigger.transform.SetParent(room.transform, false);
					// In editor mode the trigger then moves into the container and keeps the world
					// placement it got from the room.
					if(editorMode)
					{
						trigger.transform.SetParent(m_gameEventTriggersContainer.transform, true);
					}
					trigger.Refresh();
				}	
			}
		}

		/// <summary>
		/// Clears the landmark container first so reloading a floor does not duplicate landmarks.
		/// Then places each landmark for the variation's preset with its world position, world
		/// rotation and local scale.
		/// </summary>
		public void InstanciateLandmarks(int floorIndex)
		{
			LandmarkInfoList landmarks = m_dungeonInfo.Floors[floorIndex].GetLandmarks(m_presetVariationInfo.Preset);
			int nbLandmarks = landmarks.Count;

			ObjectHelpers.DestroyChildren(m_landmarksContainer);

			for(int i = 0; i < nbLandmarks; ++i)
			{
				LandmarkInfo elem = landmarks[i];
				GameObject landmark = Preset.InstanciatePrefab(MightyDataManager.Instance, EnvironmentAliases.Landmark,
				                                               elem.PresetElementIndex, elem.Position, elem.Rotation, true);
				landmark.transform.SetParent(m_landmarksContainer.transform);
				landmark.transform.position = elem.Position;
				landmark.transform.rotation = elem.Rotation;
				landmark.transform.localScale = elem.Scale;
			}
		}

		/// <summary>
		/// Returns the component on child baseIndex + GameEventIndex of the spawner container, or
		/// null when that index is out of range. With 2 spawners in room 0 and 3 in room 1, event 1
		/// of room 2 is child 6.
		/// </summary>
		public IGameEvent FindGameEvent_Editor(RoomGameEventInfo gameEventInfo)
		{
			int baseIndex			= GetGameEventBaseIndex_Editor(gameEventInfo);
			int gameEventIndex	= gameEventInfo.GameEventIndex;
			IGameEvent foundGameEvent = null;
			var desiredTransform	= baseIndex + gameEventIndex < SpawnersContainer.transform.childCount ? SpawnersContainer.transform.GetChild(baseIndex + gameEventIndex) : null;
			if(desiredTransform)
			{
				foundGameEvent = desiredTransform.gameObject.GetComponent<IGameEvent>();
			}
			return foundGameEvent;
		}

		/// <summary>
		/// In game, the event is the room's child at baseIndex + GameEventIndex of the room named
		/// in the info.
		/// </summary>
		public IGameEvent FindGameEvent_Game(RoomGameEventInfo gameEventInfo)
		{
			MightyRoom room				= m_currentFloor.Rooms[gameEventInfo.GameEventRoomIndex];
			int baseIndex				= GetGameEventBaseIndex_Game(gameEventInfo);
			int gameEventIndex			= gameEventInfo.GameEventIndex;
			Transform desiredTransform	= room.transform.GetChild(baseIndex + gameEventIndex);
			IGameEvent foundGameEvent	= desiredTransform.gameObject.GetComponent<IGameEvent>();
			return foundGameEvent;
		}

		public int GetGameEventBaseIndex_Editor(RoomGameEventInfo gameEventInfo)
		{
			return GetGameEventBaseIndex_Editor(gameEventInfo.GameEventRoomIndex, gameEventInfo.GameEventType);
		}

		/// <summary>
		/// Only spawn events have a base offset, the number of spawners in earlier rooms of the
		/// current floor; other types start at 0.
		/// </summary>
		public int GetGameEventBaseIndex_Editor(int roomIndex, RoomGameEventType gameEventType = RoomGameEventType.Spawn)
		{
			switch(gameEventType)
			{
				case RoomGameEventType.Spawn:
				{
					return GetPreviousRoomsSpawnerCount(m_currentFloorIndex, roomIndex);
				}
				default:
				{
					return 0;
				}
			}
		}

		public int GetGameEventBaseIndex_Game(RoomGameEventInfo gameEventInfo)
		{
			return GetGameEventBaseIndex_Game(gameEventInfo.GameEventRoomIndex, gameEventInfo.GameEventType);
		}

		/// <summary>
		/// Starts from the room's child count and subtracts the spawners recorded for that room, so
		/// the base points at the first of its last N children. With 7 children and 3 spawners the
		/// base is 4, and event index 1 resolves to child 5.
		/// </summary>
		public int GetGameEventBaseIndex_Game(int roomIndex, RoomGameEventType gameEventType = RoomGameEventType.Spawn)
		{
			MightyRoom room = m_currentFloor.Rooms[roomIndex];
			int baseIndex = room.transform.childCount;

			//remove spawners
			if(m_dungeonInfo.SpawnersNEW != null && 
			   m_dungeonInfo.SpawnersNEW.ContainsFloor(m_currentFloorIndex) &&
			   m_dungeonInfo.SpawnersNEW.GetFloor(m_currentFloorIndex).ContainsSpawnerInRoom(roomIndex))
			{
				baseIndex -= m_dungeonInfo.SpawnersNEW.GetFloor(m_currentFloorIndex).GetSpawnerCount(roomIndex);
			}
			return baseIndex;
		}

		/// <summary>
		/// Sums the spawner counts of the rooms before roomIndex; room 0 gives 0.
		/// </summary>
		public int GetPreviousRoomsSpawnerCount(int floorIndex, int roomIndex)
		{
			int count = 0;
			FloorSpawnersInfo floor = m_dungeonInfo.SpawnersNEW.GetFloor(floorIndex);
			for(int i = roomIndex - 1; i >= 0; --i)
			{
				if( floor.ContainsSpawnerInRoom(i))
				{
					count += floor.GetSpawnerCount(i);
				}
			}
			return count;
		}

		/// <summary>
		/// Both start values come from the current floor's first room.
		/// </summary>
		public override Vector3 GetFloorStartPosition ()
		{
			return m_currentFloor.GetStartPosition ();
		}

		public override Quaternion GetFloorStartOrientation ()
		{
			return m_currentFloor.GetStartOrientation ();
		}
		#endregion
	}
}
