using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Message box of the guild screens with an OK button and, when asked, a Cancel button. The
    /// popup object lives, hidden, under the canvas given to Show.
    /// </summary>
    public sealed class GuildMessagePopup : MonoBehaviour
    {
        public enum EButtons
        {
            Ok,
            OkCancel,
        }

        [SerializeField] private Text m_titleText;
        [SerializeField] private Text m_messageText;
        [SerializeField] private GameObject m_cancelButton;

        private Action m_onOk;

        /// <summary>
        /// onOk runs after the popup hides, only for OK; it may be null.
        /// </summary>
        public static void Show(GameObject canvas, string title, string message, EButtons buttons, Action onOk)
        {
            GuildMessagePopup popup = canvas.GetComponentInChildren<GuildMessagePopup>(true);
            popup.m_titleText.text = title;
            popup.m_messageText.text = message;
            popup.m_cancelButton.SetActive(buttons == EButtons.OkCancel);
            popup.m_onOk = onOk;
            popup.gameObject.SetActive(true);
        }

        public void OnOkClicked()
        {
            Action onOk = m_onOk;
            Close();
            if (onOk != null)
            {
                onOk();
            }
        }

        public void OnCancelClicked()
        {
            Close();
        }

        private void Close()
        {
            m_onOk = null;
            gameObject.SetActive(false);
        }
    }
}
