/*
 * Builds the level at load time: each listed room prefab is instantiated at its stored position
 * and yaw, then parented under this object.
 */
using UnityEngine;

using System.Collections.Generic;

namespace NavTestings
{
    /////////////////////////////////////////////////////////
    [System.Serializable]
    public class RoomDefinition
    {
        public GameObject m_RoomPrefab;
        public Vector3 m_RoomPosition;
        public float m_Yaw;
    }

    /////////////////////////////////////////////////////////
    public class RoomLoader : MonoBehaviour
    {
        public List<RoomDefinition> Rooms;
        public GameObject m_oBaseNavmesh;

        /////////////////////////////////////////////////////////
        public void Awake()
        {
            foreach (RoomDefinition roomDef in Rooms)
            {
                GameObject room = Object.Instantiate<GameObject>(roomDef.m_RoomPrefab);
                room.transform.position = roomDef.m_RoomPosition;
                // Only yaw is applied; pitch and roll stay at zero.
                room.transform.rotation = Quaternion.Euler(0, roomDef.m_Yaw, 0);
                // Passing true keeps the world position and rotation just set, so the parent's
                // transform does not shift the room.
                room.transform.SetParent(transform, true);
            }
        }
    }
}
