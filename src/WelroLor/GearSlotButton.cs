/*
 * Visual wrapper for one gear slot button: ApplyState copies the sprite, colors, interactability
 * and extra-object visibility from a state given by the equipment list, and an optional better
 * indicator can be added, then shown with an animation trigger or hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class GearSlotButton : MonoBehaviour
    {
        [SerializeField]
        private Button m_button;
        [SerializeField]
        private Image m_backImage;
        [SerializeField]
        private Image m_iconImage;
        [SerializeField]
        private Shadow m_iconShadow;
        [SerializeField]
        private GameObject[] m_nonSelectedAdditionalObjects;
        [SerializeField]
        private GearSlot m_gearSlot;


        [Header("Better indicator")]
        [SerializeField]
        private RectTransform m_betterIndicatorSlot;

        private GameObject m_betterIndicator;
        private Animator m_betterIndicatorAnimator;
        /// <summary>
        /// Trigger hash computed once and shared by all instances.
        /// </summary>
        private static int c_arrowAnimationHash = Animator.StringToHash("GoodStat");

        public GearSlot GearSlot
        {
            get { return m_gearSlot; }
        }

        public Button Button
        {
            get { return m_button; }
        }

        public void ApplyState(MenuEquipmentList.GearSlotButtonState slotState)
        {
            m_backImage.sprite = slotState.BackSprite;
            m_iconImage.color = slotState.IconColor;
            m_iconShadow.effectColor = slotState.ShadowColor;

            m_button.interactable = slotState.ButtonEnabled;

            // All extra objects follow one flag, so they are shown or hidden together.
            foreach (GameObject extraGameObject in m_nonSelectedAdditionalObjects)
            {
                extraGameObject.SetActive(slotState.UseAdditionalObjects);
            }
        }

        /// <summary>
        /// Must run before StartBetterIndicator or StopBetterIndicator, which use the instance and
        /// animator created here; the new indicator starts hidden.
        /// </summary>
        public void AddBetterIndicator(GameObject prefab)
        {
            m_betterIndicator = Instantiate(prefab, m_betterIndicatorSlot, false);
            m_betterIndicatorAnimator = m_betterIndicator.GetComponent<Animator>();

            StopBetterIndicator();
        }

        public void StartBetterIndicator()
        {
            m_betterIndicator.SetActive(true);
            // Each call fires the GoodStat trigger again, replaying the indicator animation.
            m_betterIndicatorAnimator.SetTrigger(c_arrowAnimationHash);
        }

        public void StopBetterIndicator()
        {
            m_betterIndicator.SetActive(false);
        }
    }
}
