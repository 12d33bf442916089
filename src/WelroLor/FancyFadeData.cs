/*
 * Fade settings type that adds no state to FadeData, only constructors that forward to the base.
 */
using Rendavio;

namespace WelroLor
{
	public class FancyFadeData : FadeData
	{
		public FancyFadeData( float _fadeInTime, float _freezeTime, float _fadeOutTime, FadeCallback _startFadeInCallback, FadeCallback _startFreezeCallback, FadeCallback _startFadeOutCallback, FadeCallback _endFadeCallback )
			: base( _fadeInTime, _freezeTime, _fadeOutTime, _startFadeInCallback, _startFreezeCallback, _startFadeOutCallback, _endFadeCallback )
		{
		}

		public FancyFadeData( float _fadeInTime, float _freezeTime, float _fadeOutTime )
			: base( _fadeInTime, _freezeTime, _fadeOutTime )
		{
		}

		/// <summary>
		/// Copies the three durations and all four callbacks from any FadeData, so a plain FadeData
		/// can be turned into one.
		/// </summary>
		public FancyFadeData( FadeData source )
			: this( source.fadeInTime, source.freezeTime, source.fadeOutTime, source.startFadeInCallback, source.startFreezeCallback, source.startFadeOutCallback, source.endFadeCallback )
		{
		}
	}
}
