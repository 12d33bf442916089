/*
 * On Start the page tells its season header that Ranking is the current page. RefreshUi rebuilds
 * the list with a single row for m_guild, with its index and reward shown, and writes the guild's
 * season rank.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Season ranking tab: the target guild's row with its rank and reward, and its rank in the
    /// current season.
    /// </summary>
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildRankingMenu : GuildTargetClanBaseMenu
    {
        [SerializeField] private GameObject m_scrollViewContent;
        [SerializeField] private GameObject m_guildListItem;
        [SerializeField] private Text m_seasonRankText;

        public void Start()
        {
            gameObject.GetComponent<GuildDefaultPage>().GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Ranking;
        }

        public override void RefreshUi()
        {
            base.RefreshUi();

            // The list is emptied first, so each refresh leaves exactly one row.
            m_scrollViewContent.transform.DestroyChildren();

            GameObject row = InstantiateInGameObject(m_scrollViewContent, m_guildListItem);
            GuildListItem guildListItem = row.GetComponent<GuildListItem>();
            guildListItem.Guild = m_guild;
            guildListItem.IndexEnabled = true;
            guildListItem.RewardEnabled = true;
            // Update is called directly so the row is filled before it is shown.
            guildListItem.Update();
            row.SetActive(true);

            SeasonInfo season = m_guild.SeasonInfo;
            // The rank text is empty when the guild has no season info.
            m_seasonRankText.text = season != null ? season.GuildRank.ToString() : string.Empty;
        }
    }
}
