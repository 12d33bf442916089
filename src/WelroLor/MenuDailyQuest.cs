/*
 * Drives the daily quest menu. ManualStart creates padding and entry rows under both sections.
 * OpenMenu shows the menu, fills the daily section from the progression monitor's sorted current
 * quests, hides the quest notification marker and pushes CloseMenu onto the menu history. A row's
 * button either redirects to a footer menu for an unfinished quest or claims a finished one, then
 * refreshes the remaining rows and checks for a level up. Update polls the monitor's time span
 * every frame, shows it, and rebuilds the list once it reaches zero.
 */
using Rendavio;
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MenuDailyQuest : MonoBehaviourExtended
    {
        
        
        #region serializable field

        [SerializeField]
        private DailyQuestSection m_dailySection = null;

        [SerializeField]
        private DailyQuestSection m_guildQuestSection = null;

		[SerializeField]
		private Text m_timerText;
        #endregion serializable field

        private ProgressionMonitor m_progressionMonitor = null;

        #region public functions

        public void ManualStart()
        {
            InstantiatePrefabs(m_dailySection);
            InstantiatePrefabs(m_guildQuestSection);
        }

        public DailyQuestSection DailySection { get { return m_dailySection; } }

        void InstantiatePrefabs(DailyQuestSection section)
        {
            // Prefab, padding and count come from m_dailySection whichever section is passed, so
            // both sections get the same rows; e.g. NbInstances 10 gives 10 padding and 10 entry
            // objects in each.
            GameObject prefab = m_dailySection.Prefab.gameObject;
            GameObject padding = m_dailySection.Padding;
            section.QuestEntries = new List<DailyQuestEntry>(m_dailySection.NbInstances);
            for (int i = 0; i < m_dailySection.NbInstances; i++)
            {
                // Each row is a padding object followed by an entry, both parented under the
                // section with worldPositionStays false, so they keep their local transform
                // values.
                GameObject paddingObject = GameObject.Instantiate(padding, section.transform, false);
                GameObject entryObject = GameObject.Instantiate(prefab, section.transform, false);
                section.QuestEntries.Add(entryObject.GetComponent<DailyQuestEntry>());
            }
        }

        public void OpenMenu()
        {
            gameObject.SetActive(true);

            InitializeDailyQuestTab();

            MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            menuSystem.HideQuestNotificationMarker();
            menuSystem.HistoryPush(0, CloseMenu);
        }

        public void CloseMenu()
        {
            gameObject.SetActive(false);

            MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            menuSystem.RefreshQuestNotificationMarker();
        }

        #endregion public functions

        #region Local functions

        void InitializeDailyQuestTab()
        {
            // Only the daily section is shown; ManualStart builds the guild section's rows, but
            // the section is kept hidden.
            m_guildQuestSection.gameObject.SetActive(false);

            m_progressionMonitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
            // Quests are rechecked before CurrentDailyQuests is read, and the returned list is
            // then sorted in place with the monitor's comparer.
            m_progressionMonitor.CheckDailyQuests();
            List<ProgressionObjective> dailyQuests = m_progressionMonitor.CurrentDailyQuests;
            dailyQuests.Sort(m_progressionMonitor.ObjectiveComparer);

            int activeDailyQuests = 0;
            for (int i = 0; i < m_dailySection.QuestEntries.Count; ++i)
            {
                DailyQuestEntry displayEntry = m_dailySection.QuestEntries[i];

                // active display with objective if possible 
                if (i < dailyQuests.Count)
                {
                    displayEntry.gameObject.SetActive(true);
                    SetupQuestDisplay(displayEntry, dailyQuests[i]);

                    activeDailyQuests++;
                }
                else
                {
                    displayEntry.gameObject.SetActive(false);
                }
            }

            m_dailySection.NoQuestLabel.gameObject.SetActive(activeDailyQuests < 1);
        }

        void SetupQuestDisplay(DailyQuestEntry display, ProgressionObjective quest)
        {
            DailyQuestDescriptor descriptor = m_progressionMonitor.GetDailyQuestDescriptor(quest);
            // The lambda captures this row and its objective, so each click handler acts on its
            // own quest.
            display.SetupFromQuest(quest, descriptor, () => OnQuestButtonClicked(display, quest) );
        }

        void OnQuestButtonClicked(DailyQuestEntry entry, ProgressionObjective objective)
        {
            if (!objective.IsComplete())
            {
                Redirect(entry.m_displayedQuestDescriptor);
            }
            else
            {
                // Store player XP for later check for level up
                MightyPlayerExperience playerXp = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Experience;
                // The level is read before claiming, so a rise caused by the claim can be
                // detected; e.g. level 4 before and 5 after shows the popup for 5.
                UInt16 previousLevel = playerXp.CurrentLevel;

                // Give claim reward
                ProgressionMonitor monitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
                monitor.CompleteDailyQuest(objective);

                // The claimed row is hidden. The loop below refreshes only active rows, so it
                // stays hidden until the tab is rebuilt.
                entry.gameObject.SetActive(false);

                // Check for Level Up
                UInt16 currentPlayerLevel = playerXp.CurrentLevel;
                if (currentPlayerLevel > previousLevel)
                {
                    LevelUpPopup popup = SingletonMonoBehaviour<MightyMenuSystem>.Instance.LevelUpPopup;
                    popup.ShowPopup(currentPlayerLevel, null);
                    popup.Background.color = new Color(0f, 0f, 0f, 0.75f);
                    SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateExperienceUI();
                }

                int activeDailyQuests = 0;
                for (int i = 0; i < m_dailySection.QuestEntries.Count; ++i)
                {
                    if (m_dailySection.QuestEntries[i].gameObject.activeSelf)
                    {
                        DailyQuestEntry displayEntry = m_dailySection.QuestEntries[i];

                        // displayEntry is declared inside the loop, so each lambda captures its
                        // own row. DisplayedQuest is read at click time, and Refresh replaces the
                        // row's old listener.
                        displayEntry.Refresh( () => OnQuestButtonClicked(displayEntry, displayEntry.DisplayedQuest) );

                        activeDailyQuests++;
                    }
                }

                m_dailySection.NoQuestLabel.gameObject.SetActive(activeDailyQuests < 1);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.RefreshQuestNotificationMarker();
            }
        }

        void Redirect(DailyQuestDescriptor qd)
        {
            // Any redirect method other than Story, Shop or Hero does nothing.
            switch (qd.m_redirectMethod)
            {
                case QuestRedirectMethod.Story:
                    _StoryRedirection();
                    break;
                case QuestRedirectMethod.Shop:
                    _ShopRedirection();
                    break;
                case QuestRedirectMethod.Hero:
                    _HeroRedirection();
                    break;
                default:
                    break;
            }
        }

        void _StoryRedirection()
        {
            // Each redirection opens a footer menu named by a string: "Quest", "Shop" or "Hero".
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowMenuFromFooterButton("Quest", null);
        }

        void _ShopRedirection()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowMenuFromFooterButton("Shop", null);
        }

        void _HeroRedirection()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowMenuFromFooterButton("Hero", null);
        }

        void RefreshTimer(TimeSpan timeSpan)
        {
			// Uses TimeSpan's default format, e.g. 5 h 3 min 9 s shows as 05:03:09, with a
			// fraction of a second after it when present and a leading minus when negative.
			m_timerText.text = timeSpan.ToString();
		}

		/// <summary>
		/// Relies on m_progressionMonitor, which InitializeDailyQuestTab sets; OpenMenu calls it
		/// straight after activating the object.
		/// </summary>
		public void Update()
		{
            TimeSpan timeSpan = this.m_progressionMonitor.GetTimeSpan();
			RefreshTimer(timeSpan);
			// While the span is zero or less, quests are rechecked and the tab is rebuilt on every
			// frame until the monitor reports a positive span again.
			if (timeSpan <= TimeSpan.Zero)
			{
				this.m_progressionMonitor.CheckDailyQuests();
				this.InitializeDailyQuestTab();
			}
		}
        #endregion Local functions
    }
}
