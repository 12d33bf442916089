using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Plays one clip of its SoundData picked at random, never the one its data picked last time
	/// when there are several, after the data's delay.
	/// </summary>
	public sealed class SoundPlayerRandom : SoundPlayerGeneric<SoundPlayerRandomData>
	{
		protected override void Play_Core()
		{
			int index = m_SoundPlayerData.PickClipIndex(m_SoundData.m_Sounds.Count);
			m_AudioSource.clip = m_SoundData.m_Sounds[index];
			base.Play_Core();
			if (m_SoundData.m_SoundDelay > 0f)
				m_AudioSource.PlayDelayed(m_SoundData.m_SoundDelay);
			else
				m_AudioSource.Play();
		}
	}

	/// <summary>
	/// Hands out random-clip players and remembers the clip last picked so a sound does not repeat
	/// the same clip twice in a row.
	/// </summary>
	public sealed class SoundPlayerRandomData : SoundPlayerData
	{
		[System.NonSerialized]
		private int m_lastClipIndex = -1;

		public override SoundPlayer GetInstance(SoundData soundData, ISoundPlayerProvider soundPlayerProvider)
		{
			if (!IsInitialized())
				Initialize(soundData);

			var instance = soundPlayerProvider.GetSoundPlayerInstance_Random();
			instance.Initialize(soundData, this);
			return instance;
		}

		public int PickClipIndex(int clipCount)
		{
			int index;
			if (clipCount <= 1)
			{
				index = 0;
			}
			else
			{
				// Draw among the others: skip over the last index.
				index = Random.Range(0, m_lastClipIndex >= 0 && m_lastClipIndex < clipCount ? clipCount - 1 : clipCount);
				if (m_lastClipIndex >= 0 && m_lastClipIndex < clipCount && index >= m_lastClipIndex)
					index++;
			}
			m_lastClipIndex = index;
			return index;
		}
	}
}
