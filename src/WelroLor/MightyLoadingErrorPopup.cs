using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// The loading screen's popup telling that a dungeon's content could not be loaded; shown and
	/// hidden through its GameObject by MightyAssetBundleManager.
	/// </summary>
	public class MightyLoadingErrorPopup : MonoBehaviour
	{
	}
}
