/*
 * Wraps a serialized list of SpawnerWaveInfo with list-style access. The indexer's getter and
 * Count treat a null list as empty, returning null or 0. The setter, Add, Insert, RemoveAt and
 * Clear use the list directly and follow List rules for bad indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public sealed class MightySpawnerWaveList
    {
        [SerializeField]
        List<SpawnerWaveInfo> m_waves = new List<SpawnerWaveInfo>();

        public SpawnerWaveInfo this[int index]
        {
            get { return (m_waves == null) ? null : m_waves[index]; }
            set { m_waves[index] = value; }
        }

        public int Count
        {
            get { return (m_waves == null) ? 0 : m_waves.Count; }
        }

        public void Add(SpawnerWaveInfo info)
        {
            m_waves.Add(info);
        }

        public void Insert(int index, SpawnerWaveInfo info)
        {
            m_waves.Insert(index, info);
        }

        public void RemoveAt(int index)
        {
            m_waves.RemoveAt(index);
        }

        public void Clear()
        {
            m_waves.Clear();
        }
    }
}
