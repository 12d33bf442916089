/*
 * Shows a rift's war effort progress with two sliders: one for the current value and one
 * previewing the value after adding inc.
 */
using System;
using Rendavio;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public sealed class GuildWarEffortProgressBar : MonoBehaviour
	{
		[SerializeField] private Text m_gearToGiveText;
		[SerializeField] private Slider m_valueSlider;
		[SerializeField] private Slider m_nextValueSlider;
		[SerializeField] private Text m_percentText;

		public void Set (Rift rift, int inc = 0)
		{
            m_gearToGiveText.text = rift.WarEffortGeartTypeAsText;
            m_valueSlider.maxValue = rift.WarEffortQuantity;
            // Both values are capped at the quantity. Example: quantity 10, value 7 and inc 5 give
            // 7 on the first slider and 10 on the second.
            m_valueSlider.value = Math.Min(rift.WarEffortValue, rift.WarEffortQuantity);
            m_nextValueSlider.maxValue = rift.WarEffortQuantity;
            m_nextValueSlider.value = Math.Min(rift.WarEffortValue + inc, rift.WarEffortQuantity);
            // The percent text comes from the rift and includes inc.
            m_percentText.text = rift.GetWarEffortPercent(inc);
		}
	}
}
