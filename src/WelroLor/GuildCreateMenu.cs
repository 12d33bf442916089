using Rendavio.Online;
using Rendavio.Online.Guild;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Guild creation page: the settings form starts empty, and a created guild opens on its
    /// member list.
    /// </summary>
    public sealed class GuildCreateMenu : GuildBaseMenu
    {
        private GameObject m_canvas;
        [SerializeField] private GuildSettings m_guildSettings;

        public override void OnEnable()
        {
            base.OnEnable();
            m_canvas = GameObject.Find("/MenuUI");

            m_guildSettings.gameObject.SetActive(true);
            // The form's guild has no server id (-1), so Revert gives a blank guild.
            m_guildSettings.Revert();
        }

        /// <summary>
        /// Name and location are required; a player who may not create a guild is told so and
        /// nothing is sent.
        /// </summary>
        public void OnCreateButtonClicked()
        {
            if (!m_guildSettings.AreAllFieldsValid)
            {
                GuildMessagePopup.Show(m_canvas, "Create", "A guild needs a name and a location.", GuildMessagePopup.EButtons.Ok, null);
                return;
            }

            m_guildSettings.Apply();
            AsyncValue<CreateResult> res = m_guildSettings.Guild.Create();
            if (res == null)
            {
                GuildMessagePopup.Show(m_canvas, "Create", "You cannot create a guild now.", GuildMessagePopup.EButtons.Ok, null);
                return;
            }

            // The result names the new guild; the player's guild keeps polling while the menu runs
            // and its request settles only in gameplay, so it is not waited on.
            res.MainThreadThen += () => OnlineMainProcess.Instance.ListMember(res.Value.GuildId);
        }

        public void OnCancelButtonClicked()
        {
            OnlineMainProcess.Instance.SearchGuild();
        }
    }
}
