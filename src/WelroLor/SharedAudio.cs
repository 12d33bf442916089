/*
 * Plays shared UI sounds and holds the game's AudioMixer. Awake builds a private PoolManager and a
 * SharedAudioComponent, ManualStart creates pools of 3 single and 3 random sound players, and the
 * button methods play their SoundData through the component.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.Audio;

namespace WelroLor
{
	public sealed class SharedAudio : BaseAudio, ISoundPlayerProvider
	{
		[SerializeField][Header("Data - Button")] private SoundData		m_buttonReleased				= null;
		[SerializeField] private SoundData		m_buttonBackReleased			= null;
		/// <summary>
		/// Exposed through the AudioMixer property; GameAudioReverbComponent reaches it through
		/// MainProcess.SharedAudio to set the reverb parameters.
		/// </summary>
		[SerializeField] private AudioMixer		m_audioMixer					= null;

		private PoolManager						m_poolManager					= null;
		private AudioComponent					m_audioComponent				= null;

		public AudioMixer AudioMixer
		{
			get { return this.m_audioMixer; }
		}

		protected override void Awake()
		{
			base.Awake();

			this.m_poolManager = new PoolManager();
			this.m_poolManager.Initialize(this.transform);

			this.m_audioComponent = new SharedAudioComponent(this.transform);
		}

		public void ManualStart()
		{
			this.m_poolManager.CreatePoolIfNeeded(this.SoundPlayerSinglePoolable, null, PoolEmptyStrategy.Extend_Double, 3);
			this.m_poolManager.CreatePoolIfNeeded(this.SoundPlayerRandomPoolable, null, PoolEmptyStrategy.Extend_Double, 3);
		}

		public void PlayButtonReleased(bool isButtonDisabled = false)
		{
			this.m_audioComponent.Play(this.m_buttonReleased);
		}

		public void PlayBackButtonReleased()
		{
			this.m_audioComponent.Play(this.m_buttonBackReleased);
		}

		public override SoundPlayerSingle GetSoundPlayerInstance_Single()
		{
			// Players come from this instance's own PoolManager, whereas MenuAudio uses the static
			// MightyMenuPoolManager.
			return this.m_poolManager.GetElement<SoundPlayerSingle>(this.SoundPlayerSinglePoolable, null);
		}

		public override SoundPlayerRandom GetSoundPlayerInstance_Random()
		{
			return this.m_poolManager.GetElement<SoundPlayerRandom>(this.SoundPlayerRandomPoolable, null);
		}
	}
}
