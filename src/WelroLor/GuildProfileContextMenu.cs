using System;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Actions on one player's profile: open the profile or its details. Without a profile id
    /// (the player is offline) only the offline notice and the close button are shown.
    /// </summary>
    public sealed class GuildProfileContextMenu : MonoBehaviour
    {
        [SerializeField] private GameObject m_profileActions;
        [SerializeField] private GameObject m_offlineNotice;

        private string m_profileId;
        private Action m_onClosed;

        /// <summary>
        /// onClosed runs when the menu closes, whichever way; it may be null.
        /// </summary>
        public static void Show(GameObject canvas, string profileId = null, Action onClosed = null)
        {
            GuildProfileContextMenu menu = canvas.GetComponentInChildren<GuildProfileContextMenu>(true);
            menu.m_profileId = profileId;
            menu.m_onClosed = onClosed;

            bool hasProfile = profileId != null;
            menu.m_profileActions.SetActive(hasProfile);
            menu.m_offlineNotice.SetActive(!hasProfile);
            menu.gameObject.SetActive(true);
        }

        public void OnViewProfileClicked()
        {
            string profileId = m_profileId;
            Close();
            OnlineMainProcess.Instance.ViewProfile(profileId);
        }

        public void OnViewDetailsClicked()
        {
            string profileId = m_profileId;
            Close();
            OnlineMainProcess.Instance.ViewProfileDetails(profileId);
        }

        public void OnCloseClicked()
        {
            Close();
        }

        private void Close()
        {
            Action onClosed = m_onClosed;
            m_onClosed = null;
            m_profileId = null;
            gameObject.SetActive(false);
            if (onClosed != null)
            {
                onClosed();
            }
        }
    }
}
