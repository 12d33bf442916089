/*
 * Defines the serializable data that describes a room: its pivot, tile size, entrance and exit
 * tile transforms, environments and collision boxes. It also holds small records that place a room
 * on a floor and that list the game events a trigger volume fires. The RoomInfo constructor and
 * the entrance and exit constructors create fresh instances for their reference fields, so a new
 * room starts with empty lists and default transforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class RoomInFloorInfo
    {
        public RoomInfo Room;
        public bool CloseDoors;

        public RoomInFloorInfo() { }
        /// <summary>
        /// Copies the Room reference, so both entries point at the same RoomInfo asset.
        /// </summary>
        public RoomInFloorInfo(RoomInFloorInfo other)
        {
            Room = other.Room;
            CloseDoors = other.CloseDoors;
        }

        public RoomInFloorInfo(RoomInfo room)
        {
            Room = room;
        }
    }

    [Serializable]
    public class RoomEntranceInfo
    {
        public MightyTileTransform Transform;

        public RoomEntranceInfo()
        {
            Transform = new MightyTileTransform();
        }
    }

    [Serializable]
    public class RoomExitInfo
    {
        public MightyTileTransform Transform;

        public RoomExitInfo()
        {
            Transform = new MightyTileTransform();
        }
    }

    [Serializable]
    public class RoomInfo : MightyScriptableObject
    {
        public Vector3 Pivot;
        public IntVector2 Size;
        public RoomEntranceInfo Entrance;
        public RoomExitInfo Exit;

        public List<EnvironmentInfo> Environments;
        public List<CollisionBoxInfo> CollisionBoxes;

        /// <summary>
        /// Each value other than Null is a separate bit, so values can be combined with bitwise OR.
        /// </summary>
        public enum RoomShapeType
        {
            Null = 0,
            Small = 1 << 0,
            Big = 1 << 1,
            WithWalls = 1 << 2,
            WithoutWalls = 1 << 3,
        }

        public RoomShapeType RoomShape;


        public RoomInfo()
        {
            Name = "New Room";

            Pivot = new Vector3();
            Size = IntVector2.One;
            Entrance = new RoomEntranceInfo();
            Exit = new RoomExitInfo();

            Environments = new List<EnvironmentInfo>();
            CollisionBoxes = new List<CollisionBoxInfo>();
        }

        /// <summary>
        /// An entrance counts only when its tile lies on the room's border. On the first or last
        /// column it needs 0 &lt; y &lt; Size.y; otherwise, on the first or last row, it needs 0
        /// &lt; x &lt; Size.x. With Size 4x3, (0,1) passes, (0,0) fails because y is 0, and (1,1)
        /// fails as an interior tile.
        /// </summary>
        public bool HasEntrance()
        {
            IntVector2 entranceIndex = Entrance.Transform.TileIndex;
            bool result = false;

            if(entranceIndex.x == 0 || entranceIndex.x == Size.x - 1)
            {
                result = (entranceIndex.y > 0) && (entranceIndex.y < Size.y);
            }
            else if(entranceIndex.y == 0 || entranceIndex.y == Size.y - 1)
            {
                result = (entranceIndex.x > 0) && (entranceIndex.x < Size.x);
            }

            return result;
        }

        /// <summary>
        /// Uses the same border rule as HasEntrance, applied to the exit tile.
        /// </summary>
        public bool HasExit()
        {
            IntVector2 exitIndex = Exit.Transform.TileIndex;
            bool result = false;

            if (exitIndex.x == 0 || exitIndex.x == Size.x - 1)
            {
                result = (exitIndex.y > 0) && (exitIndex.y < Size.y);
            }
            else if (exitIndex.y == 0 || exitIndex.y == Size.y - 1)
            {
                result = (exitIndex.x > 0) && (exitIndex.x < Size.x);
            }

            return result;
        }
    }

    [Serializable]
    public class RoomGameEventInfo
    {
        public RoomGameEventType GameEventType;
        public int GameEventRoomIndex;
        public int GameEventIndex;
    }

    [Serializable]
    public class RoomGameEventTriggerInfo
    {
        public MightyTileTransform Transform;
        /// <summary>
        /// Defaults to one unit on every axis, so a new trigger has a non-zero volume.
        /// </summary>
        public Vector3 Size = Vector3.one;
        public List<RoomGameEventInfo> GameEventsToTrigger;
    }
}
