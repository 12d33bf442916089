/*
 * Holds one display description per stat and resolves them by exact, case-sensitive name, so stat
 * enum names from ToString and the literals DPS and Metascore map to fields.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class ListGearStatsUiDescription
    {
        public GearStatUiDescription STR;
        public GearStatUiDescription CHC;
        public GearStatUiDescription CHD;
        public GearStatUiDescription HP;
        public GearStatUiDescription DEF;
        public GearStatUiDescription BLOCK;
        public GearStatUiDescription DPS;
        public GearStatUiDescription Metascore;

        /// <summary>
        /// Any name outside the eight cases throws ArgumentOutOfRangeException instead of returning
        /// null, so callers never receive a missing description.
        /// </summary>
        public GearStatUiDescription GetStatUiDescription(string statName)
        {
            switch (statName)
            {
                case "STR":
                    return STR;
                case "CHC":
                    return CHC;
                case "CHD":
                    return CHD;
                case "HP":
                    return HP;
                case "DEF":
                    return DEF;
                case "BLOCK":
                    return BLOCK;
                case "DPS":
                    return DPS;
                case "Metascore":
                    return Metascore;

                default:
                    throw new ArgumentOutOfRangeException("Unknown statistic \"" + statName + "\"");
            }
        }
    }
}
