using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Page of gameplay tips, read one at a time from the first; Next wraps to the first after
    /// the last.
    /// </summary>
    public sealed class TipsMenu : MonoBehaviour
    {
        [SerializeField] private Text m_tipText;
        [SerializeField] private string[] m_tips;

        private int m_tipIndex;

        public void ShowTips()
        {
            m_tipIndex = 0;
            RefreshTip();
            gameObject.SetActive(true);
        }

        public void OnNextButtonClicked()
        {
            if (m_tips.Length == 0)
            {
                return;
            }
            m_tipIndex = (m_tipIndex + 1) % m_tips.Length;
            RefreshTip();
        }

        public void OnCloseButtonClicked()
        {
            gameObject.SetActive(false);
        }

        private void RefreshTip()
        {
            m_tipText.text = m_tips.Length > 0 ? m_tips[m_tipIndex] : string.Empty;
        }
    }
}
