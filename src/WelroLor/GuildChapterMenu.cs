/*
 * The three setters only set the dirty flag; Update redraws everything at most once per change,
 * and only once ChapterInfo is set. Each redraw destroys the old objective rows and builds new
 * ones from the template, so the rows always match the current flags and chapter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// One chapter of the guild season. Collapsed it shows the name and state; expanded, the
    /// title, description and reward; with the objectives expanded too, one row per objective.
    /// </summary>
    public sealed class GuildChapterMenu : MonoBehaviour
    {
        [SerializeField] private Text m_nameText;
        [SerializeField] private Text m_stateText;
        [SerializeField] private GameObject m_details;
        [SerializeField] private Text m_titleText;
        [SerializeField] private Text m_descriptionText;
        [SerializeField] private Text m_rewardText;
        [SerializeField] private GameObject m_objectivesContent;
        [SerializeField] private GameObject m_objectiveTemplate;

        private ChapterInfo m_chapterInfo;
        private bool m_isExpanded;
        private bool m_isObjectiveExpanded;
        /// <summary>
        /// Starts true so the first frame with a chapter set draws it.
        /// </summary>
        private bool m_dirty = true;

        public ChapterInfo ChapterInfo
        {
            get { return m_chapterInfo; }
            set { m_chapterInfo = value; m_dirty = true; }
        }

        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set { m_isExpanded = value; m_dirty = true; }
        }

        public bool IsObjectiveExpanded
        {
            get { return m_isObjectiveExpanded; }
            set { m_isObjectiveExpanded = value; m_dirty = true; }
        }

        public void OnExpandClicked()
        {
            IsExpanded = !IsExpanded;
        }

        public void OnObjectiveExpandClicked()
        {
            IsObjectiveExpanded = !IsObjectiveExpanded;
        }

        private void Update()
        {
            // Without a chapter the flag stays set, so drawing happens as soon as one is assigned.
            if (!m_dirty || m_chapterInfo == null)
            {
                return;
            }
            // Cleared before drawing, so a setter called during the redraw still asks for another
            // pass.
            m_dirty = false;

            m_nameText.text = m_chapterInfo.Name;
            m_stateText.text = GetStateText(m_chapterInfo);

            // The detail texts below are filled even when the details are hidden.
            m_details.SetActive(m_isExpanded);
            m_titleText.text = m_chapterInfo.Title;
            m_descriptionText.text = m_chapterInfo.Description;
            // A RewardGp of 250 shows as "250 GP".
            m_rewardText.text = string.Format("{0} GP", m_chapterInfo.RewardGp);

            // Old rows are destroyed on every redraw, even when objectives are hidden, so no stale
            // rows remain.
            m_objectivesContent.transform.DestroyChildren();
            // Collapsing the chapter hides the objectives but keeps IsObjectiveExpanded, so
            // expanding the chapter again shows them again.
            bool showObjectives = m_isExpanded && m_isObjectiveExpanded;
            m_objectivesContent.SetActive(showObjectives);
            if (showObjectives && m_chapterInfo.Objectives != null)
            {
                foreach (ObjectiveInfo objective in m_chapterInfo.Objectives)
                {
                    GameObject row = GuildBaseMenu.InstantiateInGameObject(m_objectivesContent, m_objectiveTemplate);
                    row.GetComponent<GuildSeasonObjectiveListItem>().SetObjective(objective);
                    // Rows are activated only after SetObjective, so they never show empty.
                    row.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Cleared before current, current before available; a chapter not yet open tells when it
        /// opens.
        /// </summary>
        private static string GetStateText(ChapterInfo chapterInfo)
        {
            if (chapterInfo.IsCleared)
            {
                return "Cleared";
            }
            if (chapterInfo.IsCurrent)
            {
                return "Current";
            }
            if (chapterInfo.IsAvailable)
            {
                return "Available";
            }
            // An AvailableInHours of 3 shows as "Available in 3h".
            return string.Format("Available in {0}h", chapterInfo.AvailableInHours);
        }
    }
}
