using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Country picker: one row per country of the guild service's list, built on first show from
    /// the row template. The picked code and name go to the listener given to Show.
    /// </summary>
    public sealed class GuildLocationPopup : MonoBehaviour, ILocationSelectionListener
    {
        [SerializeField] private GameObject m_scrollViewContent;
        [SerializeField] private GameObject m_locationListItem;

        private ILocationSelectionListener m_listener;
        private bool m_isFilled;

        public static void Show(GameObject canvas, ILocationSelectionListener listener)
        {
            GuildLocationPopup popup = canvas.GetComponentInChildren<GuildLocationPopup>(true);
            popup.m_listener = listener;
            popup.Fill();
            popup.gameObject.SetActive(true);
        }

        /// <summary>
        /// The choice is forwarded after the popup hides, and the popup stays alive for the next
        /// show.
        /// </summary>
        public void OnLocationSelected(string code, string text)
        {
            gameObject.SetActive(false);
            m_listener.OnLocationSelected(code, text);
        }

        public void OnCancelClicked()
        {
            gameObject.SetActive(false);
        }

        private void Fill()
        {
            if (m_isFilled)
            {
                return;
            }
            m_isFilled = true;

            foreach (var country in OnlineMainProcess.GuildService.CountryService)
            {
                GameObject item = GuildBaseMenu.InstantiateInGameObject(m_scrollViewContent, m_locationListItem);
                GuildLocationListItem locationItem = item.GetComponent<GuildLocationListItem>();
                locationItem.CountryCode = country.Key;
                locationItem.CountryName = country.Value;
                locationItem.Listener = this;
                item.SetActive(true);
            }
        }
    }
}
