/*
 * Base audio manager that keeps a list of live sound players and ticks them from its ManualUpdate.
 * Awake makes one copy of each serialized player prefab, adds a PoolElement to it and parents it
 * under this object; subclasses use these copies as pool keys. A player joins through
 * RegisterSoundPlayer, which hands back UnregisterSoundPlayer so the player can leave later.
 * ClearSoundPlayer resets every registered player and then empties the list. Subclasses decide
 * where single and random player instances come from.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
	public abstract class BaseAudio : MonoBehaviourExtended, ISoundPlayerProvider, IManualUpdatable
	{
		private const string POOLABLE_SOUND_PLAYER_NAME_SINGLE = "SoundPlayerSinglePoolable";
		private const string POOLABLE_SOUND_PLAYER_NAME_RANDOM = "SoundPlayerRandomPoolable";
		
		[SerializeField][Header("Data - Prefab")]
        protected GameObject m_soundPlayerSingle;
		protected GameObject m_soundPlayerSinglePoolable;
        [SerializeField]
        protected GameObject m_soundPlayerRandom;
		protected GameObject m_soundPlayerRandomPoolable;

		protected List<SoundPlayer> m_soundPlayers;

		public GameObject SoundPlayerSingle { get { return m_soundPlayerSingle; } }
		public GameObject SoundPlayerSinglePoolable { get { return m_soundPlayerSinglePoolable; } }
		public GameObject SoundPlayerRandom { get { return m_soundPlayerRandom; } }
		public GameObject SoundPlayerRandomPoolable { get { return m_soundPlayerRandomPoolable; } }
		
		protected virtual void Awake()
		{
			// Created here, so a subclass that overrides Awake must call base.Awake first, as
			// GameAudio does, before using m_soundPlayers.
			m_soundPlayers = new List<SoundPlayer>(10);
			
			// create audio player prefab to object pool
			m_soundPlayerSinglePoolable = GameObject.Instantiate(m_soundPlayerSingle);
			// PoolElement is added to the instantiated copy, not to the serialized prefab, so the
			// prefab asset keeps its own components.
			m_soundPlayerSinglePoolable.AddComponent<PoolElement>();
			m_soundPlayerSinglePoolable.transform.SetParent(transform);
			m_soundPlayerSinglePoolable.name = POOLABLE_SOUND_PLAYER_NAME_SINGLE;
			
			m_soundPlayerRandomPoolable = GameObject.Instantiate(m_soundPlayerRandom);
			m_soundPlayerRandomPoolable.AddComponent<PoolElement>();
			m_soundPlayerRandomPoolable.transform.SetParent(transform);
			m_soundPlayerRandomPoolable.name = POOLABLE_SOUND_PLAYER_NAME_RANDOM;
		}

		public override void ManualUpdate()
		{
			base.ManualUpdate();
			
			int soundPlayersCount = m_soundPlayers.Count;
			// Iterating from the end means a player removed from the list during its own update
			// does not cause the next player to be skipped.
			for (int i = soundPlayersCount - 1; i >= 0; i--)
			{
				m_soundPlayers[i].ManualUpdate();
			}
		}

		public abstract SoundPlayerSingle GetSoundPlayerInstance_Single();
		public abstract SoundPlayerRandom GetSoundPlayerInstance_Random();

		public Action<SoundPlayer> RegisterSoundPlayer(SoundPlayer soundPlayer)
		{
			m_soundPlayers.Add(soundPlayer);
			
			// The returned delegate is bound to this manager, so the caller can unregister later
			// without keeping a reference to it.
			return UnregisterSoundPlayer;
		}

		public void UnregisterSoundPlayer(SoundPlayer soundPlayer)
		{
			m_soundPlayers.Remove(soundPlayer);
		}

		public void ClearSoundPlayer()
		{
			int soundPlayersCount = m_soundPlayers.Count;
			for (int i = soundPlayersCount - 1; i >= 0; i--)
			{
				m_soundPlayers[i].Reset();
			}
			// The list is emptied after the loop whatever each Reset does to it.
			m_soundPlayers.Clear();
		}
	}
}
