/*
 * A settings popup that uses two sliders as on/off switches for music and sound effects and shows
 * the application version. Each time the popup opens, the sliders are set from SettingsManager to
 * 1 or 0. Moving a slider past 0.5 turns the setting on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class InGameSettings : MonoBehaviour
    {
        [SerializeField]
        private Slider m_musicSlider;

        [SerializeField]
        private Slider m_SFXSlider;

        [SerializeField]
        private Text m_versionLabel;

        private void Start()
        {
            string text = "";
            text += "Version : " + Application.version;

            m_versionLabel.text = text;
        }

        private void Initialize()
        {
            SettingsManager settings = SettingsManager.Instance;

            m_musicSlider.value = (settings.MusicEnabled ? 1 : 0);
            m_SFXSlider.value = (settings.SFXEnabled ? 1 : 0);
        }

        public void OnMusicChanged()
        {
            bool musicEnabled = m_musicSlider.value > 0.5;
            SettingsManager.Instance.MusicEnabled = musicEnabled;
        }

        public void OnSoundsChanged()
        {
            bool soundEnabled = m_SFXSlider.value > 0.5;
            SettingsManager.Instance.SFXEnabled = soundEnabled;
        }

        public void ShowPopup()
        {
            this.gameObject.SetActive(true);
            // Runs after activation so the sliders show the current settings each time the popup
            // opens.
            Initialize();
        }

        public void HidePopup()
        {
            this.gameObject.SetActive(false);
        }
    }
}
