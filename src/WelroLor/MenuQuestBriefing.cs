using UnityEngine;
using UnityEngine.UI;

using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Base for the briefing of one quest: the play button starts it once energy allows, and the
	/// previous and next buttons move to the adjacent quest. Subclasses supply the quest source.
	/// </summary>
	[RequireComponent(typeof(MenuQuestBriefingVisual))]
	public abstract class MenuQuestBriefing : MonoBehaviourExtended
	{
		#region protected data members

		protected MenuQuestBriefingVisual m_visual;

		#endregion // protected data members

		#region public properties

		public MenuQuestBriefingVisual Visual { get { return m_visual; } }
		public Button PlayButton { get { return m_visual.PlayButton; } }

		#endregion // public properties

		#region public methods

		/// <summary>
		/// Listeners are cleared before adding, so repeated Initialize calls do not stack
		/// handlers.
		/// </summary>
		public virtual void Initialize()
		{
			if (!m_visual)
			{
				m_visual = GetComponent<MenuQuestBriefingVisual>();
			}

			m_visual.PlayButton.onClick.RemoveAllListeners();
			m_visual.PlayButton.onClick.AddListener(StartButtonPressed);

			m_visual.NextDungeonButton.onClick.RemoveAllListeners();
			m_visual.NextDungeonButton.onClick.AddListener(SelectNextQuest);
		}

		public void ShowBriefing()
		{
			m_visual.Show();
		}

		public void HideBriefing()
		{
			m_visual.Hide();
		}

		#endregion // public methods

		#region protected methods

		protected virtual void Awake()
		{
			m_visual = GetComponent<MenuQuestBriefingVisual>();
		}

		protected abstract void StartButtonPressed();

		protected abstract void StartQuest();

		protected abstract void SelectAdjacentQuest(int offset);

		protected void SelectPreviousQuest()
		{
			SelectAdjacentQuest(-1);
		}

		protected void SelectNextQuest()
		{
			SelectAdjacentQuest(1);
		}

		/// <summary>
		/// Starts the quest when the player's energy covers energyCost, spending it (and on the
		/// online profile too when online); otherwise the energy popup opens in its not-enough
		/// state and nothing starts.
		/// </summary>
		protected void RequestStartQuestWithEnergy(int energyCost)
		{
			EnergyManager.Instance.RequestConsumeEnergy(energyCost, () =>
			{
				if (energyCost > 0 && OnlineMainProcess.Instance.IsOnline)
				{
					OnlineMainProcess.Instance.PlayerProfile.ConsumeEnergy(energyCost);
				}
				StartQuest();
			}, error => SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnergyPopup.OpenPopup(true));
		}

		#endregion // protected methods
	}
}
