/*
 * Drives the loading screen before a scene switch. Start takes the overlay from the global data,
 * hides the progress texts and popups, and picks the target scene. A story load with a ready level
 * description turns into a rift or tutorial load according to the game mode, and supplies the
 * quest's preset variation GUID and a random tip. The coroutine then waits, unloads the current
 * preset variation, and loads the new one if a GUID was found. It falls back to the menu when that
 * variation cannot be found afterwards, and finally asks the main process to load the chosen
 * scene.
 */
namespace WelroLor
{
	using Rendavio;
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;

    /// <summary>
    /// Load scene state.
    /// </summary>
	public class MightyLoadSceneData : MonoBehaviourExtended
	{
		/// <summary>
		/// Delay handed to WaitForSeconds at the start of the coroutine, before anything is
		/// unloaded or loaded.
		/// </summary>
		[SerializeField]
		private float m_waitBeforeLoad;

		/// <summary>
		/// This need overlay
		/// </summary>
		MightyFancyFadeOverlay m_overlayRef;
		/// <summary>
		/// These getters read through m_overlayRef, so they work only after Start has assigned it.
		/// </summary>
		private Text TipsText { get { return m_overlayRef.Tips; } }
		private Text LoadingLabelText { get { return m_overlayRef.LoadingLabel; } }
		private Text LoadingValueText { get { return m_overlayRef.LoadingValue; } }
		private Text SubProgressionLabel { get { return m_overlayRef.DownloadingLabel; } }
		private Text SubProgressionValueText { get { return m_overlayRef.DownloadingValue; } }
		private MightyLoadingDownloadPopup DownloadPopup { get { return m_overlayRef.DownLoadPopup; } }
		private MightyLoadingErrorPopup ErrorPopup { get { return m_overlayRef.ErrorPopup; } }

		string[] m_temporaryTips = {
			"Tip: Make sure you upgrade your gear to get better stats!",
			"Tip: Check out the Shop to get awesome loot from magical chest!",
			"Tip: Skills are meant to work together – find the best combination which suits your playstyle.",
			"Tip: The weapon you equip defines your playstyle.",
			"Tip: Tap ANYWHERE on the screen to perform an attack.",
			"Tip: Skills refill as you attack enemies.",
			"Tip: Play Dungeons in harder difficulty modes to discover better loot!",
			"Tip: Some upgrades may require specific Materials hidden within specific Dungeons.",
			"Tip: Don’t forget to complete Daily Quest to get more XP and rewards!"
		};

        [SerializeField]
        private ScenesIndex m_sceneId = ScenesIndex.Game_Story;

		private void Start()
		{
			m_overlayRef = SingletonMonoBehaviour<MightyGlobalData>.Instance.FancyFade;
            
			// Start with the value and sub-progression texts and both popups hidden; the same
			// objects are handed to the loaders in the coroutine.
			LoadingValueText.enabled = false;
			SubProgressionLabel.enabled = false;
			SubProgressionValueText.enabled = false;
			DownloadPopup.gameObject.SetActive(false);
			ErrorPopup.gameObject.SetActive(false);

			// Stays null unless a story load has an initialized level description, and then the
			// coroutine skips preset loading.
			string presetVariationGUID = null;

			if (m_sceneId == ScenesIndex.Game_Story)
			{
				if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
				{
					MightyGlobalData globalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;

					if (globalData.CurrentLevelDesc.Initialized)
					{
						if (globalData.CurrentLevelDesc.GameMode == GameModes.Rift)
						{
							m_sceneId = ScenesIndex.Game_Rift;
						}
						else if (globalData.CurrentLevelDesc.GameMode == GameModes.Tutorial)
						{
							m_sceneId = ScenesIndex.Game_Tutorial;
						}

						QuestData questData = globalData.CurrentLevelDesc.GetQuestData();
						presetVariationGUID = questData.PresetVariationInfoGUID;

						TipsText.enabled = true;
						// Random.Range with ints excludes the upper bound, so with nine tips the
						// index runs from 0 to 8.
						TipsText.text = m_temporaryTips[UnityEngine.Random.Range(0, m_temporaryTips.Length)];
					}
				}
			}

			StartCoroutine(LoadSceneCoroutine(presetVariationGUID));
		}

		IEnumerator LoadSceneCoroutine(string presetVariationGUID)
		{
			yield return new WaitForSeconds(m_waitBeforeLoad);

			//Unload current PresetVariation if any.
			MightyAssetBundleManager.Instance.UnloadCurrentPresetVariation();

			if (presetVariationGUID != null)
			{
				yield return MightyAssetBundleManager.Instance.LoadPresetVariation(presetVariationGUID, SubProgressionLabel, SubProgressionValueText, DownloadPopup, ErrorPopup);
				// A null lookup after the load counts as failure: the target becomes the menu
				// instead of the game scene.
				if (MightyAssetBundleManager.Instance.GetPresetVariation(presetVariationGUID) == null)
				{
					m_sceneId = ScenesIndex.Menu;

					// Do fade out as we are going back to menu state
					SingletonMonoBehaviour<MightyGlobalData>.Instance.FancyFade.RequestFadeOut(null);
				}
			}

			SingletonMonoBehaviour<MainProcess>.Instance.LoadScene(m_sceneId, LoadingValueText, LoadingLabelText);
		}
	}
}
