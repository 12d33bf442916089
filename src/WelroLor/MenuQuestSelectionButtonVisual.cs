using System.Runtime.CompilerServices;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
  /// <summary>
  /// One quest button: lock, level numeral and objective stars, driven by the selection visual's
  /// sprites and colours.
  /// </summary>
  [RequireComponent(typeof(Button))]
  public class MenuQuestSelectionButtonVisual : MonoBehaviourExtended
    {
        #region Private Fields
        /// <summary>
        /// Numerals exist for indices 0 to 4 only; an unlocked button with a higher quest index
        /// throws.
        /// </summary>
        private static string[] s_numberToRoman = new string[] { "I", "II", "III", "IV", "V"};

        private Button m_MainButton;
        private Image m_button;
        private Text m_text;
        #endregion

        #region Unity Inspector Fields
        [SerializeField] private Image m_lock;   // The lock toggled when the level is locked or not.
        [SerializeField] private Image[] m_Objectives;    // The stars toggled when the objective is met or not.
        #endregion

        #region Unity Built-In Methods
        private void Awake()
        {
            // Grab the button image and the text.
            m_button = GetComponent<Image>();
            m_MainButton = GetComponent<Button>();

            // Search through the children to find the text.
            m_text = GetComponentInChildren<Text>();
        }
        #endregion

        #region Public Methods
        public void ResetVisual()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// areObjectivesUnlocked must be at least as long as the star array, read only when
        /// unlocked; isNext swaps in the next-quest sprite and colour.
        /// </summary>
        public void Refresh(MenuQuestSelectionVisual questSelection, int questIndex, 
            bool isActive, bool isUnlocked, bool isNext,
            bool[] areObjectivesUnlocked)
        {
            // Toggle the button visibility.
            if (!isActive)
            {
                // Inactive buttons return early, leaving lock, text and stars from the last
                // refresh untouched.
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            // The button should be interactable if unlocked.
            m_MainButton.interactable = isUnlocked;

            // Toggle between locked and unlocked background image.
            if (isUnlocked)
            {
                m_button.sprite = isNext ? questSelection.ButtonNext : questSelection.ButtonOn;

                // Hide the lock.
                m_lock.gameObject.SetActive(false);

                // Show the level name.
                m_text.gameObject.SetActive(true);
                // Index 0 shows "I", 2 shows "III".
                m_text.text = s_numberToRoman[questIndex];

                // Toggle each objective.
                for (var i = 0; i < m_Objectives.Length; ++i)
                {
                    // Enable the objective.
                    m_Objectives[i].gameObject.SetActive(true);

                    // Determine if it has been met.
                    var isActiveObjective = areObjectivesUnlocked[i];
                    // Met stars use plain white so the sprite's own colours show; unmet ones are
                    // tinted.
                    if (isActiveObjective)
                    {
                        m_Objectives[i].sprite = questSelection.ObjectiveOn;
                        m_Objectives[i].color = Color.white;
                    }
                    else
                    {
                        m_Objectives[i].sprite = questSelection.ObjectiveOff;
                        m_Objectives[i].color = isNext ? questSelection.ObjectiveNextColor : questSelection.ObjectiveOffColor;
                    }
                }
            }
            else
            {
                // Locked buttons show neither numeral nor stars, so objective flags are ignored
                // here.
                m_button.sprite = questSelection.ButtonOff;

                // Show the lock and hide the level name.
                m_lock.gameObject.SetActive(true);
                m_text.gameObject.SetActive(false);
                
                // Hide each objective.
                for (var i = 0; i < m_Objectives.Length; ++i)
                {
                    // Hide the objective.
                    m_Objectives[i].gameObject.SetActive(false);
                }
            }
        }
        #endregion

        #region Public Properties
        public Button Button
        {
            get { return m_MainButton; }
        }
        #endregion
    }
}
