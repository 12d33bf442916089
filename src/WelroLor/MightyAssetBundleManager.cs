using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	/// <summary>
	/// Loads the preset variation a quest needs and keeps it until it is unloaded. The asset
	/// bundle database (MightyAssetBundleDatabase) says which asset a GUID is; with no bundles to
	/// download here, that asset is looked for in Resources. When it cannot be found, the error
	/// popup shows for a moment and GetPresetVariation stays null, so the caller takes its own
	/// failure path.
	/// </summary>
	public class MightyAssetBundleManager
	{
		public const float c_errorDisplayDuration = 2f;

		private static MightyAssetBundleManager s_instance = null;

		private string				m_currentGuid		= null;
		private PresetVariationInfo	m_currentVariation	= null;

		public static MightyAssetBundleManager Instance
		{
			get
			{
				if (s_instance == null)
					s_instance = new MightyAssetBundleManager();
				return s_instance;
			}
		}

		/// <summary>
		/// The loaded variation with that GUID, or null.
		/// </summary>
		public PresetVariationInfo GetPresetVariation(string guid)
		{
			return (guid != null && guid == m_currentGuid) ? m_currentVariation : null;
		}

		public void UnloadCurrentPresetVariation()
		{
			m_currentGuid		= null;
			m_currentVariation	= null;
		}

		/// <summary>
		/// A coroutine; progress goes to the two texts (either may be null).
		/// </summary>
		public IEnumerator LoadPresetVariation(string guid, Text progressionLabel, Text progressionValue, MightyLoadingDownloadPopup downloadPopup, MightyLoadingErrorPopup errorPopup)
		{
			SetText(progressionLabel, "Loading");
			SetText(progressionValue, "0%");
			if (downloadPopup != null)
				downloadPopup.gameObject.SetActive(true);

			PresetVariationInfo variation = null;
			string assetName;
			string bundleName;
			if (MightyAssetBundleDatabase.GetAssetInfo(guid, out assetName, out bundleName))
				variation = Resources.Load<PresetVariationInfo>(assetName);

			yield return null;

			if (downloadPopup != null)
				downloadPopup.gameObject.SetActive(false);

			if (variation == null)
			{
				SetText(progressionLabel, "Could not load the dungeon");
				if (errorPopup != null)
				{
					errorPopup.gameObject.SetActive(true);
					yield return new WaitForSeconds(c_errorDisplayDuration);
					errorPopup.gameObject.SetActive(false);
				}
				yield break;
			}

			m_currentGuid		= guid;
			m_currentVariation	= variation;
			SetText(progressionValue, "100%");
		}

		private static void SetText(Text text, string value)
		{
			if (text != null)
				text.text = value;
		}
	}
}
