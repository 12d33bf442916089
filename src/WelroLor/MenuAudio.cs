/*
 * Plays the menu music as an intro clip that crossfades into a loop clip, driven by a small state
 * machine advanced from ManualUpdate. ManualStart creates the menu sound player pools and then
 * requests PlayMain; PlayMainMusic and StopMainMusic only request states. Clips play through a
 * MenuAudioComponent, and the GetSoundPlayerInstance_* overrides take players from
 * MightyMenuPoolManager.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public sealed class MenuAudio : BaseAudio, ISoundPlayerProvider
	{
		[Header("Data - Music")]
		[SerializeField] private SoundData	m_menuMusicIntro				= null;
		[SerializeField] private SoundData	m_menuMusicLoop					= null;

		private AudioComponent				m_audioComponent				= null;
		private MenuMusicFSM				FSM								= null;

		protected override void Awake()
		{
			base.Awake();

			FSM = new MenuMusicFSM(this);
			m_audioComponent = new MenuAudioComponent(this.transform);
		}

		public void ManualStart()
		{
			// Both pools start with 5 players and are the pools the GetSoundPlayerInstance_*
			// overrides take free elements from; they are created before the music is requested.
			MightyMenuPoolManager._CreatePoolIfNeeded(this.SoundPlayerSinglePoolable, null, PoolEmptyStrategy.Extend_Double, 5);
			MightyMenuPoolManager._CreatePoolIfNeeded(this.SoundPlayerRandomPoolable, null, PoolEmptyStrategy.Extend_Double, 5);
			this.PlayMainMusic();
		}

		public override void ManualUpdate()
		{
			base.ManualUpdate();
			FSM.ManualUpdate();
		}

		public void PlayMainMusic()
		{
			FSM.SetState((int)MenuMusicStates.PlayMain);
		}

		public void StopMainMusic()
		{
			FSM.SetState((int)MenuMusicStates.StopMain);
		}

		public override SoundPlayerSingle GetSoundPlayerInstance_Single()
		{
			return MightyMenuPoolManager.GetFreeElement<SoundPlayerSingle>(this.SoundPlayerSinglePoolable, null);
		}

		public override SoundPlayerRandom GetSoundPlayerInstance_Random()
		{
			return MightyMenuPoolManager.GetFreeElement<SoundPlayerRandom>(this.SoundPlayerRandomPoolable, null);
		}

		// Nested types
		private enum MenuMusicStates
		{
			None,
			PlayMain,
			PlayingMainIntro,
			PlayingMainLoop,
			Transition,
			StopMain
		}

		// Nested classes
		private sealed class MenuMusicFSM : FlexibleFSM
		{
			/// <summary>
			/// Volumes saved when Transition is entered and put back when it is left, so neither
			/// player stays at a faded volume.
			/// </summary>
			private float			m_TransitionOutVolumeBackup		= 1;
			private float			m_TransitionInVolumeBackup		= 1;
			/// <summary>
			/// Crossfade length in seconds of unscaled time, and also how close to the intro's end
			/// the loop is started.
			/// </summary>
			private float			m_TransitionDuration			= 0.5f;

			private MenuAudio		m_MenuAudio						= null;

			private SoundPlayer		m_Current						= null;
			private SoundPlayer		m_TransitionOut					= null;
			private SoundPlayer		m_TransitionIn					= null;
			/// <summary>
			/// State entered once a crossfade completes.
			/// </summary>
			private MenuMusicStates	m_TransitionInState				= MenuMusicStates.None;
			private float			m_TransitionTimer				= 0;

			/// <summary>
			/// The FSM needs its owning MenuAudio to reach the clips and the audio component, so
			/// only the constructor that takes one can be used.
			/// </summary>
			private MenuMusicFSM()
				:base()
			{
				throw new System.Exception("use the ctor with arguments instead!");
			}

			public MenuMusicFSM(MenuAudio menuAudio)
				: base()
			{
				this.m_MenuAudio = menuAudio;
				this.CreateStatesFromEnum(typeof(MenuMusicStates));
				this.InitialState = (int)MenuMusicStates.None;
			}

			private void OnEnterPlayMain()
			{
				// The first play starts the intro at volume 1 with no fade; a later PlayMain
				// crossfades from the current player to a fresh intro.
				if (this.m_Current == null)
				{
					this.m_Current = this.m_MenuAudio.m_audioComponent.Play(this.m_MenuAudio.m_menuMusicIntro);
					this.m_Current.Volume = 1;
					this.m_Current.StopOnFinish = false;

					this.SetState((int)MenuMusicStates.PlayingMainIntro);
					return;
				}

				this.m_TransitionOut = this.m_Current;
				this.m_TransitionIn = this.m_MenuAudio.m_audioComponent.Play(this.m_MenuAudio.m_menuMusicIntro);
				this.m_TransitionIn.StopOnFinish = false;
				this.m_TransitionInState = MenuMusicStates.PlayingMainIntro;

				this.SetState((int)MenuMusicStates.Transition);
			}

			private void OnUpdatePlayingMainIntro()
			{
				// Starts the loop once less than 0.5 s of the intro remains, so a 10 s intro hands
				// over at 9.5 s and the two clips overlap during the fade.
				if (this.m_Current.Duration - this.m_Current.Time < this.m_TransitionDuration)
				{
					this.m_TransitionOut = this.m_Current;
					this.m_TransitionIn = this.m_MenuAudio.m_audioComponent.Play(this.m_MenuAudio.m_menuMusicLoop);
					this.m_TransitionIn.StopOnFinish = false;
					this.m_TransitionInState = MenuMusicStates.PlayingMainLoop;

					this.SetState((int)MenuMusicStates.Transition);
				}
			}

			private void OnEnterTransition()
			{
				this.m_Current = null;	// do not stop the current sound just now!
				this.m_TransitionTimer = 0;
				this.m_TransitionOutVolumeBackup = this.m_TransitionOut.Volume;
				this.m_TransitionInVolumeBackup = this.m_TransitionIn.Volume;
				this.m_TransitionIn.Volume = 0;
			}

			private void OnUpdateTransition()
			{
				// The timer is clamped at the duration and advances by unscaled time, so the fade
				// ignores Time.timeScale; after 0.25 s the factor is 0.5 and both players sit at
				// half their saved volumes.
				this.m_TransitionTimer = Mathf.Min(this.m_TransitionDuration, this.m_TransitionTimer + Time.unscaledDeltaTime);

				float factor = this.m_TransitionTimer / this.m_TransitionDuration;
				this.m_TransitionIn.Volume = Mathf.Lerp(0, this.m_TransitionInVolumeBackup, factor);
				this.m_TransitionOut.Volume = Mathf.Lerp(0, this.m_TransitionOutVolumeBackup, 1 - factor);

				// FloatEquals absorbs rounding in the factor, and the state check keeps Transition
				// from re-entering itself.
				if (ExtendedMath.FloatEquals(factor, 1) && this.m_TransitionInState != MenuMusicStates.Transition)
				{
					this.SetState((int)this.m_TransitionInState);
				}
			}

			private void OnLeaveTransition()
			{
				// The incoming player becomes current; the outgoing one is stopped only now, after
				// its saved volume is put back.
				this.m_Current = this.m_TransitionIn;
				if (this.m_TransitionIn)
				{
					this.m_TransitionIn.Volume = this.m_TransitionInVolumeBackup;
				}

				if (this.m_TransitionOut)
				{
					this.m_TransitionOut.Volume = this.m_TransitionOutVolumeBackup;
					this.m_TransitionOut.Stop();
				}

				this.m_TransitionIn = null;
				this.m_TransitionOut = null;
				this.m_TransitionInState = MenuMusicStates.None;
			}

			private void OnEnterStopMain()
			{
				// Stops the current music at once, without a fade, then returns to None.
				if (this.m_Current != null)
				{
					this.m_Current.Stop();
					this.m_Current = null;
				}

				this.SetState((int)MenuMusicStates.None);
			}
		}
	}
}
