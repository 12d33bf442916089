/*
 * Shows the outcome of a recycle: ShowPopup stores the given results, rebuilds the soft-currency
 * text and one material entry per nonzero material count, then activates the popup; the close
 * button only deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{    
    public class GearRecycledPopupUI : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_recycledMaterialsLayout;
        [SerializeField]
        private GameObject m_recycledMaterialPrefab;
        [SerializeField]
        private GameObject m_potentialMaterialsRoot;
        [SerializeField]
        private Text m_softCurrencyText;
        /// <summary>
        /// Results being displayed; ShowPopup sets them before any rebuild reads them.
        /// </summary>
        private GearRecycleResults m_results;
        [SerializeField]
        private NumberFormatter.NumberFormat m_recycledMaterialCountFormat = NumberFormatter.NumberFormat.BigNumber;

        public void ShowPopup(GearRecycleResults results)
        {
            m_results = results;

            _Refresh();

            gameObject.SetActive(true);
        }

        public void HidePopup()
        {
            gameObject.SetActive(false);
        }

        private void _Refresh()
        {
            // Create recycled material representations
            UpdateRewardsLayout();
        }

        private void UpdateRewardsLayout()
        {
            m_softCurrencyText.text = NumberFormatter.Format(m_results.SoftCurrency, NumberFormatter.NumberFormat.Separators);
            // Old entries are removed on every rebuild, even when the new results hold no
            // materials, so none remain from a previous showing.
            TransformHelper.DestroyChildren(m_recycledMaterialsLayout);

            bool containsMaterials = m_results.ContainsAnyMaterial();
            m_potentialMaterialsRoot.SetActive(containsMaterials);
            if (containsMaterials)
            {
                // Visits every type from A_1 up to Count and every element from Universal up to
                // Count, so each pair with a nonzero count gets exactly one entry, ordered by type
                // then element.
                for (MaterialType materialType = MaterialType.A_1; materialType < MaterialType.Count; ++materialType)
                {
                    for (MaterialElement materialElement = MaterialElement.Universal; materialElement < MaterialElement.Count; ++materialElement)
                    {
                        uint materialCount = m_results.GetMaterialCount(materialType, materialElement);
                        if (materialCount > 0)
                        {
                            AddRecycledMaterial(materialType, materialElement, materialCount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Instantiates the entry inside the layout using local placement and initializes it with
        /// the formatted count; the prefab must carry a MightyMaterialUI.
        /// </summary>
        private void AddRecycledMaterial(MaterialType materialType, MaterialElement materialElement, ulong count)
        {
            GameObject reward = Object.Instantiate(m_recycledMaterialPrefab, m_recycledMaterialsLayout, false);
            MightyMaterialUI materialUI = reward.GetComponent<MightyMaterialUI>();
            materialUI.Initialize(materialType, materialElement, NumberFormatter.Format(count, m_recycledMaterialCountFormat));
        }

        public void OnCloseButtonTapped()
        {
            HidePopup();
        }
    }
}
