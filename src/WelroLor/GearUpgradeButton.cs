/*
 * Upgrade button with an optional cost label: Refresh rebinds the click action, shows a nonzero
 * soft-currency cost in a valid or invalid color, and enables or locks the button, swapping the
 * material on the listed graphics to match. Cost colors are converted to hex once in Awake for use
 * in a rich-text color tag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rendavio;

namespace WelroLor
{

    public class GearUpgradeButton : MonoBehaviour
    {
        static string s_upgradeCostFormat = "<color=#{0}>{1}</color>";

        [SerializeField]
        private Button UpgradeButton;
        [SerializeField]
        private GameObject m_upgradeCostRoot;
        [SerializeField]
        private Text m_upgradeCostText;
        [SerializeField]
        private Color m_upgradeCostColorValid = Color.white;
        [SerializeField]
        private Color m_upgradeCostColorInvalid = new Color(241f, 62f, 82f, 255f) / 255f;
        [SerializeField]
        private Material m_lockedMaterial;
        [SerializeField]
        private Material m_unlockedMaterial;
        [SerializeField]
        private Graphic[] m_affectedByMaterial;

        private string m_upgradeCostColorValidHTML;
        private string m_upgradeCostColorInvalidHTML;

        /// <summary>
        /// Reports the Button component's enabled flag, the same flag SetButtonActive sets.
        /// </summary>
        public bool Enabled
        {
            get { return UpgradeButton.enabled; }
        }

        private void Awake()
        {
            m_upgradeCostColorValidHTML = ColorUtility.ToHtmlStringRGB(m_upgradeCostColorValid);
            m_upgradeCostColorInvalidHTML = ColorUtility.ToHtmlStringRGB(m_upgradeCostColorInvalid);
        }

        /// <summary>
        /// Listeners are always removed first so an action from an earlier refresh cannot fire; an
        /// action is required only when enabling. A cost of 0 hides the cost root, as in the
        /// no-mode state.
        /// </summary>
        public void Refresh(uint softCurrencyCost, bool isValidCost, bool enabled, UnityAction onUsed)
        {
            UpgradeButton.onClick.RemoveAllListeners();
            if(enabled )
            {
                if(null == onUsed)
                {
                    throw new System.ArgumentNullException("onUsed");
                }

                UpgradeButton.onClick.AddListener(onUsed);
            }

            bool useCost = (0 != softCurrencyCost);

            m_upgradeCostRoot.SetActive(useCost);

            SetButtonActive(enabled);

            // Only display cost when it's greater than 0
            if (useCost)
            {
                UpdateGearUpgradeCostText(softCurrencyCost, isValidCost);
            }
        }

        private void SetMaterials(Material material)
        {
            // A null graphic array turns material changes into a no-op.
            if (null == m_affectedByMaterial)
			    return;

            foreach (Graphic graphic in m_affectedByMaterial)
            {
                graphic.material = material;
            }
        }

        /// <summary>
        /// Picks the color by affordability, e.g. an affordable 1500 shows the number with
        /// separators inside the valid color tag, then rebuilds this object's layout at once so its
        /// size follows the new text length.
        /// </summary>
        private void UpdateGearUpgradeCostText(uint softCurrencyCost, bool isValidCost)
        {
            string upgradeCostColorHtml = (isValidCost) ? m_upgradeCostColorValidHTML : m_upgradeCostColorInvalidHTML;
            string upgradeCostText = NumberFormatter.Format(softCurrencyCost, NumberFormatter.NumberFormat.Separators);
            m_upgradeCostText.text = string.Format(s_upgradeCostFormat, upgradeCostColorHtml, upgradeCostText);

            // Rebuild Canvas Layout Immediate
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }

        /// <summary>
        /// Disabling the component stops clicks, and the locked material marks that state visually
        /// on each listed graphic.
        /// </summary>
        public void SetButtonActive(bool active)
        {
            UpgradeButton.enabled = active;

            SetMaterials((active) ? m_unlockedMaterial : m_lockedMaterial);
        }

        public Button UpgradeButtonReference
        {
            get { return UpgradeButton; }
        }
    }

}
