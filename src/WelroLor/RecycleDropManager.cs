using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Defines the gear recycling results
    /// </summary>
    [Serializable]
    public class RecycleDropManager : DropManager
    {
        /// <summary>
        /// Material drops are merged after generation so repeated materials show as grouped stacks.
        /// </summary>
        public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            base.GenerateDrops(dropResults);
            RegroupMaterialDrops();
        }

        /// <summary>
        /// Compute potential recycle results from given gear element and rank level
        /// This is an alternative compute method which guarantee to collect every possible drop
        /// This method also limit material drop by a given count for each unique material so they would not conflicts with other possible decomposition display
        /// </summary>
        /// <param name="gear"></param>
        /// <param name="recycleResults"></param>
        /// <param name="materialLimit">Limit of each unique material</param>
        public void ComputePotentialRecycleResults(Gear gear, ref GearRecycleResults recycleResults, int materialLimit)
        {
            GearRecycleData recycleData = GearRecycleData.LoadRecycleData(gear.Element, gear.RankLevel);

            // add all soft currency
            recycleResults.AddSoftCurrency(recycleData.SoftCurrencyMax);

            // take [material limit] of each unique material
            int materialsLength = Math.Min(materialLimit, recycleData.PotentialMaterials.Length);
            for (int i = 0; i < materialsLength; ++i)
            {
                var materialId = recycleData.PotentialMaterials[i];
                MaterialType materialType;
                MaterialElement materialElement;

                if (!GearMaterial.GetMaterialDataFromID(materialId, out materialType, out materialElement))
                {
                    // Unknown ids stop the whole preview instead of being skipped.
                    throw new Exception("invalid material id : " + materialId);
                }

                // add 1 material for each unique material
                recycleResults.AddMaterial(materialType, materialElement, 1);
            }
        }

        /// <summary>
        /// Compute recycle results from given gear element and rank level using data
        /// </summary>
        /// <param name="gear"></param>
        /// <param name="recycleResults"></param>
        public void ComputeRecycleResults(Gear gear, ref GearRecycleResults recycleResults)
        {
            recycleResults.Clear();

            GearRecycleData recycleData = GearRecycleData.LoadRecycleData(gear.Element, gear.RankLevel);
            // Previous results are cleared before tables load so repeated recycles never add up.
            UndistributedDrops.Clear();
            Initialize();
            LoadDropTables(recycleData.DropDefinitions);
            GenerateDrops();

            // Assumes UndistributedDrops has 10 type lists, indices 0 to 9.
            for( int l = 0; l < 10; ++ l )
            {
                foreach (Drop drop in UndistributedDrops[l])
                {
                    recycleResults.AddDrop(drop);
                }
            }
        }
    }
}
