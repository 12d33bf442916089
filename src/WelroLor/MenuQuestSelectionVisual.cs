using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
  /// <summary>
  /// Owns the quest buttons' shared sprites and colours, builds one button per area and animates
  /// the panel in and out through the Animator's Show and Hide bools.
  /// </summary>
  [RequireComponent(typeof(Animator))]
  public sealed class MenuQuestSelectionVisual : MonoBehaviourExtended
  {
        #region Unity Inspector Fields
        [Header("UI Prefabs")]
        [SerializeField] GameObject m_buttonPrefab;
        [SerializeField] private Sprite m_buttonOff;        // The sprite to use for the button when not unlocked.
        [SerializeField] private Sprite m_buttonNext;       // The sprite to use for the button when it is next.
        [SerializeField] private Sprite m_buttonOn;         // The sprite to use for the button when unlocked.

        [SerializeField] private Sprite m_objectiveOff;     // The sprite to use for the objective when not met.
        [SerializeField] private Sprite m_objectiveOn;      // The sprite to use for the objective when met.

        [Header("UI Elements")]
        [SerializeField] private Transform m_buttonAreasRoot;  // Parent gameobject for the quest buttons.
        [SerializeField] private Color m_objectiveOffColor = Color.white;
        [SerializeField] private Color m_objectiveNextColor = Color.white;
        #endregion

        #region Private Fields

        /// <summary>
        /// Hashes computed once; the Animator needs bool parameters with these exact names.
        /// </summary>
        private static int ANIMATOR_SHOW = Animator.StringToHash("Show");
        private static int ANIMATOR_HIDE = Animator.StringToHash("Hide");

        private Animator m_animator;
        private List<MenuQuestSelectionButtonVisual> m_buttonVisuals;
        #endregion

        #region Public Properties

        public Sprite ButtonOff { get { return m_buttonOff; } }
        public Sprite ButtonNext { get { return m_buttonNext; } }
        public Sprite ButtonOn { get { return m_buttonOn; } }
        public Sprite ObjectiveOff { get { return m_objectiveOff; } }
        public Sprite ObjectiveOn { get { return m_objectiveOn; } }
        public Color ObjectiveOffColor { get { return m_objectiveOffColor; } }
        public Color ObjectiveNextColor { get { return m_objectiveNextColor; } }
        public List<MenuQuestSelectionButtonVisual> ButtonVisuals { get { return m_buttonVisuals; } }
        #endregion

        #region Unity Built-In Methods
        private void Awake()
        {
            // Grab the buttons.
            var count = m_buttonAreasRoot.childCount;
            // One button per direct child of the root; the children's order becomes the quest
            // index order.
            m_buttonVisuals = new List<MenuQuestSelectionButtonVisual>(count);
            for (int i = 0; i < count; i++)
            {
                // Create a copy of the prefab under each button area.
                var buttonArea = m_buttonAreasRoot.GetChild(i);
                var go_button = Instantiate(m_buttonPrefab);
                // The prefab must carry MenuQuestSelectionButtonVisual, or a null is stored and
                // later refreshes fail.
                var buttonVisual = go_button.GetComponent<MenuQuestSelectionButtonVisual>();
                // Passing false keeps the prefab's local layout instead of keeping its world
                // position under the area.
                go_button.transform.SetParent(buttonArea, false);
                
                // Cache the button visual.
                m_buttonVisuals.Add(buttonVisual);
            }

            // Get the animator.
            m_animator = GetComponent<Animator>();
        }
        #endregion

        #region Public Methods
        public void ResetVisual()
        {
            // Activates the panel before its buttons so they show once active in the hierarchy.
            gameObject.SetActive(true);
            foreach (var buttonVisual in ButtonVisuals)
            {
                buttonVisual.ResetVisual();
            }
        }

        public void Show()
        {
            // Animator calls are skipped while inactive, so a Show or Hide issued then is dropped,
            // not queued.
            if (gameObject.activeInHierarchy)
            {
                // Both bools are set each time so the two states never stay true together.
                m_animator.SetBool(ANIMATOR_SHOW, true);
                m_animator.SetBool(ANIMATOR_HIDE, false);
            }
        }

        public void Hide()
        {
            if (gameObject.activeInHierarchy)
            {
                m_animator.SetBool(ANIMATOR_SHOW, false);
                m_animator.SetBool(ANIMATOR_HIDE, true);
            }
        }
        #endregion
    }
}
