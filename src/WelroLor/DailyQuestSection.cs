/*
 * UI references and settings for one quest list. Because of NonSerialized, QuestEntries is not
 * saved with the object and stays null until code assigns it.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class DailyQuestSection : MonoBehaviourExtended
    {
        public Text Title;
        public Text SubTitle;
        public DailyQuestEntry Prefab;
        public GameObject Padding;
        /// <summary>
        /// MenuDailyQuest reads the row count from its daily section only, even when it builds the
        /// guild section.
        /// </summary>
        public int NbInstances = 10;
        public Text NoQuestLabel;

        [NonSerialized]
        public List<DailyQuestEntry> QuestEntries;
    }
}
