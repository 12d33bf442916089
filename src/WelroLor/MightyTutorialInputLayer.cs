/*
 * Provides a CanvasGroup layer that, while activated, catches pointer clicks during the tutorial
 * and reports which underlying button the player tried to press. Both handlers are public
 * delegates that start out pointing at base methods, so other code can replace them. On a click it
 * briefly re-enables menu inputs and raycasts through all UI at the pointer. It passes the first
 * Button without a MightyTutorialButton to onButtonClickAttempt, then disables inputs again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    [RequireComponent(typeof(CanvasGroup))]
	public sealed class MightyTutorialInputLayer : MonoBehaviourExtended, IPointerClickHandler
    {
        private CanvasGroup m_canvasGroup;
        public System.Action<PointerEventData> onPointerClick;
        public System.Action<Button> onButtonClickAttempt;

        /// <summary>
        /// Reused for every click so that no new list is allocated per raycast.
        /// </summary>
        private List<RaycastResult> m_raycastResultsCache;

        private void Awake()
        {
            m_canvasGroup = GetComponent<CanvasGroup>();
            onPointerClick = OnPointerClick_Base;
            onButtonClickAttempt = OnButtonClickAttempt_Base;
            m_raycastResultsCache = new List<RaycastResult>();
        }

        public void Attach(Transform parent)
        {
            transform.SetParent(parent, false);
        }

        public void Detach()
        {
            RectTransform rectTransform = (RectTransform)transform;
            // Anchors are stretched to cover the whole parent before reparenting under the
            // tutorial manager.
            rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
            rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
            transform.SetParent(SingletonMonoBehaviour<MightyTutorialManager>.Instance.transform, false);
        }

        public void Activate()
        {
            // Whether clicks reach this layer depends on blocksRaycasts, and so does whether it
            // shields the UI beneath it.
            m_canvasGroup.blocksRaycasts = true;
        }

        public void Deactivate()
        {
            m_canvasGroup.blocksRaycasts = false;
        }

        private void OnPointerClick_Base(PointerEventData eventData)
        {
            MightyMenuSystem system = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            system.EnableInputs();
            EventSystem.current.RaycastAll(eventData, m_raycastResultsCache);
            foreach (var raycastResult in m_raycastResultsCache)
            {
                Button button = raycastResult.gameObject.GetComponent<Button>();
                // Only the first such button is reported; buttons that carry a
                // MightyTutorialButton are skipped.
                if (button && button.gameObject.GetComponent<MightyTutorialButton>() == null)
                {
                    onButtonClickAttempt(button);
                    break;
                }
            }
            system.DisableInputs();
        }

        private void OnButtonClickAttempt_Base(Button button)
        {
            //Empty
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onPointerClick(eventData);
        }
	}
}
