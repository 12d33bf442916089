using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// The loading screen's popup shown while a dungeon's content is being fetched; shown and
	/// hidden through its GameObject by MightyAssetBundleManager.
	/// </summary>
	public class MightyLoadingDownloadPopup : MonoBehaviour
	{
	}
}
