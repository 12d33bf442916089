/*
 * Base for quest selection menus that add one T button component to each button visual built by
 * the sibling MenuQuestSelectionVisual, then let subclasses wire each button by its index. Awake
 * caches the visual; Start resets it and creates the buttons, so the visual's own Awake must
 * already have filled ButtonVisuals. Refresh re-runs every button's Refresh, and OnDestroy removes
 * the added components.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
  [RequireComponent(typeof(MenuQuestSelectionVisual))]
  public abstract class MenuQuestSelection<T> : MonoBehaviourExtended
    where T : MenuQuestSelectionButton
  {
        #region Protected Fields
        protected MenuQuestSelectionVisual m_visual;
        protected List<T> m_questButtons;
        #endregion

        #region Public Properties
        public MenuQuestSelectionVisual Visual { get { return m_visual; } }
        public List<T> QuestButtons { get { return m_questButtons; } }
        #endregion

        #region Unity Built-In Methods
        protected virtual void Awake()
        {
            m_visual = GetComponent<MenuQuestSelectionVisual>();
        }

        protected virtual void Start()
        {
            m_visual.ResetVisual();
            InitializeQuestButtons();
        }

        private void OnDestroy()
        {
            var n = m_questButtons.Count;
            // Walks the list backward, destroying each added button component rather than its
            // GameObject, and then clears the list.
            for (int i = n - 1; i >= 0; i--)
            {
                Destroy(m_questButtons[i]);
            }
            m_questButtons.Clear();
        }
        #endregion

        #region Private Methods
        private void InitializeQuestButtons()
        {
            // create a quest button for each quest button visual
            var questButtonVisuals = m_visual.ButtonVisuals;
            var count = questButtonVisuals.Count;
            m_questButtons = new List<T>(count);
            foreach (var questButtonVisual in questButtonVisuals)
            {
                // Create the quest button.
                var questButton = questButtonVisual.gameObject.AddComponent<T>();

                m_questButtons.Add(questButton);
                // The index passed is the button's position in m_questButtons, which matches the
                // order of ButtonVisuals; for example, the third visual gets index 2.
                InitializeQuestButton(questButton, m_questButtons.Count - 1);
            }
        }

        protected abstract void InitializeQuestButton(T questButton, int questButtonIndex);
        #endregion

        #region Public Methods
        public void Show()
        {
            m_visual.Show();
        }

        public void Hide()
        {
            m_visual.Hide();
        }

        public void Refresh()
        {
            RefreshQuestButtons();
        }

        public virtual void RefreshQuestButtons()
        {
            foreach (var button in m_questButtons)
            {
                button.Refresh();
            }
        }

        /// <summary>
        /// questIndex indexes m_questButtons directly, so it must be below the number of button
        /// visuals.
        /// </summary>
        public UnityEngine.UI.Button GetQuestButton(int questIndex)
        {
            return m_questButtons[questIndex].Button;
        }
        #endregion
    }
}
