/*
 * Pause screen for story levels. It registers with the parent UI manager, shows the current
 * quest's texts, and on pause entry moves the shared drop cards into its layout slots.
 * SetMightyCardList must hand over the card list before NotifyPauseEnter runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	[RequireComponent(typeof(CanvasGroup))]
	public class StoryPauseUI : MonoBehaviour, PauseUI, IMightyIngameLootCardContainer
	{
		[SerializeField]
		private Text m_questText;
		[SerializeField]
		private Text m_dungeonText;

		[SerializeField]
		private Transform[] m_dropLayoutSlots;
		[System.NonSerialized]
		private List<MightyCard> m_dropCards;

		private CanvasGroup m_canvasGroup;

		//-------------------------------------------------------------

		private void Awake()
		{
			GetComponentInParent<MightyUIManager>().RegisterPauseUI(this);
			m_canvasGroup = GetComponent<CanvasGroup>();
		}

		private void Start()
		{
			EmptyMightyLevel lCurrentLevel = MightyBaseGame.Instance.CurrentLevel;
			// Levels with the default castle id keep the texts as authored; other levels show the
			// quest's name and description localization ids.
			if (lCurrentLevel.CastleId != "DefaultCastleId")
			{
				QuestData lCurrentQuest = MightyGlobalData.Instance.CurrentLevelDesc.GetQuestData();
				m_questText.text = lCurrentQuest.NameLocalizationId;
				m_dungeonText.text = lCurrentQuest.DescriptionLocalizationId;
			}
		}

		public void NotifyPauseEnter()
		{
			for (int i = 0; i < m_dropCards.Count; i++)
			{
				// Card i goes to slot i, so there must be at least as many slots as cards.
				AttachAndDisplayMightyCard(m_dropCards[i], m_dropLayoutSlots[i]);
			}
		}

		private static void AttachAndDisplayMightyCard(MightyCard card, Transform slot)
		{
			card.transform.SetParent(slot, false);
			RectTransform lCardRectTransform = card.GetComponent<RectTransform>();
			lCardRectTransform.localScale = Vector3.one;
			card.gameObject.SetActive(true);
		}

		public void SetMightyCardList(List<MightyCard> cards)
		{
			m_dropCards = cards;
		}

		public void SetInteractable(bool interactable)
		{
			m_canvasGroup.interactable = interactable;
		}
	}
}
