/*
 * Asset describing one affix: the events that activate it, its assignment rules, and up to
 * c_MaxUpgradeLevel upgrade levels. Static helpers load a definition by GUID from the asset
 * database and fetch the description text for a level.
 */
namespace WelroLor
{
    using System;
    using UnityEngine;

    /// <summary>
    /// An affix definition is the base definition of an affixe
    /// </summary>
    public class AffixDefinition : MightyScriptableObject
    {
        public const int c_MaxUpgradeLevel = 3;
        public AffixActivationEvent[] ActivationEvents;

        //  Assignation information
        public AffixAssignmentParameters AssignmentParams;

        //	Affix Data 
        public uint AffixIndex;			// unique index of Affix within manager array
        public AffixUpgrade[] AffixLevels = new AffixUpgrade[c_MaxUpgradeLevel];
        public string RawDescription = "UNDEFINED";

        public static AffixDefinition LoadAffixDefinition(string affixGUID)
        {
            return (AffixDefinition)global::MightyDatabase<string, string, MightyScriptableObject>.GetAsset(affixGUID, "Data/AssetDatabase");
        }

        public static string GetAffixDescriptionFormat(string affixGUID, int affixLevel)
        {
            // Level 0 is treated as level 1. Levels 0 and 1 both read description index 0, and
            // level 3 reads index 2.
            if (affixLevel == 0)
                affixLevel++;

            return global::MightyAffixDatabase.GetAffixDescription(affixGUID, affixLevel - 1);
        }

        public override string ToString()
        {
            // Passing level 0 shows the first level's description.
            return string.Format("[{0}] {1}", name, GetAffixDescriptionFormat(Guid, 0));
        }
    }
}
