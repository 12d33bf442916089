/*
 * Maps asset GUIDs to their asset and bundle names and holds two lists of bundle names, all
 * serialized in one ScriptableObject kept under a Resources folder. Every static accessor calls
 * InitializeInstance first, which loads that asset and caches it in a static field for later
 * calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public class MightyAssetBundleDatabase : ScriptableObject
	{
		[Serializable]
		private class ABDBDictionary : SerializableDictionary<string, BundledAssetInfo>
		{ }

		[Serializable]
		private struct BundledAssetInfo
		{
			public string assetName;
			public string bundleName;
			public string assetType;
		}

		private const string RESOURCE_PATH = "Data/MightyAssetBundleDatabase";
		/// <summary>
		/// Sits under Assets/Resources so that Resources.Load can find the asset by RESOURCE_PATH.
		/// </summary>
		public const string ASSET_PATH = "Assets/Resources/" + RESOURCE_PATH + ".asset";

		private static MightyAssetBundleDatabase instance;

		[SerializeField]
		private ABDBDictionary assetInfos = new ABDBDictionary();
		[SerializeField]
		private List<string> presetAssetBundles = new List<string>();
		[SerializeField]
		private List<string> sharedAssetBundles = new List<string>();

		public static List<string> PresetAssetBundles
		{
			get
			{
				InitializeInstance();
				// Returns the serialized list itself, so changes a caller makes alter the loaded
				// asset's list.
				return instance.presetAssetBundles;
			}
		}

		public static List<string> SharedAssetBundles
		{
			get
			{
				InitializeInstance();
				return instance.sharedAssetBundles;
			}
		}


		/// <summary>
		/// Returns assetName and bundleName using an given asset GUID
		/// </summary>
		/// <param name="guid">GUID of asset</param>
		/// <param name="assetName">Asset Name</param>
		/// <param name="bundleName">Bundle Name</param>
		/// <returns>True if Asset GUID has been found in database, False otherwise</returns>
		public static bool GetAssetInfo(string guid, out string assetName, out string bundleName)
		{
			InitializeInstance();
			if (instance.assetInfos.ContainsKey(guid))
			{
				BundledAssetInfo info = instance.assetInfos[guid];
				assetName = info.assetName;
				bundleName = info.bundleName;
				return true;
			}

			assetName = null;
			bundleName = null;
			return false;
		}

		private static void InitializeInstance()
		{
			if (instance != null)
				return;

			// Resources.Load returns null if no asset exists at that path, and the null check
			// above then retries the load on the next call.
			instance = Resources.Load<MightyAssetBundleDatabase>(RESOURCE_PATH);
		}
	}
}
