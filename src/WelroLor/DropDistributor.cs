/*
 * Splits a level's pre-generated drops among the drop sources on each floor. DropSourceCount
 * records how many sources of each gameplay element type sit on each of three floors. For a given
 * floor, DropDistributor reads those counts and creates one empty DropsPack per source. It then
 * gives every pack its minimum drops and hands out a weighted share of what remains at random.
 * Callers run Initialize, then ComputeDropSourceCount, then DistributeDrops floor by floor on the
 * same undistributed dictionary, since each floor removes what it takes; sources then claim packs
 * one at a time through RetrieveDropsPack, while the best and bonus packs are filled separately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Counts are indexed first by GameplayElementType value, then by floor index; the array is
    /// null until Initialize runs, so every getter and AddToSourceCount needs Initialize first.
    /// </summary>
    public struct DropSourceCount
    {
        /// <summary>
        /// Fixed number of floors; any floorIndex passed to this struct must be below it, or the
        /// array access throws.
        /// </summary>
        const int c_floorNumber = 3;

        public int[][] m_sourceCount;

        public void Initialize()
        {

            // One row per gameplay element type; Count is the enum's sentinel, so rows line up
            // with the enum values cast to int.
            int sourceTypeLength = (int)GameplayElementType.Count; // Enum_GameplayElementType.Length AND this->m_sourceCount.Length
            m_sourceCount = new int[sourceTypeLength][];
            for (int i = 0; i < sourceTypeLength; ++i)
            {
                m_sourceCount[i] = new int[c_floorNumber];
                for (int j = 0; j < c_floorNumber; ++j)
                {
                    m_sourceCount[i][j] = 0;
                }
            }
        }

        // Returns the cumulated count for every floor
        public int GetSourceCount(GameplayElementType dropSourceType)
        {
            int count = 0;
            // Example: floor counts {2, 0, 1} for one type sum to 3.
            foreach (int item in m_sourceCount[(int)dropSourceType])
            {
                count += item;
            }
            return count;
        }

        // Returns the count for a single floor
        public int GetSourceCount(GameplayElementType dropSourceType, int floorIndex)
        {
            return m_sourceCount[(int)dropSourceType][floorIndex];
        }

        public void AddToSourceCount(GameplayElementType dropSourceType, int floorIndex, int value)
        {
            // Adds rather than sets, so the dungeon can report sources one at a time; a negative
            // value lowers the count.
            m_sourceCount[(int)dropSourceType][floorIndex] += value;
        }
    }

    /// <summary>
    /// Holds the drops assigned to one source. The list is created lazily, so Drops stays null
    /// until the first AddDrop and again after Clear; readers must check for null.
    /// </summary>
    public class DropsPack
    {
        public List<Drop> Drops;

        public DropsPack()
        {

        }

        public void AddDrop(Drop currentDrop)
        {
            if (this.Drops == null)
                this.Drops = new List<Drop>();

            this.Drops.Add(currentDrop);
        }

        public void Clear()
        {
            // Drops the list reference instead of emptying it, so a list already read through
            // Drops keeps its contents; the next AddDrop starts a new list.
            if (this.Drops != null)
                this.Drops = null;
        }
    }

    [System.Serializable]
    public class DropDistributor
    {
        /// <summary>
        /// Per-source-type picking rules, queried for minimum drops and drop chances during
        /// distribution.
        /// </summary>
        [SerializeField]
        private DistributionData m_distributionData;

        // used to determine how many items/essences/ museum tickets will be placed on each floor.
        [SerializeField]
        private float[] m_dropsWeightByFloor;

        /// <summary>
        /// Held by value; ComputeDropSourceCount must fill it before DistributeDrops reads it.
        /// </summary>
        private DropSourceCount m_dropSourceCount;

        /// <summary>
        /// Used for the weighted pack picks; when left null, DropTools falls back to its shared
        /// default generator.
        /// </summary>
        public System.Random RNG;

        /// <summary>
        /// Maps each GameplayElementType (as int) to the packs created for the floor being
        /// distributed; rebuilt by every DistributeDrops call and drained by RetrieveDropsPack.
        /// </summary>
        private Dictionary<int, List<DropsPack>> m_sourceDropPacksDictionary;

        private DropsPack m_bestDropsPack;
        private DropsPack m_bonusDropsPack;

        /// <summary>
        /// Fills default picking rules in code: enemies, chests, destructibles and mimics differ in
        /// coin chance, minimum coins and item chance. Because the field is serialized, Unity may
        /// replace these values with saved data after construction.
        /// </summary>
        public DropDistributor()
        {
            DistributionData data = new DistributionData();

            // Set Enemy drop data
            data.Enemy.CurrencyDrop.CanDropProbability = .75f;
            data.Enemy.CurrencyDrop.MinCoinsDrop = 0;

            data.Enemy.ItemDrop.CanDropProbability = .15f;
            data.Enemy.ItemDrop.DropChances.Gear = 1;
            data.Enemy.ItemDrop.DropChances.Material = 1;

            // Set Chest drop data
            data.Chest.CurrencyDrop.CanDropProbability = 1f;
            data.Chest.CurrencyDrop.MinCoinsDrop = 1;

            data.Chest.ItemDrop.CanDropProbability = 1f;
            data.Chest.ItemDrop.DropChances.Gear = 1;
            data.Chest.ItemDrop.DropChances.Material = 1;

            // Set Destructible drop data
            data.Destructible.CurrencyDrop.CanDropProbability = .5f;
            data.Destructible.CurrencyDrop.MinCoinsDrop = 0;

            // Currently there is no item drop
            data.Destructible.ItemDrop.CanDropProbability = 0f;

            // Set Mimic drop data
            data.Mimic.CurrencyDrop.CanDropProbability = 0f;
            data.Mimic.CurrencyDrop.MinCoinsDrop = 0;

            data.Mimic.ItemDrop.CanDropProbability = 0f;


            this.m_distributionData = data;
        }

        /// <summary>
        /// Zeroes the per-floor counts and lets the current dungeon add its sources; passed by ref
        /// so the dungeon works on this field rather than on a copy of the struct.
        /// </summary>
        public void ComputeDropSourceCount()
        {
            m_dropSourceCount.Initialize();

            MightyBaseGame.Instance.CurrentLevel.Dungeon.GetDropSourceCount(ref m_dropSourceCount);
        }

        public DropsPack BestDropsPack
        {
            get { return m_bestDropsPack; }
        }

        public DropsPack BonusDropsPack
        {
            get { return m_bonusDropsPack; }
        }

        // This function is called when loading a game etc...
        public void Initialize()
        {
            // Must run before Reset, DistributeDrops or RetrieveDropsPack, which all assume the
            // dictionary and both packs exist.
            m_sourceDropPacksDictionary = new Dictionary<int, List<DropsPack>>();

            m_bestDropsPack = new DropsPack();
            m_bonusDropsPack = new DropsPack();
        }

        /// <summary>
        /// Empties the pack dictionary and nulls both special packs' lists, keeping the pack
        /// objects so references returned by the properties stay valid.
        /// </summary>
        public void Reset()
        {
            m_sourceDropPacksDictionary.Clear();
            m_bestDropsPack.Clear();
            m_bonusDropsPack.Clear();
        }

        // Create minimum drops for each drop source, then create regular drops
        public void DistributeDrops(int floorIndex, ref Dictionary<int, List<Drop>> undistributedDrops)
        {
            // Packs from the previous floor that no source claimed are discarded here.
            m_sourceDropPacksDictionary.Clear();

            int gameplayElementTypeCount = (int)GameplayElementType.Count;

            // Creates one empty pack per source of each type on this floor; a type with no sources
            // still gets an empty list, so RetrieveDropsPack returns null for it rather than
            // throwing.
            for (int i = 0, length = gameplayElementTypeCount; i < length; ++i)
            {
                var gameplayElementType = (GameplayElementType)i;
                List<DropsPack> dropPacks = new List<DropsPack>();
                for (int j = 0, packCount = m_dropSourceCount.GetSourceCount(gameplayElementType, floorIndex); j < packCount; ++j)
                {
                    dropPacks.Add(new DropsPack());
                }

                m_sourceDropPacksDictionary.Add(i, dropPacks);
            }

            // Minimum drops are taken first so every pack gets its guaranteed share before the
            // weighted split reduces the pool.
            _DistributeMinDrops(floorIndex, ref undistributedDrops);
            _DistributeRemainingDrops(floorIndex, ref undistributedDrops);
        }

        // Create Best material drop and gear drop
        public void DistributeBestDrops(ref Dictionary<int, List<Drop>> undistributedDrops)
        {
            // The best material comes from list 1 and the best gear from list 0; each winner is
            // removed from its undistributed list so it is not handed out again.
            MaterialDrop bestMaterialDrop = this.RetrieveBestMaterialDrop(undistributedDrops);
            GearDrop bestGearDrop = this.RetrieveBestGearDrop(undistributedDrops);

            // When both lists were empty, the best pack keeps whatever list it already had.
            if (bestGearDrop != null || bestMaterialDrop != null)
            {
                this.m_bestDropsPack.Drops = new List<Drop>();

                if (bestMaterialDrop != null)
                    this.m_bestDropsPack.Drops.Add(bestMaterialDrop);

                if (bestGearDrop != null)
                    this.m_bestDropsPack.Drops.Add(bestGearDrop);
            }
        }

        // Gather remaining drops in DropSource
        public void DistributeBonusDrops(ref List<Drop> drops)
        {
            // Replaces the bonus list, then moves the caller's drops into it in their current
            // order, leaving the caller's list empty.
            this.m_bonusDropsPack.Drops = new List<Drop>();

            while (drops.Count > 0)
            {
                this.m_bonusDropsPack.AddDrop(drops[0]);
                drops.RemoveAt(0);
            }
        }

        /// <summary>
        /// Scans every entry of list 0 as a GearDrop and keeps the first of any equal maxima, since
        /// only a strictly greater CompareTo replaces the current best. When the list is empty the
        /// result is null, and removing null then changes nothing.
        /// </summary>
        private GearDrop RetrieveBestGearDrop(Dictionary<int, List<Drop>> undistributedDrops)
        {
            GearDrop bestGearDrop = null;

            // Get undistributed weapons
            List<Drop> gearDrops = undistributedDrops[0];

            // Find best weapon
            foreach (GearDrop gearDrop in gearDrops)
            {
                if (bestGearDrop == null || gearDrop.CompareTo(bestGearDrop) > 0)
                {
                    bestGearDrop = gearDrop;
                }
            }

            // If we have a weapon to give
            gearDrops.Remove(bestGearDrop);

            return bestGearDrop;
        }

        /// <summary>
        /// Same scan over list 1 cast to MaterialDrop; returns null and leaves the list unchanged
        /// when it is empty.
        /// </summary>
        private MaterialDrop RetrieveBestMaterialDrop(Dictionary<int, List<Drop>> undistributedDrops)
        {
            MaterialDrop bestMaterialDrop = null;

            // Get undistributed essences
            List<Drop> materialDrops = undistributedDrops[1];

            // Find best essence
            foreach (MaterialDrop materialDrop in materialDrops)
            {
                if (bestMaterialDrop == null || materialDrop.CompareTo(bestMaterialDrop) > 0)
                {
                    bestMaterialDrop = materialDrop;
                }
            }

            // If we have an essence to give
            materialDrops.Remove(bestMaterialDrop);

            return bestMaterialDrop;
        }

        // Distribute at least 1 for each source
        private void _DistributeMinDrops(int floorIndex, ref Dictionary<int, List<Drop>> undistributedDrops)
        {
            //On test tower, we don't want to distribute far to nearer stuff.
            if (m_dropsWeightByFloor[floorIndex] == 0.0f)
                return;

            // For each drop type and each source type with a non-zero minimum, every pack of that
            // type takes that many drops from the head of the undistributed list. Example: three
            // chests on this floor with a minimum of 1 for coins remove the first three coin
            // drops.
            const int dropTypeCount = (int)DropType.Count;
            const int gameplayElementTypeCount = (int)GameplayElementType.Count;

            for (int dropTypeIndex = 0; dropTypeIndex < dropTypeCount; ++dropTypeIndex)
            {
                Dictionary<DropsPack, float> sourcePackChances = new Dictionary<DropsPack, float>();
                for (int sourceTypeIndex = 0; sourceTypeIndex < gameplayElementTypeCount; ++ sourceTypeIndex)
                {
                    int minimumDropCount = this.m_distributionData.GetSourcePickingData((GameplayElementType)sourceTypeIndex).GetMinDrop((DropType)dropTypeIndex);

                    if (minimumDropCount == 0)
                        continue;

                    int undistributedDropsCount = undistributedDrops[dropTypeIndex].Count;

                    // Packs are served in creation order and drops in list order, so the earliest
                    // undistributed drops go to the first packs.
                    for (int packIndex = 0, packCount = m_sourceDropPacksDictionary[sourceTypeIndex].Count; packIndex < packCount; ++packIndex)
                    {
                        DropsPack currentPack = m_sourceDropPacksDictionary[sourceTypeIndex][packIndex];

                        for (int minDropIterator = minimumDropCount; minDropIterator > 0; --minDropIterator)
                        {
                            Drop currentDrop = undistributedDrops[dropTypeIndex][0];
                            currentPack.AddDrop(currentDrop);

                            undistributedDrops[dropTypeIndex].RemoveAt(0);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Gives this floor a share of each drop type equal to its weight over the weights of this
        /// floor and all later ones. Example: weights {1, 1, 2} and 40 coin drops: floor 0 takes
        /// round(40*1/4)=10, floor 1 takes round(30*1/3)=10, floor 2 takes round(20*2/2)=20. This
        /// relies on floors being processed in increasing order on the same pool.
        /// </summary>
        private void _DistributeRemainingDrops(int floorIndex, ref Dictionary<int, List<Drop>> undistributedDrops)
        {
            const int dropTypeCount = (int)DropType.Count;
            const int gameplayElementTypeCount = (int)GameplayElementType.Count;

            int[] dropCountByDropType = new int[dropTypeCount];
            float weight = 0;

            for (int i = floorIndex; i < m_dropsWeightByFloor.Length; i++)
                weight += m_dropsWeightByFloor[i];

            // When every remaining floor weighs zero, nothing is distributed here.
            if (weight == 0)
                return;

            weight = m_dropsWeightByFloor[floorIndex] / weight;

            for (int i = 0; i < dropTypeCount; ++i)
            {
                // gets the undistributed drop count by dropType * percentage of drops per floor
                dropCountByDropType[i] = Mathf.RoundToInt(undistributedDrops[i].Count * weight);
            }

            for (int dropTypeIndex = 0; dropTypeIndex < dropTypeCount; ++dropTypeIndex)
            {
                // Every pack on the floor competes with its source type's chance for this drop
                // type, and packs with zero chance are left out by CreateRandomTable. Packs are
                // distinct objects, so each one is its own key.
                Dictionary<DropsPack, float> sourcePackChances = new Dictionary<DropsPack, float>();
                for (int sourceTypeIndex = 0; sourceTypeIndex < gameplayElementTypeCount; ++sourceTypeIndex)
                {
                    float dropChance = this.m_distributionData.GetSourcePickingData((GameplayElementType)sourceTypeIndex).GetDropChance((DropType)dropTypeIndex);

                    for (int packIndex = 0; packIndex < m_sourceDropPacksDictionary[sourceTypeIndex].Count; ++packIndex)
                        sourcePackChances.Add(m_sourceDropPacksDictionary[sourceTypeIndex][packIndex], dropChance);
                }

                List<KeyThresholdPair<DropsPack>> randomTable = new List<KeyThresholdPair<DropsPack>>();

                DropTools.CreateRandomTable(sourcePackChances, ref randomTable);

                // Each drop goes to one independently drawn pack, so a pack can receive several
                // drops of a type or none.
                for (int dropTypeCountIterator = 0; dropTypeCountIterator < dropCountByDropType[dropTypeIndex]; ++dropTypeCountIterator)
                {
                    Drop currentDrop = undistributedDrops[dropTypeIndex][0];
                    DropsPack currentPack = DropTools.GetFromRandomTable(randomTable, this.RNG);
                    currentPack.AddDrop(currentDrop);
                    undistributedDrops[dropTypeIndex].RemoveAt(0);
                }

            }
        }

        /// <summary>
        /// Hands out packs of a type one at a time in creation order, removing each so no two
        /// sources share one. Throws when DistributeDrops has not rebuilt the dictionary since the
        /// last Initialize or Reset; returns null once every pack of the type is taken.
        /// </summary>
        public DropsPack RetrieveDropsPack(GameplayElementType sourceType)
        {
            int sourceTypeInt = (int)sourceType;


            if (!m_sourceDropPacksDictionary.ContainsKey(sourceTypeInt))
                throw new KeyNotFoundException("No entry in m_sourceDropPacksDictionary for GameplayElementType \"" + sourceType.ToString() + "\"");

            List<DropsPack> packs = m_sourceDropPacksDictionary[sourceTypeInt];

            if (packs.Count <= 0)
                return null;

            DropsPack result = packs[0];
            packs.RemoveAt(0);

            return result;
        }
        

    }
}
