/*
 * Shows and hides a popup by switching its CanvasGroup's alpha and raycast blocking, and starts it
 * hidden from Awake; a delegate stored by SetGoToMenuButtonCallback runs when GoToNextMenu is
 * called.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;


namespace WelroLor
{

    /// <summary>
    /// Ensures a CanvasGroup exists for Awake to fetch.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    sealed public class MenuMetascoreWarningPopup : MonoBehaviourExtended
    {

        [Header("UI Elements")]
        [SerializeField]
        private Button  m_closeButton;

        [SerializeField]
        private Button  m_goToMenuButton;
        public Button   GoToMenuButton { get { return m_goToMenuButton; } }
        [SerializeField]
        private Text    m_goToMenuButtonLabel;

        [SerializeField]
        private Button  m_continueButton;
        [SerializeField]
        private Text    m_continueButtonLabel;

        [SerializeField]
        private Text    m_content;


        private CanvasGroup             m_canvasGroup;
        private GoToNextMenuDelegate    m_goToNextMenuDelegate;
        

        void Awake()
        {
            m_canvasGroup = GetComponent<CanvasGroup>();

            // Must follow the GetComponent call, since Hide uses m_canvasGroup.
            Hide();
        }


        public void Show()
        {
            m_canvasGroup.alpha             = 1f;
            m_canvasGroup.blocksRaycasts    = true;
        }
        public void Hide()
        {
            m_canvasGroup.alpha             = 0f;
            // Without turning off raycast blocking, the invisible popup would still catch clicks.
            m_canvasGroup.blocksRaycasts    = false;
        }


        public void SetGoToMenuButtonCallback( GoToNextMenuDelegate goToNextMenuDelegate)
        {
            m_goToNextMenuDelegate = goToNextMenuDelegate;
        }
        public void GoToNextMenu()
        {
            // Does nothing if no callback was set, or if null was passed.
            if (m_goToNextMenuDelegate != null)
            {
                m_goToNextMenuDelegate();
            }
        }


    }
}
