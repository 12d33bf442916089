/*
 * Shows a shop error popup with a title, a body and a close button, and exposes their Text and
 * Button for callers to fill. Initialize must run first: it caches those components and wires the
 * button to AskClosePopup. AskOpenPopup pushes ClosePopup onto the menu history. ClosePopup hides
 * the popup and runs the close callback once.
 */
using System;
using Rendavio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
    public class ShopErrorPopup : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_title;
        private Text m_titleText;

        [SerializeField]
        private GameObject m_body;
        private Text m_bodyText;

        [SerializeField]
        private GameObject m_closeButton;
        private Text m_closeButtonText;
        private Button m_closeButtonButton;

        public GameObject Popup
        {
            get
            {
                return gameObject;
            }
        }

        public Text TitleText
        {
            get
            {
                return m_titleText;
            }
        }

        public Text BodyText
        {
            get
            {
                return m_bodyText;
            }
        }

        public Text ButtonText
        {
            get
            {
                return m_closeButtonText;
            }
        }

        public Action CloseCallback;

        public Button Button
        {
            get
            {
                return m_closeButtonButton;
            }
        }

        public void Initialize()
        {
            m_titleText = m_title.GetComponent< Text >();
            m_bodyText = m_body.GetComponent< Text >();
            m_closeButtonButton = m_closeButton.GetComponent< Button >();
            m_closeButtonText = m_closeButton.GetComponentInChildren< Text >();


            // Clearing first means repeated Initialize calls do not stack close handlers.
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(
               () => AskClosePopup()
            );
            
         
        }
        
        public void AskOpenPopup(Action onClose = null)
        {
            // The callback is replaced even if the popup is already open, so the latest caller's
            // callback runs on close.
            CloseCallback = onClose;
            if (!gameObject.activeSelf)
            {
                OpenPopup();
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                menuSystem.HistoryPush( 1 , ClosePopup );
            }
        }

        public void OpenPopup()
        {
            gameObject.SetActive( true );
        }
            
        public void AskClosePopup()
        {
            if (gameObject.activeSelf)
            {
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                menuSystem.HistoryPop();
            }
        }

        public void ClosePopup()
        {
            gameObject.SetActive( false );

            if (CloseCallback != null)
            {
                CloseCallback.Invoke();
                // Cleared after running so the callback fires only once for each open.
                CloseCallback = null;
            }
        }
    }
}
