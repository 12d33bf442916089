/*
 * Tracks the sound players started for one owner. Play gets a player for a SoundData through the
 * audio manager, attaches it under the owner's transform, starts it and adds it to a list. Stop,
 * StopSoft, Detach and IsPlaying find a player by its SoundData and take the first match in list
 * order. A player leaves the list when its completion callback, OnSoundPlayerStopped, fires, or
 * when Detach moves it under the audio manager's transform. Subclasses supply the audio manager,
 * which is also the default player provider.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
	public abstract class AudioComponent
	{
		/// <summary>
		/// Only the initial capacity of the list; the list grows past three as needed.
		/// </summary>
		private const int SOUND_PLAYER_COUNT_DEFAULT = 3;
		
		private List<SoundPlayer> m_soundPlayers;

		private Transform m_soundPlayersAttach;
		
		protected AudioComponent(Transform soundPlayersAttach)
		{
			m_soundPlayers = new List<SoundPlayer>(SOUND_PLAYER_COUNT_DEFAULT);
			m_soundPlayersAttach = soundPlayersAttach;
		}
		
		protected virtual ISoundPlayerProvider SoundPlayerProvider
		{
			get { return AudioManager; }
		}

		protected abstract BaseAudio AudioManager { get; }

		public SoundPlayer Play(SoundData soundData)
		{
			SoundPlayer prevSoundPlayer = FindSoundPlayer(soundData);
			
			// The audio manager is passed as the provider that the player data draws its instance
			// from.
			SoundPlayer newSoundPlayer = soundData.m_SoundPlayerData.GetInstance(soundData, AudioManager);
			newSoundPlayer.SetCompletionCallback(AudioManager, OnSoundPlayerStopped);
			
			newSoundPlayer.Attach(m_soundPlayersAttach);
			newSoundPlayer.Play();
			
			m_soundPlayers.Add(newSoundPlayer);
			
			return newSoundPlayer;
		}
		
		public void Stop(SoundData soundData)
		{
			SoundPlayer soundPlayer = FindSoundPlayer(soundData);
			soundPlayer.Stop();
		}

		public void StopSoft(SoundData soundData)
		{
			SoundPlayer soundPlayer = FindSoundPlayer(soundData);
			soundPlayer.StopSoft();
		}

		public void Detach(SoundData soundData)
		{
			SoundPlayer soundPlayer = FindSoundPlayer(soundData);
			soundPlayer.Detach(AudioManager.transform);
			
			m_soundPlayers.Remove(soundPlayer);
		}

		public void DetachAll()
		{
			int soundPlayersCount = m_soundPlayers.Count;
			// Walks backwards so RemoveAt(i) never shifts an element that is still to be visited.
			for (int i = soundPlayersCount - 1; i >= 0; i--)
			{
				m_soundPlayers[i].Detach(AudioManager.transform);
				
				m_soundPlayers.RemoveAt(i);
			}
		}

		public void Reset()
		{
			int soundPlayersCount = m_soundPlayers.Count;
			// Stops each tracked player but does not clear the list; entries leave it only through
			// OnSoundPlayerStopped or Detach.
			for (int i = soundPlayersCount - 1; i >= 0; i--)
			{
				m_soundPlayers[i].Stop();
			}
		}

		/// <summary>
		///  현재 실행중인 SoundPlayer 중 SoundData가 일치하는 SoundPlayer를 리턴
		/// </summary>
		/// <param name="soundData">Sound data.</param>
		public SoundPlayer FindSoundPlayer(SoundData soundData)
		{
			for (int i = 0, count = m_soundPlayers.Count; i < count; i ++)
			{
				SoundPlayer soundPlayer = m_soundPlayers[i];
				if (soundPlayer.HasSameSoundData(soundData))
				{
					return soundPlayer;
				}
			}

			return null;
		}
		
		public bool IsPlaying(SoundData soundData)
		{
			SoundPlayer soundPlayer = FindSoundPlayer(soundData);
			
			// False when no player matches, which also covers a SoundData never played through
			// this component.
			return soundPlayer != null && soundPlayer.IsPlaying();
		}

		/// <summary>
		/// Completion callback given to each player in Play; List.Remove on a player that is no
		/// longer in the list just returns false.
		/// </summary>
		private void OnSoundPlayerStopped(SoundPlayer soundPlayer)
		{
			m_soundPlayers.Remove(soundPlayer);
		}
	}
}
