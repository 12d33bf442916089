/*
 * Banner picker popup. Awake fills a scroll view with one entry per banner name and registers the
 * popup as each entry's listener, so a pick reaches the popup, which passes it on to its own
 * Listener and hides. Show fetches the popup page from the guild menu, sets the caller's listener
 * and activates it.
 */
using Rendavio;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildBannerPopup : MonoBehaviour, IBannerSelectionListener
    {
        [SerializeField]
        GameObject m_scrollViewContent;

        [SerializeField]
        GameObject m_menuItem;

        public IBannerSelectionListener Listener { get; set; }

        public void OnBannerSelected(string bannerName)
        {
            // The pick is forwarded before the popup hides.
            Listener.OnBannerSelected(bannerName);
            gameObject.SetActive(false);
        }

        void Awake()
        {
            // Builds 100 entries, for i from 0 to 99 inclusive; the 000 format pads the index, so
            // i = 7 gives "guild_icon007".
            for (int i = 0; i <= 99; i++)
            {
                GameObject item = Instantiate(m_menuItem, Vector3.zero, Quaternion.identity);
                GuildBannerListItem script = item.GetComponent<GuildBannerListItem>();
                script.BannerName = string.Format("guild_icon{0:000}", i);
                script.Listener = this;
                // Passing false keeps the item's local position instead of its world position, and
                // the scale is then reset to one.
                item.transform.SetParent(m_scrollViewContent.transform, false);
                item.transform.localScale = Vector3.one;
                item.SetActive(true);
            }
        }

        public void OnCancelClicked()
        {
            gameObject.SetActive(false);
        }

        public static void Show(GameObject parent, IBannerSelectionListener listener)
        {
            GameObject dialogObject = SingletonMonoBehaviour<MightyMenuSystem>.Instance.GuildMenu.GetPage<GuildBannerPopup>();
            GuildBannerPopup script = dialogObject.GetComponent<GuildBannerPopup>();
            script.Listener = listener;
            // If the page has never been active, this activation runs Awake, which builds the
            // list.
            dialogObject.SetActive(true);
        }
    }
}
