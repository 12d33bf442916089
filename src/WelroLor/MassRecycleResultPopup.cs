/*
 * Shows what a finished mass recycle produced: the gold gained and an icon for every material with
 * a non-zero count, labelled with that count. There is no icon cap here. Materials are walked
 * element-major, so icons are grouped by element. ShowPopup activates the object, then refreshes
 * its contents.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;
using NumberFormat = Rendavio.NumberFormatter.NumberFormat;

namespace WelroLor
{
	public class MassRecycleResultPopup : MonoBehaviour
	{
		[SerializeField]
		[Header("Potential Materials")]
		private GameObject m_recycledMaterialsRoot = null;
		[SerializeField]
		private RectTransform m_recycledMaterialsLayout = null;
		[SerializeField]
		private GameObject m_recycledMaterialsPrefab = null;

		[SerializeField]
		[Header("Gold")]
		private RectTransform m_goldGainTextRoot = null;
		[SerializeField]
		private Text m_gainedGoldText = null;
		/// <summary>
		/// Format applied to each material's count label. The gold line uses separators instead.
		/// </summary>
		[SerializeField]
		private NumberFormat m_recycledMaterialCountFormat = NumberFormat.BigNumber;

		public void ShowPopup(GearRecycleResults recycleResults)
		{
			gameObject.SetActive(true);
			RefreshResult(recycleResults);
		}

		public void HidePopup()
		{
			gameObject.SetActive(false);
		}

		private void RefreshResult(GearRecycleResults recycleResults)
		{
			m_gainedGoldText.text = "+" + NumberFormatter.Format(recycleResults.SoftCurrency, NumberFormatter.NumberFormat.Separators);
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_goldGainTextRoot);

			bool hasRecycledMaterial = recycleResults.ContainsAnyMaterial();
			m_recycledMaterialsRoot.SetActive(hasRecycledMaterial);

			if(hasRecycledMaterial)
			{
				TransformHelper.DestroyChildren(m_recycledMaterialsLayout);

				// With the element as the outer loop, all types of one element are listed before
				// the next element.
				for(MaterialElement materialElement = MaterialElement.Universal; materialElement < MaterialElement.Count; ++materialElement)
				{
					for(MaterialType materialType = MaterialType.A_1; materialType < MaterialType.Count; ++materialType)
					{
						ulong materialCount = recycleResults.GetMaterialCount(materialType, materialElement);
						if(materialCount > 0)
						{
							AddRecycledMaterial(materialType, materialElement, materialCount);
						}
					}
				}
			}

			// Runs even when there are no materials. It rebuilds the layout's grandparent so the
			// containing rect fits the new icon set. The cast requires that grandparent to be a
			// RectTransform.
			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)m_recycledMaterialsLayout.parent.parent);
		}

		private void AddRecycledMaterial(MaterialType materialType, MaterialElement materialElement, ulong count)
		{
			// Passing false keeps the prefab's local layout values under the layout parent.
			GameObject rewardMaterialObject = Instantiate(m_recycledMaterialsPrefab, m_recycledMaterialsLayout, false);
			MightyMaterialUI rewardMaterialUI = rewardMaterialObject.GetComponent<MightyMaterialUI>();

			rewardMaterialUI.Initialize(materialType, materialElement, NumberFormatter.Format(count, m_recycledMaterialCountFormat));
		}
	}
}
