/*
 * Holds the recycle payout data for one gear element and rank level (drop definitions, a soft
 * currency range and potential material names) as an asset loaded from Resources by a name built
 * from the element and rank.
 */
using System;
using UnityEngine;
using Rendavio;

namespace WelroLor
{  
    public class GearRecycleData : MightyScriptableObject
    {
        static private string s_resourcesRelativePath = "Data/GearRecycleData/";
        [NonSerialized]
        static public string DataPath = "Assets/Resources/" + s_resourcesRelativePath;

        public MightyDropDefinition[] DropDefinitions;

        public uint SoftCurrencyMin;
        public uint SoftCurrencyMax;

        public string[] PotentialMaterials;

        public static string CreateName(string gearElementName, int rankLevel)
        {
            // Element X at rank 3 gives GearRecycleData_X_3; LoadRecycleData builds the asset path
            // from this name.
            return string.Format("GearRecycleData_{0}_{1}", gearElementName, rankLevel);
        }

        public static GearRecycleData LoadRecycleData(GearElement element, int rankLevel)
        {
            string resourcesRelativePath = s_resourcesRelativePath + CreateName(element.ToString(), rankLevel);
            GearRecycleData data = Resources.Load<GearRecycleData>(resourcesRelativePath);

            if (null != data)
            {
                return data;
            }

            // A missing asset throws instead of returning null, so callers always get data.
            throw new Exception("No GearRecycleData found for Element " + element + " and Rank Level " + rankLevel);
        }
    }
}
