/*
 * Drives one popup GameObject that warns before a quest is entered, in one of two modes. The
 * challenging mode shows an explanation coloured by difficulty and CANCEL/YES buttons, which
 * report the choice through a callback. The impossible mode shows the required metascore and a
 * single OK button. Each Show method activates the popup, switches which detail sections are
 * visible, rewrites the title and text, hides all buttons and then re-enables only the ones it
 * needs. Every shown button hides the popup on click and then runs its optional callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	public class QuestDifficultyPopup : MonoBehaviour
	{
		#region Inspector fields

		[Header("Common")]
		[SerializeField]
		private Text m_popupNameText = null;
		[SerializeField]
		private Text m_explanationText = null;

		[Header("Challenging")]
		[SerializeField]
		private RectTransform m_challengingDetails = null;
		[SerializeField]
		private RectTransform m_challengingUpgradeButtonContainer = null;

		private const string c_popupNameChallenging = "Be careful!";
		private const string c_popupExplanationChallengingFormat = "The status of the quest is <color={0}>{1}</color>, you may have difficulty to finish it. If you're not sure about it, you can also upgrade your gear.";

		[Header("Impossible")]
		[SerializeField]
		private RectTransform m_impossibleDetails = null;
	
		[SerializeField]
		private Text m_requiredMetascoreText = null;
	
		private const string c_popupNameImpossible = "None shall pass!";
		private const string c_popupExplanationImpossible = "The status of the quest is <color=#DF0008>impossible</color> because your might is currently too low!";

		[Header("Buttons")]
		[SerializeField]
		private Button[] m_buttons;
		#endregion
		
		#region Popup Content
		private static Dictionary<int, string> s_difficultyColor = new Dictionary<int, string>
		{
			{ (int)MightyMenuSystem.DungeonMetascoreDifficulty.Hard,	"#E77100" },
			{ (int)MightyMenuSystem.DungeonMetascoreDifficulty.Impossible,	"#DF0008" },
		};

		public void ShowChallenging(MightyMenuSystem.DungeonMetascoreDifficulty difficulty, Action<bool> onChallengingChoiceDone)
		{
			_ShowPopup();
			m_impossibleDetails.gameObject.SetActive(false);
			m_challengingDetails.gameObject.SetActive(true);
			m_challengingUpgradeButtonContainer.gameObject.SetActive(true);

			SetPopupName(c_popupNameChallenging);

			string difficultyText = MightyMenuSystem.GetDungeonDifficultyText(difficulty);
			// The dictionary indexer throws for any difficulty that has no entry, so only Hard and
			// Impossible may be passed here.
			string difficultyColor = s_difficultyColor[(int)difficulty];
			string popupExplanation = string.Format(c_popupExplanationChallengingFormat, difficultyColor, difficultyText);

			SetPopupExplanation(popupExplanation);
	
			HideButtons();
			// Indices 0 and 1 are positions in m_buttons, so that array must hold at least two
			// buttons. Each callback runs after the popup has already been hidden.
			ShowButtons(0, "CANCEL", () =>
			{
				onChallengingChoiceDone(false);
			});
			ShowButtons(1, "YES", () =>
			{
				onChallengingChoiceDone(true);
			});
		}

		/// <summary>
		/// Passing true includes inactive objects, so the button is still found while
		/// ShowImpossible has the container hidden.
		/// </summary>
		public Button ChallengingUpgradeButton
		{
			get
			{
				return m_challengingUpgradeButtonContainer.GetComponentInChildren<Button>(true);
			}
		}

		public void ShowImpossible(uint requiredMetascore)
		{
			_ShowPopup();
			m_challengingDetails.gameObject.SetActive(false);
			m_challengingUpgradeButtonContainer.gameObject.SetActive(false);
			m_impossibleDetails.gameObject.SetActive(true);

			SetPopupName(c_popupNameImpossible);
			SetPopupExplanation(c_popupExplanationImpossible);

			HideButtons();
			
			// With no callback, clicking OK only hides the popup.
			ShowButtons(0, "OK");
		
			m_requiredMetascoreText.text = NumberFormatter.Format(requiredMetascore, ( SingletonMonoBehaviour<MightyMenuSystem>.Instance ).MetascoreTextFormat);

		}

		/// <summary>
		/// Hides the popup, then acts as a click on the footer's hero button by invoking its
		/// onClick listeners directly.
		/// </summary>
		public void RedirectToHeroMenu()
		{
			_HidePopup();
			(SingletonMonoBehaviour<MightyMenuSystem>.Instance).FooterButtonReferences.HeroButton.onClick.Invoke();
		}
		#endregion

		#region UI Functions
		private void _ShowPopup()
		{
			gameObject.SetActive(true);
		}

		/// <summary>
		/// The callback runs after deactivation, so it sees the popup already hidden.
		/// </summary>
		private void _HidePopup(Action onHidden = null)
		{
			gameObject.SetActive(false);

			if (onHidden != null)
				onHidden();
		}

		private void SetPopupName(string text)
		{
			m_popupNameText.text = text;
		}

		private void SetPopupExplanation(string text)
		{
			m_explanationText.text = text;
		}

		private void HideButtons()
		{
			foreach (Button button in m_buttons)
				button.gameObject.SetActive(false);
		}
	
		private void ShowButtons(int buttonIndex, string buttonName, Action onClicked = null)
		{
			Button button = m_buttons[buttonIndex];
			button.gameObject.SetActive(true);

			// Each button needs a direct child named Text that carries a Text component.
			Transform text = button.transform.FindChild("Text");
			Text buttonText = text.GetComponent<Text>();
			buttonText.text = buttonName;
		
			// Listeners are cleared first because the same buttons are reused; otherwise callbacks
			// from earlier Show calls would fire again.
			button.onClick.RemoveAllListeners();

			button.onClick.AddListener(delegate () 
				{
				_HidePopup(onClicked);
				});
		}
		#endregion
	}
}
