/*
 * Assets that hand out players: GetInstance takes a player from the provider and initializes it
 * with the SoundData and the asset itself. SoundPlayerGeneric then gives each player typed access
 * back to that asset.
 */
using UnityEngine;

namespace WelroLor
{
	public abstract class SoundPlayerData : MightyScriptableObject
	{
		protected SoundData m_SoundData;
		
		public abstract SoundPlayer GetInstance(SoundData soundData, ISoundPlayerProvider soundPlayerProvider);
		
		protected bool IsInitialized()
		{
			return m_SoundData != null;
		}

		protected virtual void Initialize(SoundData soundData)
		{
			m_SoundData = soundData;
		}
	}

	public abstract class SoundPlayerGeneric<T> : SoundPlayer
	where T : SoundPlayerData
	{
		protected T m_SoundPlayerData;

		public void Initialize(SoundData soundData, T soundPlayerData)
		{
			Initialize(soundData);
			m_SoundPlayerData = soundPlayerData;
		}
	}

	public sealed class SoundPlayerSingleData : SoundPlayerData
	{
		public override SoundPlayer GetInstance(SoundData soundData, ISoundPlayerProvider soundPlayerProvider)
		{
			// The first SoundData passed is kept, and later calls do not replace it.
			if (!IsInitialized())
				Initialize(soundData);
			
			var instance = soundPlayerProvider.GetSoundPlayerInstance_Single();
			instance.Initialize(soundData, this);
			return instance;
		}
	}
}
