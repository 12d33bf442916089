using UnityEngine;

namespace WelroLor
{
    public class SkillData : MightyScriptableObject
    {
        /// <summary>
        /// Filled at run time from m_actionGUID by the load-on-demand system; never serialized.
        /// </summary>
        [System.NonSerialized]
        public MightyActionData ActionData;

        [LoadOnDemand("ActionData")]
        [SerializeField]
        private string m_actionGUID;

        /// <summary>
        /// The icon used to display the action.
        /// </summary>
        public Sprite m_icon;
        /// <summary>
        /// The key to look for A_Description.
        /// </summary>
        public string m_localizationID = "SkillName";
        /// <summary>
        /// The colour of the action.
        /// </summary>
        public Color m_color = Color.white;
        /// <summary>
        /// Level required for the skill to be unlocked.
        /// </summary>
        [Range(1, 3)]
        public byte m_level = 1;

        public string m_rawDescription = "Undefined";

        /// <summary>
        /// Returns the raw text unchanged; no formatting is applied.
        /// </summary>
        public string GetFormattedDescription()
        {
            return m_rawDescription;
        }
    }
}
