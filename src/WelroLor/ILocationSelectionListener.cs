/*
 * Listener notified of a selected location as a key and value string pair.
 */
namespace WelroLor
{
	public interface ILocationSelectionListener
	{
		void OnLocationSelected(string key, string value);
	}
}
