using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Endless tab of the guild season: tells whether today is an endless day and opens the war
    /// effort only then.
    /// </summary>
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildEndlessMenu : GuildTargetClanBaseMenu
    {
        [SerializeField] private Text m_statusText;
        [SerializeField] private Button m_warEffortButton;

        public void Start()
        {
            gameObject.GetComponent<GuildDefaultPage>().GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Endless;
        }

        /// <summary>
        /// Before the season data arrives the endless is shown closed.
        /// </summary>
        public override void RefreshUi()
        {
            base.RefreshUi();

            SeasonInfo season = m_guild.SeasonInfo;
            bool isActive = season != null && season.Endless.IsActive;

            m_statusText.text = isActive ? "Endless is open" : "Endless is closed";
            m_warEffortButton.interactable = isActive;
        }

        public void OnWarEffortButtonClicked()
        {
            OnlineMainProcess.Instance.ViewWarEffort();
        }
    }
}
