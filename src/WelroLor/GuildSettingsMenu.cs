/*
 * Edit screen for the player's own guild, wrapping a GuildSettings form. Each time it is enabled
 * the form is reset to the player's guild id, so unsaved edits are dropped. OK applies and commits
 * the form and returns to the member list when the commit finishes. Cancel returns at once, and
 * disband asks for confirmation first.
 */
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using UnityEngine;

namespace WelroLor
{
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildSettingsMenu : GuildBaseMenu
    {
        private GameObject m_canvas;
        [SerializeField] private GuildSettings m_guildSettings;

        public override void OnEnable()
        {
            base.OnEnable();
            m_canvas = GameObject.Find("/MenuUI");

            // Activating the form first means Revert sees it enabled and moves the form's own
            // handler to the new guild object.
            m_guildSettings.gameObject.SetActive(true);
            m_guildSettings.Revert();
            // Set after Revert because Revert keeps the previous id, which is -1 on a new form.
            m_guildSettings.Guild.GuildId = OnlineMainProcess.Instance.PlayerGuild.GuildId;

            // Subscribed after Revert, which replaces Guild; an earlier subscription would stay on
            // the discarded object.
            m_guildSettings.Guild.Changed += ContentUpdated;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            m_guildSettings.Guild.Changed -= ContentUpdated;
        }

        public void OnOkButtonClicked()
        {
            m_guildSettings.Apply();

            AsyncValue<EditResult> res = m_guildSettings.Guild.Commit();
            // A null result means nothing was committed and the screen stays open.
            if (res != null)
            {
                res.MainThreadThen += (() => {
                    OnlineMainProcess mainProcess = OnlineMainProcess.Instance;
                    mainProcess.ListMember(m_guildSettings.Guild.GuildId);
                });
            }
        }

        public void OnCancelButtonClick()
        {
            OnlineMainProcess mainProcess = OnlineMainProcess.Instance;
            // Nothing is committed, and edits stay on the form's guild until the next OnEnable
            // reverts them.
            mainProcess.ListMember(m_guildSettings.Guild.GuildId);
        }

        public void OnDismantleButtonClicked()
        {
            GuildService guildService = OnlineMainProcess.GuildService;
            OnlineMainProcess mainProcess = OnlineMainProcess.Instance;
            GuildMessagePopup.Show(m_canvas, "Disband", "Are you sure you want to disband the guild?", GuildMessagePopup.EButtons.OkCancel, () =>
            {
                var res = guildService.Disband(m_guildSettings.Guild.GuildId);
                res.Then += (() => { });
                res.MainThreadThen += (() =>
                {
                    // Once the guild is disbanded, the profile view opens with a null argument.
                    mainProcess.ViewProfile(null);
                });
            });
        }
    }
}
