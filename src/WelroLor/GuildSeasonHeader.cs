/*
 * Header shared by the guild season pages. It shows the season name and its start or end time, and
 * it marks the open page by disabling that page's navigation button. The chapter and war effort
 * pages set CurrentPage from their Start methods, and RefreshUi redraws from the season data of
 * the base class's m_guild. The four button handlers open the chapter, ranking, chat and endless
 * views through OnlineMainProcess.
 */
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public sealed class GuildSeasonHeader : GuildPlayerClanBaseMenu
    {
        private CurrentPageType m_currentPage;

        [SerializeField] private Text m_seasonNameText;
        [SerializeField] private Text m_endsInText;
        [SerializeField] private Text m_hasBegunText;
        [SerializeField] private Button m_chapterButton;
        [SerializeField] private Button m_endlessButton;
        [SerializeField] private Button m_rankingButton;
        [SerializeField] private Button m_chatButton;

        public CurrentPageType CurrentPage
        {
            get
            {
                return m_currentPage;
            }
            set
            {
                // Each assignment calls ContentUpdated, the same handler that guild Changed events
                // call in this code, so the buttons follow the new page.
                m_currentPage = value;
                ContentUpdated();
            }
        }

        public enum CurrentPageType
        {
            Chapter,
            Endless,
            Ranking,
            Chat,
            None,
        }

        public override void RefreshUi()
        {
            base.RefreshUi();

            // All four buttons are enabled first so only the current page's button ends up
            // disabled. None leaves all four enabled.
            m_chapterButton.interactable = true;
            m_endlessButton.interactable = true;
            m_rankingButton.interactable = true;
            m_chatButton.interactable = true;

            switch(CurrentPage)
            {
                case CurrentPageType.Chapter:
                    m_chapterButton.interactable = false;
                    break;
                case CurrentPageType.Endless:
                    m_endlessButton.interactable = false;
                    break;
                case CurrentPageType.Ranking:
                    m_rankingButton.interactable = false;
                    break;
                case CurrentPageType.Chat:
                    m_chatButton.interactable = false;
                    break;
            }


            SeasonInfo season = m_guild.SeasonInfo;

            m_seasonNameText.text = season.Name;
            // Checked in this order: a finished season shows when it ended, a started one shows
            // the time left, and otherwise the time until it starts is shown.
            if (season.HasFinished)
            {
                m_hasBegunText.text = "Has Ended";
                m_endsInText.text = "Ended " + season.FinishIn;
            }
            else if (season.HasStarted)
            {
                m_hasBegunText.text = "Has Begun";
                m_endsInText.text = "Ends In : " + season.FinishIn;
            }
            else
            {
                m_hasBegunText.text = "Will Begin";
                m_endsInText.text = "Begins In : " + season.StartIn;
            }

            // This runs after the page switch, so it alone decides the endless button. An inactive
            // endless mode always disables it, and an active one enables it even on the Endless
            // page.
            if (season.Endless.IsActive)
            {
                m_endlessButton.interactable = true;
                m_endlessButton.GetComponentInChildren<Text>().text = "Endless";
            }
            else
            {
                m_endlessButton.interactable = false;
                m_endlessButton.GetComponentInChildren<Text>().text = "(Locked)" + "\n";
            }
        }

        public void OnChapterButtonClicked()
        {
            // Chapter and ranking views take the guild id; chat and endless take none.
            OnlineMainProcess.Instance.ViewChapter(m_guild.GuildId);
        }

        public void OnRankingButtonClicked()
        {
            OnlineMainProcess.Instance.RankGuild(m_guild.GuildId);
        }

        public void OnChatButtonClicked()
        {
            OnlineMainProcess.Instance.ViewChat();
        }

        public void OnEndlessButtonClicked()
        {
            OnlineMainProcess.Instance.ViewEndless();
        }
    }
}
