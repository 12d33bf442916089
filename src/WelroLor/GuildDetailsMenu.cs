using System;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// One guild's page: its name, description and member count, and the list that
    /// OnlineMainProcess.StateName asks for ("Members", "Bans", "Applications" or "Invitations";
    /// anything else lists the members) for the guild OnlineMainProcess.TargetGuildId.
    /// </summary>
    public sealed class GuildDetailsMenu : GuildSelectedClanAndPlayerBaseMenu
    {
        private const int PAGE_SIZE = 50;

        [SerializeField] private Text m_guildNameText;
        [SerializeField] private Text m_descriptionText;
        [SerializeField] private Text m_membersCountText;
        [SerializeField] private Text m_listTitleText;
        [SerializeField] private GameObject m_scrollViewContent;
        [SerializeField] private GameObject m_profileListItem;

        private MightyOnlineGuild.SearchType m_searchType;

        /// <summary>
        /// The id and list are read before the base builds and requests the guild, and the list's
        /// first page is added to that request.
        /// </summary>
        public override void OnEnable()
        {
            OnlineMainProcess mainProcess = OnlineMainProcess.Instance;
            GuildId = mainProcess.TargetGuildId;
            if (!Enum.TryParse(mainProcess.StateName, out m_searchType))
            {
                m_searchType = MightyOnlineGuild.SearchType.Members;
            }

            base.OnEnable();

            m_guild.ClearRequestMembers();
            m_guild.AddRequestMembers(m_searchType, 0, PAGE_SIZE);
        }

        public override void RefreshUi()
        {
            base.RefreshUi();

            m_guildNameText.text = m_guild.Name;
            m_descriptionText.text = m_guild.Description;
            m_membersCountText.text = string.Format("{0}/{1}", m_guild.MembersCount, m_guild.MaxMembersCount);
            m_listTitleText.text = m_searchType.ToString();

            m_scrollViewContent.transform.DestroyChildren();

            MightyProfileCollection collection = GetCollection();
            int end = Math.Min(collection.Count, collection.Offset + collection.Limit);
            for (int index = collection.Offset; index < end; ++index)
            {
                GameObject row = InstantiateInGameObject(m_scrollViewContent, m_profileListItem);
                row.GetComponentInChildren<Text>().text = GetRowText(collection, index);
                row.SetActive(true);
            }
        }

        /// <summary>
        /// Join button: a player who may enter the guild joins it, then its members show again,
        /// the player among them.
        /// </summary>
        public void OnJoinButtonClicked()
        {
            long guildId = m_guild.GuildId;
            GuildService service = OnlineMainProcess.GuildService;
            if (service.CanEnter(guildId))
            {
                service.Enter(guildId).MainThreadThen += () => OnlineMainProcess.Instance.ListMember(guildId);
            }
        }

        /// <summary>
        /// Settings button: a player whose role may edit the guild opens its settings page.
        /// </summary>
        public void OnSettingsButtonClicked()
        {
            if (OnlineMainProcess.GuildService.CanEdit(m_guild.GuildId))
            {
                OnlineMainProcess.Instance.EditGuild(m_guild.GuildId);
            }
        }

        private MightyProfileCollection GetCollection()
        {
            switch (m_searchType)
            {
                case MightyOnlineGuild.SearchType.Bans:
                    return m_guild.Bans;
                case MightyOnlineGuild.SearchType.Invitations:
                    return m_guild.Invitations;
                case MightyOnlineGuild.SearchType.Applications:
                    return m_guild.Applications;
                default:
                    return m_guild.Members;
            }
        }

        /// <summary>
        /// Members show their role, invitations who sent them, e.g. "Ann (Leader)" or
        /// "Bob (invited by Ann)".
        /// </summary>
        private string GetRowText(MightyProfileCollection collection, int index)
        {
            string name = collection.GetName(index);
            switch (m_searchType)
            {
                case MightyOnlineGuild.SearchType.Members:
                    return string.Format("{0} ({1})", name, collection.GetRole(index));
                case MightyOnlineGuild.SearchType.Invitations:
                    return string.Format("{0} (invited by {1})", name, collection.GetInviterName(index));
                default:
                    return name;
            }
        }
    }
}
