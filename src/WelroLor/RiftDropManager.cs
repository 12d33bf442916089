using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Drop manager for rift game mode
    /// </summary>
    [Serializable]
    public sealed class RiftDropManager : GameDropManager
    {
        [SerializeField]
        [Header("Rift drop settings")]
        private DropDistributor m_dropDistributor = null;

        /// <summary>
        /// Container for drop distribution of rift maps
        /// </summary>
        public DropDistributor DropDistributor
        {
            get
            {
                return m_dropDistributor;
            }
        }

		/// <summary>
		/// Resets the session's undistributed drops.
		/// </summary>
        public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            // Rift drops are not generated here; the session list is only restored from the
            // undistributed drops.
            ResetSessionUndistributedDrops();
        }

        /// <summary>
        /// Distribute drops of the session to the drop distributor container
        /// </summary>
        public override void DistributeDrops(int floorIndex)
        {
            // The distributor is rebuilt and given this manager's RNG on each floor so each
            // floor's split follows the same random stream.
            m_dropDistributor.Initialize();
            m_dropDistributor.ComputeDropSourceCount();
            m_dropDistributor.RNG = RNG;
            m_dropDistributor.DistributeDrops(floorIndex, ref m_undistributedDropsSession);
        }

        /// <summary>
        /// Retrieve vary drops of the session from the drop distribution container
        /// </summary>
        /// <param name="sourceType">The gameplay element type might want to retrieve from</param>
        /// <returns>A pack of drops for the given gameplay element type</returns>
        public override DropsPack RetrieveDropsPack(GameplayElementType sourceType)
        {
            return m_dropDistributor.RetrieveDropsPack(sourceType);
        }

		/// <summary>
		/// resets the drops, then resets the drop distributor and distributes the drops from the first floor..
		/// </summary>
        public override void ResetDrops()
        {
            base.ResetDrops();
			this.DropDistributor.Reset();
			// After a reset, floor 0 drops are handed out straight away.
			DistributeDrops (0);
        }
    }
}
