/*
 * Shows one material as a thumbnail, an optional count and element-based colours. Initialize
 * stores the type and element, loads the thumbnail and the element's shadow and background colours
 * from card data, and formats the count only when it is non-zero.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class RecycledMaterialUI : MonoBehaviour
	{
		[SerializeField]
		private Image m_materialThumbnail = null;

		[SerializeField]
		private Text m_countText = null;

		[SerializeField]
		[Header("Stars")]
		private GameObject m_rootStars = null;

		[SerializeField]
		private Image[] m_stars = null;

		[SerializeField]
		[Header("Elemental color")]
		private Image m_shadow = null;

		[SerializeField]
		private Image m_background = null;

		[SerializeField]
		private string m_countTextStringFormat = "x{0}";

		[SerializeField]
		private NumberFormatter.NumberFormat m_countTextNumberFormat = NumberFormatter.NumberFormat.BigNumber;


		private MaterialType m_materialType;
		private MaterialElement m_materialElement;
		
		public void Initialize(MaterialType materialType, MaterialElement materialElement, ulong count = 0)
		{
			m_materialType = materialType;
			m_materialElement = materialElement;
			
			Sprite materialThumbnail = MightyCardData.GetMaterialThumbnail(materialType, materialElement);
			m_materialThumbnail.sprite = materialThumbnail;

			// A count of zero hides the text object but leaves its previous string in place.
			bool showCount = (count != 0);
			m_countText.gameObject.SetActive(showCount);
			
			if (showCount)
			{
				UpdateCountText(NumberFormatter.Format(count, m_countTextNumberFormat));
			}

			ApplyElementalColors(materialElement);
		}
		
		/// <summary>
		/// The formatted count arrives as a single argument that fills {0} of
		/// m_countTextStringFormat, so the default format puts an x in front of the formatted
		/// number.
		/// </summary>
		protected void UpdateCountText(params object[] parameters)
		{
			m_countText.text = string.Format(m_countTextStringFormat, parameters);
		}

		private void ShowRarity(int rarity)
		{
			m_rootStars.SetActive(true);
			
			for (int iStar = 0; iStar < m_stars.Length; ++iStar)
			{
				Image star = m_stars[iStar];

				bool active = iStar <= rarity;
				star.gameObject.SetActive(active);
			}
		}

		private void ApplyElementalColors(MaterialElement materialElement)
		{
			CardColors cardColors = MightyCardData.GetCardColors(materialElement);

			m_shadow.color = cardColors.ShadowColor;
			m_background.color = cardColors.BackgroundColor;
		}
	}
}
