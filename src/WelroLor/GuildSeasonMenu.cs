/*
 * Chapter page of the guild season. It fills a scroll list with one chapter menu per chapter of
 * the guild's season and marks itself as the Chapter page in the shared header. It also runs in
 * edit mode, where it shows a single template copy as a layout preview because there is no guild
 * data.
 */
using Rendavio;
using Rendavio.Online.Guild;
using UnityEngine;

namespace WelroLor
{
    [RequireComponent(typeof(GuildDefaultPage))]
    [ExecuteInEditMode]
    public sealed class GuildSeasonMenu : GuildTargetClanBaseMenu
    {
        [SerializeField] private GameObject m_scrollViewContent;
        [SerializeField] private GameObject m_guildChapterMenuTemplate;

        public void Start()
        {
            base.gameObject.GetComponent<GuildDefaultPage>().GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Chapter;
        }

        public override void RefreshUi()
        {
            // Cleared first so each refresh starts from an empty list. In edit mode
            // DestroyChildren removes the items at once.
            m_scrollViewContent.transform.DestroyChildren();

            if (Application.isPlaying)
            {
                SeasonInfo season = m_guild.SeasonInfo;

                // A null season or a null chapter list leaves the list empty.
                if(season != null && season.Chapters != null)
                {
                    foreach(ChapterInfo c in season.Chapters)
                    {
                        GameObject newObj = InstantiateInGameObject(m_scrollViewContent, m_guildChapterMenuTemplate);
                        var chapterMenu = newObj.GetComponent<GuildChapterMenu>();
                        chapterMenu.ChapterInfo = c;
                        // Only the current chapter opens with its details and objectives expanded;
                        // the others keep the template's state.
                        if(c.IsCurrent)
                        {
                            chapterMenu.IsExpanded = true;
                            chapterMenu.IsObjectiveExpanded = true;
                        }

                        newObj.SetActive(true);
                    }
                }
            }
            else
            {
                GameObject newObj = InstantiateInGameObject(m_scrollViewContent, m_guildChapterMenuTemplate);
                newObj.SetActive(true);
            }
        }
    }
}
