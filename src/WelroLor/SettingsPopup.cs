/*
 * Shows the app version and three on/off settings as sliders. Awake copies the stored settings
 * into the sliders as 0 or 1, and each slider callback writes true back only when its value is
 * above 0.5. Closing, showing and hiding only toggle the popup's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// It handles the following functionalities:
	/// 1. Language.
	/// 2. Notification
	/// 3. Sound and Music
	/// 4. Link to Rate
	/// 5. Link to Credits
	/// 6. Link to Privacy Policy.
	/// </summary>

	public class SettingsPopup : MonoBehaviour
	{
		#region Inspector fields
		[SerializeField] private Slider m_musicSlider;
		[SerializeField] private Slider m_SFXSlider;
		[SerializeField] private Slider m_notificationSlider;
		[SerializeField] private Text m_versionLabel;
		#endregion

		void Start()
		{
			string version = "Version : "+ Application.version;
			m_versionLabel.text = version;
		}

		void Awake()
		{
			SettingsManager settingsManager = SettingsManager.Instance;
			
			m_musicSlider.value = settingsManager.MusicEnabled ? 1 : 0;
			m_SFXSlider.value = settingsManager.SFXEnabled ? 1 : 0;
			m_notificationSlider.value = settingsManager.NotificationEnabled ? 1 : 0;
		}

		#region UI callbacks
		public void OnMusicChanged()
		{
			// The threshold turns any slider value into a boolean: for example, 0.6 enables the
			// setting, while 0.5 or less disables it.
			bool enabled = m_musicSlider.value > 0.5;
			SettingsManager.Instance.MusicEnabled = enabled;
		}

		public void OnSoundsChanged()
		{
			bool enabled = m_SFXSlider.value > 0.5;
			SettingsManager.Instance.SFXEnabled = enabled;
		}

		public void OnNotificationChanged()
		{
			bool enabled = m_notificationSlider.value > 0.5;
			SettingsManager.Instance.NotificationEnabled = enabled;
		}

		public void OnLanguagePressed()
		{
		}
		
		public void OnRatePressed()
		{
		}

		public void OnCreditsPressed()
		{
		}

		public void OnLegalPressed()
		{
		}

		public void OnClosePressed()
		{
			HidePopup();
		}
		#endregion

		#region UI functions
		public void ShowPopup()
		{
			gameObject.SetActive(true);
		}
		public void HidePopup()
		{
			gameObject.SetActive(false);
		}
		#endregion
	}
}
