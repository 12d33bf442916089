using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Common frame of the guild pages that sit inside the season layout: it holds the season
    /// header, whose current tab each page sets when it starts.
    /// </summary>
    public sealed class GuildDefaultPage : MonoBehaviour
    {
        [SerializeField] private GuildSeasonHeader m_guildSeasonHeader;

        public GuildSeasonHeader GuildSeasonHeader { get { return m_guildSeasonHeader; } }
    }
}
