/*
 * Provides a read-only float estimation of the time zone.
 */
using Rendavio;

namespace WelroLor
{
	public interface ITimeZoneProvider
	{
		float TimeZoneEstimation { get; }

	}
}
