using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// One guild in a list: banner, name, members, country and points, with the guild's rank and
    /// a reward block that each list turns on or off. Clicking it opens the guild's members.
    /// </summary>
    public sealed class GuildListItem : MonoBehaviour
    {
        [SerializeField] private RawImage m_bannerRawImage;
        [SerializeField] private Text m_nameText;
        [SerializeField] private Text m_membersText;
        [SerializeField] private Text m_countryText;
        [SerializeField] private Text m_pointsText;
        [SerializeField] private Text m_indexText;
        [SerializeField] private GameObject m_reward;

        public MightyOnlineGuild Guild { get; set; }
        public bool RewardEnabled { get; set; }
        public bool IndexEnabled { get; set; }

        /// <summary>
        /// Public so a list can draw the row at once after setting it up; it also redraws every
        /// frame while the guild's data arrives.
        /// </summary>
        public void Update()
        {
            if (Guild == null)
            {
                return;
            }

            m_bannerRawImage.texture = Guild.BannerImage;
            m_nameText.text = Guild.Name;
            m_membersText.text = string.Format("{0}/{1}", Guild.MembersCount, Guild.MaxMembersCount);
            m_countryText.text = Guild.CountryFull;
            m_pointsText.text = Guild.GuildPoints.ToString();

            m_indexText.gameObject.SetActive(IndexEnabled);
            m_indexText.text = Guild.GuildRank.ToString();
            m_reward.SetActive(RewardEnabled);
        }

        public void OnClicked()
        {
            OnlineMainProcess.Instance.ListMember(Guild.GuildId);
        }
    }
}
