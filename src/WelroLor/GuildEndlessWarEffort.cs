/*
 * Holds inspector-assigned references to one button, one slider and two text labels, with no
 * behavior.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
public sealed class GuildEndlessWarEffort : MonoBehaviour
{
	public Button ParticipateButton;
	public Slider ValueSlider;
	public Text GearToGiveText;
	public Text PercentText;
}

}
