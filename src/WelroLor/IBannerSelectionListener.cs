/*
 * Listener notified with the name of a selected banner, as a string.
 */
namespace WelroLor
{
	public interface IBannerSelectionListener
	{
		void OnBannerSelected(string bannerName);
	}
}
