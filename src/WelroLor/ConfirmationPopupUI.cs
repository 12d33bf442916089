/*
 * Drives one confirmation popup for quitting or retrying a quest through a manager it registers
 * with on Awake. Each Setup method fills the title and message and rebinds the confirm button to
 * the matching manager action. It also picks which manager callback HidePopup runs: the revive one
 * for a quit opened from revive, the pause one otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class ConfirmationPopupUI : MonoBehaviour
	{
		private const string c_quitTitle = "Quit the quest ?";
		private const string c_quitMessage = "If you quit the quest now, you will lose your progression.";
        private const string c_retryTitle = "Retry the quest ?";
        private const string c_retryMessage = "If you retry the quest now, you will lose your progression.";

		public delegate void ExitConfirmationPopupCallback();

		[SerializeField]
		private MightyUIManager m_managerRef;

		[SerializeField]
		private Text m_titleText;

		[SerializeField]
		private Text m_messageText;

		[SerializeField]
		private Button m_confirmButton;

		private ExitConfirmationPopupCallback m_currentCallback;
		private ExitConfirmationPopupCallback m_pauseCallback;
		private ExitConfirmationPopupCallback m_reviveCallback;

		private void Awake()
		{
			m_managerRef.RegisterConfirmUI(this);
			m_pauseCallback = new ExitConfirmationPopupCallback(m_managerRef.StartPause);
			m_reviveCallback = new ExitConfirmationPopupCallback(m_managerRef.StartRevive);
		}

		public void HidePopup()
		{
			// One of the Setup methods must have run first; before that no callback is set.
			m_currentCallback();
		}

        public void SetupForRetry()
        {
            m_titleText.text = c_retryTitle;
            m_messageText.text = c_retryMessage;

            m_currentCallback = m_pauseCallback;

            // Clearing listeners first keeps exactly one confirm action bound when the same popup
            // is reused for quit and retry.
            m_confirmButton.onClick.RemoveAllListeners();
            m_confirmButton.onClick.AddListener(m_managerRef.RetryButtonPressed);
        }

		public void SetupForQuit(bool fromRevive = false)
		{
			m_titleText.text = c_quitTitle;
			m_messageText.text = c_quitMessage;

			m_confirmButton.onClick.RemoveAllListeners();
			m_confirmButton.onClick.AddListener(m_managerRef.HomeButtonPressed);

			if (fromRevive)
			{
				m_currentCallback = m_reviveCallback;
			}
			else
			{
				m_currentCallback = m_pauseCallback;
			}
		}
	}
}
