/*
 * Contract for the settable power, duration and range ratios of an action effect.
 */
namespace WelroLor
{
	public interface IActionEffectParameters
	{
		float PowerRatio { get; set; }

		float DurationRatio { get; set; }

		float RangeRatio { get; set; }
	}
}
