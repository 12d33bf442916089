/*
 * Game-side audio manager that plays one-shot character and stage sounds, runs dungeon music
 * through a small crossfading state machine, and forwards per-frame work to the equalizer and
 * reverb components. Character sounds go through the character's own audio component; stage sounds
 * go through a GameAudioComponent on this object and are then moved onto the given transform.
 * Music uses three persistent players that Initialize builds from a provider which instantiates
 * new prefab copies rather than pooled ones. The expected order is Awake, ManualStart,
 * SetPresetSoundData, then Initialize and RegisterAudioReverbComponent, both of which read the
 * preset data, before ManualUpdate runs.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using Rendavio;

namespace WelroLor
{
	public sealed class GameAudio : BaseAudio, ISoundPlayerProvider
	{
		private AudioComponent m_AudioComponent;
		
		[SerializeField][Header("Data - Music")]
		private SoundData m_BossMusic;
		[SerializeField]
		private SoundData m_DungeonCompleteMusic;
		[SerializeField][Header("Data - Character")]
		private SoundData m_PlayerDeath;
		[SerializeField]
		private SoundData m_DefaultDeath;
		[SerializeField]
		private SoundData m_DefaultSpawn;
		[SerializeField]
		private SoundData m_DefaultAlert;
		[SerializeField][Header("Data - Stage")]
		private SoundData m_TeleportEntrance;
		[SerializeField]
		private SoundData m_TeleportExit;
		[SerializeField]
		private SoundData m_RoomBlockerOpen;
		[SerializeField]
		private SoundData m_RoomBlockerClose;
		[SerializeField][Header("Element")]
		private GameAudioEqualizerComponent m_GameAudioEqualizerComponent;

		/// <summary>
		/// Set through SetPresetSoundData; supplies the intro and loop music and the room audio
		/// info.
		/// </summary>
		private PresetSoundData m_PresetSoundData;
		
		/// <summary>
		/// Assigned only by RegisterAudioReverbComponent, and ManualUpdate calls it without a
		/// check, so registration has to come before the first update.
		/// </summary>
		private GameAudioReverbComponent m_GameAudioReverbComponent;

		/// <summary>
		/// Builds unpooled player instances; used only for the three music players.
		/// </summary>
		private PersistentSoundPlayerProvider m_PersistentSoundPlayerProvider;
		private SoundPlayer m_PersistentSoundPlayer_MusicIntro;
		private SoundPlayer m_PersistentSoundPlayer_MusicLoop;
		private SoundPlayer m_PersistentSoundPlayer_MusicBoss;

		/// <summary>
		/// Created in Awake with a back reference to this object, through which it reaches the
		/// music players, m_AudioComponent and the dungeon-complete sound.
		/// </summary>
		private DungeonMusicFSM FSM;

		protected override void Awake()
		{
			base.Awake();
			
			FSM = new DungeonMusicFSM(this);
			
			m_AudioComponent = new GameAudioComponent(transform);
			m_PersistentSoundPlayerProvider = new PersistentSoundPlayerProvider(this);
		}

		public void ManualStart()
		{
			// Must run before any pooled sound plays, since GetSoundPlayerInstance_Single and
			// _Random draw from pools keyed by these poolable copies.
			WelroLorPoolManager._CreatePoolIfNeeded(SoundPlayerSinglePoolable, null, PoolEmptyStrategy.Extend_Double, 20);
			WelroLorPoolManager._CreatePoolIfNeeded(SoundPlayerRandomPoolable, null, PoolEmptyStrategy.Extend_Double, 20);
		}
  
		public void SetPresetSoundData(PresetSoundData presetSoundData)
		{
			m_PresetSoundData = presetSoundData;
		}

		public void Initialize(HumanGamePlayer humanGamePlayer)
		{
			// Each music player is created with the persistent provider and attached to this
			// object; the boss track comes from the serialized field rather than from the preset.
			m_PersistentSoundPlayer_MusicIntro = m_PresetSoundData.MusicIntro.m_SoundPlayerData.GetInstance(m_PresetSoundData.MusicIntro, m_PersistentSoundPlayerProvider);
			m_PersistentSoundPlayer_MusicIntro.Attach(transform);
					
			m_PersistentSoundPlayer_MusicLoop = m_PresetSoundData.MusicLoop.m_SoundPlayerData.GetInstance(m_PresetSoundData.MusicLoop, m_PersistentSoundPlayerProvider);
			m_PersistentSoundPlayer_MusicLoop.Attach(transform);

			m_PersistentSoundPlayer_MusicBoss = m_BossMusic.m_SoundPlayerData.GetInstance(m_BossMusic, m_PersistentSoundPlayerProvider);
			m_PersistentSoundPlayer_MusicBoss.Attach(transform);
			
			m_GameAudioEqualizerComponent.Initialize(humanGamePlayer);
		}

		public override void ManualUpdate()
		{
			base.ManualUpdate();
			
			FSM.ManualUpdate();
			m_GameAudioReverbComponent.ManualUpdate();
			
			m_GameAudioEqualizerComponent.ManualUpdate();
		}
		
		public void RegisterAudioReverbComponent(GameAudioReverbComponent GameAudioReverbComponent)
		{
			m_GameAudioReverbComponent = GameAudioReverbComponent;
			m_GameAudioReverbComponent.SetRoomAudioInfo(m_PresetSoundData.RoomAudioInfo);
		}

		public void NoticeGamePause()
		{
			// Only players registered through RegisterSoundPlayer are reached here and in
			// NoticeGameResume.
			var soundPlayers = m_soundPlayers;
			for (int i = 0, count = soundPlayers.Count; i < count; i ++)
			{
				soundPlayers[i].Pause();
			}
		}

		public void NoticeGameResume()
		{
			var soundPlayers = m_soundPlayers;
			for (int i = 0, count = soundPlayers.Count; i < count; i ++)
			{
				soundPlayers[i].Resume();
			}
		}

		public void NoticeGameQuit()
		{
			m_GameAudioEqualizerComponent.Reset();

			// Stops the music players directly; the music FSM's state is left as it is.
			if (m_PersistentSoundPlayer_MusicIntro.IsPlaying())
				m_PersistentSoundPlayer_MusicIntro.Stop();
			
			if (m_PersistentSoundPlayer_MusicLoop.IsPlaying())
				m_PersistentSoundPlayer_MusicLoop.Stop();
			
			if (m_PersistentSoundPlayer_MusicBoss.IsPlaying())
				m_PersistentSoundPlayer_MusicBoss.Stop();
		}

		public void PlayPlayerDeath(HumanGamePlayer humanGamePlayer)
		{
			AudioComponent audioComponent = humanGamePlayer.GetAudioComponent();
			audioComponent.Play(m_PlayerDeath);
		}
    
		public void PlayDefaultDeath(GameCharacter gameCharacter)
		{
			AudioComponent audioComponent = gameCharacter.GetAudioComponent();
			audioComponent.Play(m_DefaultDeath);		
		}
    
		public void PlayDefaultSpawn(GameCharacter gameCharacter)
		{
			AudioComponent audioComponent = gameCharacter.GetAudioComponent();
			audioComponent.Play(m_DefaultSpawn);		
		}
    
		public void PlayDefaultAlert(GameCharacter gameCharacter)
		{
			AudioComponent audioComponent = gameCharacter.GetAudioComponent();
			audioComponent.Play(m_DefaultAlert);		
		}
    
		public void PlayTeleportEntrance(Transform entranceTransform)
		{
			// Attach and Detach are called on the player itself, not on m_AudioComponent, so the
			// player stays in the component's list until its completion callback removes it.
			SoundPlayer audioSource = m_AudioComponent.Play(m_TeleportEntrance);
			audioSource.Attach(entranceTransform);
			audioSource.Detach(this.transform);
		}
    
		public void PlayTeleportExit(Transform exitTransform)
		{
			SoundPlayer audioSource = m_AudioComponent.Play(m_TeleportExit);
			audioSource.Attach(exitTransform);
			audioSource.Detach(this.transform);
		}
    
		public void PlayRoomBlockerOpen(Transform blockerTransform)
		{
			SoundPlayer audioSource = m_AudioComponent.Play(m_RoomBlockerOpen);
			audioSource.Attach(blockerTransform);
			audioSource.Detach(this.transform);
		}

		public void PlayRoomBlockerClose(Transform blockerTransform)
		{
			SoundPlayer audioSource = m_AudioComponent.Play(m_RoomBlockerClose);
			audioSource.Attach(blockerTransform);
			audioSource.Detach(this.transform);
		}

		public void PlayMainMusic()
		{
			FSM.PlayMain();
		}
    
		public void PlayBossMusic()
		{
			FSM.PlayBoss();
		}

		public void PlayDungeonCompleteMusic()
		{
			FSM.PlayDungeonComplete();
		}
		
		public override SoundPlayerSingle GetSoundPlayerInstance_Single()
		{
			// Draws from the pool created in ManualStart, passing null for the
			// BeforeBackFromPoolDelegate.
			SoundPlayerSingle soundPlayerSingle = WelroLorPoolManager.GetFreeElement<SoundPlayerSingle>(SoundPlayerSinglePoolable, (BeforeBackFromPoolDelegate)null);
			return soundPlayerSingle;
		}

		public override SoundPlayerRandom GetSoundPlayerInstance_Random()
		{
			SoundPlayerRandom soundPlayerRandom = WelroLorPoolManager.GetFreeElement<SoundPlayerRandom>(SoundPlayerRandomPoolable, (BeforeBackFromPoolDelegate)null);
			return soundPlayerRandom;
		}

		/// <summary>
		/// The values are the FSM state ids through CreateStatesFromEnum; None is the initial state
		/// and Transition is the crossfade.
		/// </summary>
		private enum DungeonMusicStates
		{
			None,
			PlayingMainIntro,
			PlayingMainLoop,
			PlayingBossLoop,
			PlayingDungeonComplete,
			Transition,
		}
		
		/// <summary>
		/// Crossfades between music players. Each request fades the current track out and the new
		/// one in over m_TransitionDuration seconds; a request during a crossfade first ends it.
		/// </summary>
		private sealed class DungeonMusicFSM : FlexibleFSM
		{
			private GameAudio m_GameAudio;
			
			/// <summary>
			/// The track at full volume outside a crossfade; OnEnterTransition clears it and
			/// OnLeaveTransition sets it to the incoming track.
			/// </summary>
			private SoundPlayer m_Current;
			private SoundPlayer m_TransitionOut;
			private SoundPlayer m_TransitionIn;
			/// <summary>
			/// The state entered when a crossfade completes; OnLeaveTransition sets it back to
			/// None, and IsMainPlaying and IsBossLoopPlaying read it to see a crossfade in
			/// progress.
			/// </summary>
			private DungeonMusicStates m_TransitionInState;
			private float m_TransitionTimer;

			/// <summary>
			/// Volumes saved at the start of a crossfade and put back on both players when it ends.
			/// </summary>
			private float m_TransitionOutVolumeBackup = 1f;
			private float m_TransitionInVolumeBackup = 1f;

			/// <summary>
			/// Crossfade length in seconds; the intro also hands over to the loop once fewer than
			/// this many seconds remain.
			/// </summary>
			private float m_TransitionDuration = 0.5f;
			
			/// <summary>
			/// A parameterless constructor that throws, so the FSM can only be built with a
			/// GameAudio.
			/// </summary>
			private DungeonMusicFSM() : base()
			{
				throw new Exception("use the ctor with arguments instead!");
			}
			
			public DungeonMusicFSM(GameAudio GameAudio)
			{
				m_GameAudio = GameAudio;
				
				CreateStatesFromEnum(typeof(DungeonMusicStates));
				InitialState = (int)DungeonMusicStates.None;
			}

			public void PlayMain()
			{
				// IsMainPlaying also counts a crossfade already heading to the main music, so a
				// repeated request does not restart it.
				if (IsMainPlaying() == true)
					return;
				
				if (State == (int)DungeonMusicStates.Transition)
					SetState((int)m_TransitionInState);
				
				// With no current track, as on the first request, the intro starts at full volume
				// without a fade.
				if (m_Current == null)
				{
					m_Current = m_GameAudio.m_PersistentSoundPlayer_MusicIntro;
					// The intro plays with StopOnFinish off; the handover to the loop is driven by
					// the time check in OnUpdatePlayingMainIntro.
					m_Current.StopOnFinish = false;
					m_Current.Play();
					m_Current.Volume = 1f;
					SetState((int)DungeonMusicStates.PlayingMainIntro);
				}
				else
				{
					m_TransitionOut = m_Current;
					m_TransitionIn = m_GameAudio.m_PersistentSoundPlayer_MusicIntro;
					
					m_TransitionIn.StopOnFinish = false;
					m_TransitionIn.Play();

					m_TransitionInState = DungeonMusicStates.PlayingMainIntro;
					SetState((int)DungeonMusicStates.Transition);
				}
			}
			
			/// <summary>
			/// Does nothing while the boss loop is current or fading in. With no current track
			/// the state stays as it is.
			/// </summary>
			public void PlayBoss()
			{
				// The m_Current comparison blocks a repeat after the no-fade start below, because
				// that branch never sets PlayingBossLoop.
				if (IsBossLoopPlaying() == true || m_Current == m_GameAudio.m_PersistentSoundPlayer_MusicBoss)
					return;
				
				if (State == (int)DungeonMusicStates.Transition)
					SetState((int)m_TransitionInState);
				
				if (m_Current == null)
				{
					m_Current = m_GameAudio.m_PersistentSoundPlayer_MusicBoss;
					m_Current.Play();
					m_Current.Volume = 1f;
				}
				else
				{
					m_TransitionOut = m_Current;
					m_TransitionIn = m_GameAudio.m_PersistentSoundPlayer_MusicBoss;
					m_TransitionIn.Play();

					m_TransitionInState = DungeonMusicStates.PlayingBossLoop;
					SetState((int)DungeonMusicStates.Transition);
				}
			}

			/// <summary>
			/// Unlike PlayMain and PlayBoss there is no already-playing check, so each call plays a
			/// new pooled copy of the dungeon-complete sound through m_AudioComponent.
			/// </summary>
			public void PlayDungeonComplete()
			{
				if (State == (int)DungeonMusicStates.Transition)
					SetState((int)m_TransitionInState);
				
				if (m_Current == null)
				{
					m_Current = m_GameAudio.m_AudioComponent.Play(m_GameAudio.m_DungeonCompleteMusic);
					m_Current.Volume = 1f;
				}
				else
				{
					m_TransitionOut = m_Current;
					m_TransitionIn = m_GameAudio.m_AudioComponent.Play(m_GameAudio.m_DungeonCompleteMusic);
					
					m_TransitionInState = DungeonMusicStates.PlayingDungeonComplete;
					SetState((int)DungeonMusicStates.Transition);
				}
			}

			private bool IsMainPlaying()
			{
				// Checks the pending target state as well, so a crossfade toward either stage of
				// the main music counts as playing.
				return State == (int) DungeonMusicStates.PlayingMainIntro ||
				       State == (int) DungeonMusicStates.PlayingMainLoop ||
				       m_TransitionInState == DungeonMusicStates.PlayingMainIntro ||
				       m_TransitionInState == DungeonMusicStates.PlayingMainLoop;
			}
			
			private bool IsBossLoopPlaying()
			{
				return State == (int) DungeonMusicStates.PlayingBossLoop ||
				       m_TransitionInState == DungeonMusicStates.PlayingBossLoop;
			}

			private void OnUpdatePlayingMainIntro()
			{
				// Starts the loop crossfade early enough to finish as the intro ends; for example,
				// a 30 s intro at Time 29.6 leaves 0.4 s, which is under 0.5, so the handover
				// begins.
				if (m_Current.Duration - m_Current.Time < m_TransitionDuration)
				{
					m_TransitionOut = m_Current;
					m_TransitionIn = m_GameAudio.m_PersistentSoundPlayer_MusicLoop;
					m_TransitionIn.Play();

					m_TransitionInState = DungeonMusicStates.PlayingMainLoop;
					SetState((int)DungeonMusicStates.Transition);
				}
			}

			private void OnEnterTransition()
			{
				// m_Current is null for the whole crossfade; the two tracks in play are held in
				// m_TransitionOut and m_TransitionIn.
				m_Current = null;

				m_TransitionTimer = 0f;
				
				m_TransitionOutVolumeBackup = m_TransitionOut.Volume;
				m_TransitionInVolumeBackup = m_TransitionIn.Volume;
				
				// The incoming track's volume is saved before it is muted, so the fade rises to
				// that saved level rather than to 1.
				m_TransitionIn.Volume = 0f;
			}
			
			private void OnUpdateTransition()
			{
				// Unscaled time keeps the fade moving when Time.timeScale is 0. At 60 fps each
				// step adds about 0.0167 s, so the 0.5 s fade reaches progress 1 after about 30
				// frames; Mathf.Min keeps progress from going past 1.
				m_TransitionTimer = Mathf.Min(m_TransitionDuration, m_TransitionTimer + Time.unscaledDeltaTime);
				float transitionProgress = m_TransitionTimer / m_TransitionDuration; 
				
				m_TransitionIn.Volume = Mathf.Lerp(0f, m_TransitionInVolumeBackup, transitionProgress);
				// The outgoing volume follows the mirrored curve; at progress 0.4 the incoming
				// track is at 40% of its saved volume and the outgoing track at 60%.
				m_TransitionOut.Volume = Mathf.Lerp(0f, m_TransitionOutVolumeBackup, 1f - transitionProgress);

				// FloatEquals allows for rounding in the division; the crossfade ends by entering
				// the saved target state.
				if (ExtendedMath.FloatEquals(transitionProgress, 1f) &&
				    m_TransitionInState != DungeonMusicStates.Transition)
				{
					SetState((int) m_TransitionInState);
				}
			}

			private void OnLeaveTransition()
			{
				m_Current = m_TransitionIn;

				// The UnityEngine.Object bool check is false for null or destroyed players, so a
				// player destroyed during the fade is skipped.
				if (m_TransitionIn)
				{
					m_TransitionIn.Volume = m_TransitionInVolumeBackup;
				}
				
				if (m_TransitionOut)
				{
					m_TransitionOut.Volume = m_TransitionOutVolumeBackup;
					// The volume is put back before stopping, so the player is at its saved level
					// the next time it plays.
					m_TransitionOut.Stop();
				}
				
				m_TransitionIn = null;
				m_TransitionOut = null;
				
				m_TransitionInState = DungeonMusicStates.None;
			}
		}

		/// <summary>
		/// Instantiates a new copy of the unpooled prefab on every call.
		/// </summary>
		private class PersistentSoundPlayerProvider : ISoundPlayerProvider
		{
			private BaseAudio m_audioManager;

			public PersistentSoundPlayerProvider(BaseAudio audioManager)
			{
				m_audioManager = audioManager;
			}
			
			public SoundPlayerSingle GetSoundPlayerInstance_Single()
			{
				GameObject instance = GameObject.Instantiate(m_audioManager.SoundPlayerSingle);
				SoundPlayerSingle soundPlayerSingle = instance.GetComponent<SoundPlayerSingle>();

				return soundPlayerSingle;
			}

			public SoundPlayerRandom GetSoundPlayerInstance_Random()
			{
				GameObject instance = GameObject.Instantiate(m_audioManager.SoundPlayerRandom);
				SoundPlayerRandom soundPlayerRandom = instance.GetComponent<SoundPlayerRandom>();

				return soundPlayerRandom;
			}
		}
	}
}
