/*
 * Keeps a sound's AudioSource settings as asset data, one field per property; each default is that
 * of a new Unity AudioSource, except PlayOnAwake, which is false here.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace WelroLor
{
	/// <summary>
	/// The AudioSource settings a SoundData's players take (SoundPlayer.SetAudioSourceProperties);
	/// the pitch is drawn between PitchRandomMin and PitchRandomMax on each initialization.
	/// </summary>
	public class SoundSourceData : MightyScriptableObject
	{
		public AudioMixerGroup			OutputAudioMixerGroup	= null;
		public bool						BypassEffects			= false;
		public bool						BypassListenerEffects	= false;
		public bool						BypassReverbZones		= false;
		public bool						PlayOnAwake				= false;
		public bool						Loop					= false;
		/// <summary>
		/// Range only bounds the inspector slider; Unity takes priorities from 0 to 256, with 0 the
		/// highest.
		/// </summary>
		[Range(0, 256)]
		public int						Priority				= 128;
		[Range(0f, 1f)]
		public float					Volume					= 1f;
		/// <summary>
		/// Equal bounds, such as the defaults of 1, give a fixed pitch.
		/// </summary>
		public float					PitchRandomMin			= 1f;
		public float					PitchRandomMax			= 1f;
		[Range(-1f, 1f)]
		public float					PanStereo				= 0f;
		[Range(0f, 1f)]
		public float					SpatialBlend			= 0f;
		public float					ReverbZoneMix			= 1f;
		public float					DopplerLevel			= 1f;
		public float					Spread					= 0f;
		public AudioRolloffMode			RolloffMode				= AudioRolloffMode.Logarithmic;
		public float					MinDistance				= 1f;
		public float					MaxDistance				= 500f;
	}
}
