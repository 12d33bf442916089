/*
 * Sets up a material cost button. Its click goes to a local handler, and the base material display
 * receives the cost, an available count capped at the cost, and a hex colour chosen by whether the
 * available amount covers the cost.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class RankUpMaterialButton : MightyMaterialUI
	{
		[SerializeField]
		private Button m_materialButton = null;

		[SerializeField]
		[Header("Count colors")]
		private Color m_negativeColor = new Color(0.7f, 0f, 0f);

		[SerializeField]
		private Color m_positiveColor = new Color(0f, 0.7f, 0.7f);

		public void Initialize(uint cost, uint available, MaterialType materialType, MaterialElement materialElement)
		{
			m_materialButton.onClick.RemoveAllListeners();
			m_materialButton.onClick.AddListener(ShowMaterialRedirectPopup);

			// For example, cost 10 and available 25 selects the positive colour and displays 10.
			// Cost 10 and available 4 selects the negative colour and displays 4.
			Color selectedColor = cost > available ? m_negativeColor : m_positiveColor;
			available = (uint)System.Math.Min(available, cost);

			string materialColorHEXA = ColorUtility.ToHtmlStringRGB(selectedColor);

			Initialize(materialType, materialElement, materialColorHEXA, available, cost);
		}
		
		private void ShowMaterialRedirectPopup()
		{
		}
	}
}
