/*
 * Shows a dungeon difficulty by swapping the gauge sprite and setting the gauge width to the x
 * anchor position of that level's marker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class MightyDungeonDifficultyGauge : MonoBehaviour
	{
		[SerializeField]
		Image m_difficultyGauge;
		[SerializeField]
		RectTransform[] m_difficultyMarkers;
		[SerializeField]
		Sprite[] m_difficultySprites;

		public void Refresh(MightyMenuSystem.DungeonMetascoreDifficulty difficulty)
		{
			int difficultyIndex = (int)difficulty;

			if (difficultyIndex < 0 || difficultyIndex >= m_difficultySprites.Length)
			{
				throw new System.IndexOutOfRangeException("Invalid difficulty : " + difficulty + ", check Difficulty Sprites");
			}

			if (null == m_difficultyGauge)
			{
				throw new System.Exception("Difficulty Gauge not set!");
			}

			if (m_difficultyMarkers == null)
			{
				throw new System.Exception("Difficulty Markers not set!");
			}

			// n sprites need n-1 markers, since the highest level has no marker.
			if (m_difficultyMarkers.Length != m_difficultySprites.Length - 1)
			{
				throw new System.Exception("Difficulty Markers count should be " + "m_difficultySprites.Length-1");
			}

			var sprite = m_difficultySprites[difficultyIndex];
			m_difficultyGauge.sprite = sprite;
			float xPos = 0;

			// For the highest index xPos stays 0; e.g. with 4 sprites and 3 markers, difficulty 3
			// sets a sizeDelta of 0, leaving the rect at its anchored size.
			if (difficultyIndex < m_difficultyMarkers.Length)
			{
				xPos = m_difficultyMarkers[difficultyIndex].anchoredPosition.x;
			}

			m_difficultyGauge.rectTransform.sizeDelta = new Vector2(xPos, 0);
		}

	}

}
