/*
 * Data asset for one castle: an ordered quest list, element, name localization id and heal potion
 * count, with CastleId returning the inherited Guid.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
    public sealed class CastleData : MightyScriptableObject
    {
        public List<QuestData> Quests;
        public int CustomHealPotionCount = -1;

        public GearElement Element;
        public string NameLocalizationId;

        public string CastleId
        {
            get
            {
                return Guid;
            }
        }

        public CastleData()
            : base()
        {
            Quests = new List<QuestData>();
        }

        /// <summary>
        /// The byte index limits lookups to the first 256 quests; an index at or past Count throws
        /// IndexOutOfRangeException, e.g. index 3 with 3 quests.
        /// </summary>
        public QuestData GetQuest(byte index)
        {
            if (Quests.Count <= index)
            {
                throw new System.IndexOutOfRangeException("index " + index + " is out of range.");
            }

            return Quests[index];
        }
    }
}
