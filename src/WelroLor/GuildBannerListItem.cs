/*
 * One selectable banner entry: assigning BannerName looks up that banner's texture through the
 * guild service and shows it on a child image, and a click forwards the stored name to Listener.
 */
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public sealed class GuildBannerListItem : MonoBehaviour
    {
        public IBannerSelectionListener Listener { get; set; }

        string m_bannerName;

        public string BannerName
        {
            get { return m_bannerName;  }
            set {
                m_bannerName = value;
                GuildService service = OnlineMainProcess.GuildService;
                var texture = service.BannerService.GetImage(value);
                // The image is found by child path on every assignment, so the prefab needs a
                // Button/RawImage child or this line throws.
                RawImage imageRaw = gameObject.transform.Find("Button/RawImage").GetComponent<RawImage>();
                imageRaw.texture = texture;
            }
        }

        public void OnButtonClicked()
        {
            // Listener has to be set before the first click.
            Listener.OnBannerSelected(BannerName);
        }
    }
}
