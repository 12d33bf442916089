/*
 * Base for quest buttons that cache their MenuQuestSelectionButtonVisual in Awake and route its
 * Button's click to the subclass's SelectQuest.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
  [RequireComponent(typeof(MenuQuestSelectionButtonVisual))]
  public abstract class MenuQuestSelectionButton : MonoBehaviourExtended
    {
        protected MenuQuestSelectionButtonVisual m_visual;

        public UnityEngine.UI.Button Button { get { return m_visual.Button; } }

        private void Awake()
        {
            m_visual = GetComponent<MenuQuestSelectionButtonVisual>();
        }

        public virtual void Refresh()
        {
            // Clear any existing click events added by menu systems.
            m_visual.Button.onClick.RemoveAllListeners();
            // Removing listeners first means repeated Refresh calls leave SelectQuest registered
            // once rather than stacking.
            m_visual.Button.onClick.AddListener(SelectQuest);
        }

        public abstract void SelectQuest();
    }
}
