using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Plays the first clip of its SoundData, after the data's delay.
	/// </summary>
	public sealed class SoundPlayerSingle : SoundPlayerGeneric<SoundPlayerSingleData>
	{
		protected override void Play_Core()
		{
			m_AudioSource.clip = m_SoundData.m_Sounds[0];
			base.Play_Core();
			if (m_SoundData.m_SoundDelay > 0f)
				m_AudioSource.PlayDelayed(m_SoundData.m_SoundDelay);
			else
				m_AudioSource.Play();
		}
	}
}
