/*
 * Writes one string into every Text in m_texts, then forces the layout under m_scrollingRoot to
 * rebuild at once so sizes are current, then resets the inherited scroll position.
 */
using UnityEngine;
using UnityEngine.UI;



namespace WelroLor
{
    public class AffixDescriptionScrolling : ScrollingContent
    {
		[SerializeField]
		private Text[] m_texts;

        public void ResetScrolling(string content)
        {
			for (int i = 0; i < m_texts.Length; i++)
			{
				m_texts[i].text = content;
			}
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_scrollingRoot);
            ResetScrolling();
        }
    }
}
