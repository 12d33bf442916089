/*
 * Opens the stash menu through the menu system's history, and keeps a marker over the button that
 * shows "!" while the stash is full. ManualStart must run after the menu system singleton exists;
 * it creates the marker and subscribes to equipment changes, which is when the marker's visibility
 * is updated.
 */
namespace WelroLor
{
	using Rendavio;
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public class StashButton : MonoBehaviour
	{
		public void ManualStart()
		{
			if (!SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				throw new Exception("MightyMenuSystem not created. (check singleton orders?)");
			}
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			// The marker is created at m_betterMarkerSpot, and its Text is then searched for
			// including inactive children.
			menuSystem.CreateBetterMaker(m_betterMarkerSpot, out m_betterMarker);
			menuSystem.PlayerEquipmentChangedListeners.Add(this.OnPlayerEquipmentChanged);
			m_betterMarkerText = m_betterMarker.transform.GetComponentInChildren<Text>(true);
			if (null == m_betterMarkerText)
			{
				throw new Exception("dafuq");
			}
		}

		private void OnPlayerEquipmentChanged()
		{
			bool isStashFull = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.IsFull;
			m_betterMarker.SetActive(isStashFull);
			m_betterMarkerText.text = "!";
		}

		/// <summary>
		/// Does nothing if the stash menu is already active, so repeated taps push no extra history
		/// entries. Otherwise it pushes HideStash as the step that closes the menu, then shows it.
		/// </summary>
		public static void _ShowStash()

		{
			if (!SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				throw new Exception("MightyMenuSystem not created. (check singleton orders?)");
			}
			
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			if (menuSystem.StashMenu.gameObject.activeInHierarchy)
			{
				return;
			}
			menuSystem.StartFooterMenu("QuestButton");
			menuSystem.HistoryPush(0, HideStash);

			menuSystem.StashMenu.ShowMenu();
		}

		public void ShowStash()
		{
			StashButton._ShowStash();
		}

		/// <summary>
		/// Static, so it runs without a StashButton instance when the history invokes it.
		/// </summary>
		private static void HideStash()
		{
			if (!SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				throw new Exception("MightyMenuSystem not created. (check singleton orders?)");
			}

			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			menuSystem.StashMenu.HideMenu();
		}


		[SerializeField]
		private RectTransform m_betterMarkerSpot;
		private GameObject m_betterMarker;
		private UnityEngine.UI.Text m_betterMarkerText;
	}
}
