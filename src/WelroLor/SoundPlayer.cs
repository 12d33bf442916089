/*
 * Tracks one playback of a SoundData on a Unity AudioSource: it caps how many instances of that
 * SoundData play at once, reports the end through callbacks, and returns itself to a pool when a
 * PoolElement is present. Initialize must run before Play, because Play and Reset read
 * m_SoundData. Play counts the instance and then hands off to Play_Core in subclasses. Stop,
 * StopSoft and ManualUpdate detect the end and call OnCompleted, which runs the completion
 * callback and then Reset. Reset unregisters from the audio manager, runs the abortion callback,
 * clears all callbacks and play state, and releases the instance slot.
 */
using System;
using System.Linq;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public abstract class SoundPlayer : MonoBehaviourExtended
	{
		[SerializeField] protected AudioSource m_AudioSource;
		private PoolElement m_PoolElement;

		protected SoundData m_SoundData;
		private float m_SoundFrequency = 1f;
		private bool m_SoundIsPlaying;
		private bool m_SoundIsPaused;
		private bool m_SoundStopOnFinish = true;

		private Action<SoundPlayer> m_AbortionCallback;
		private Action<SoundPlayer> m_CompletionCallback;
		private Action<SoundPlayer> m_UnregisterCallback;
       
		//
		// Properties
		//
		public AudioSource AudioSource { get { return m_AudioSource; } }
		public float Duration { get { return m_AudioSource.clip.length; } }
		/// <summary>
		/// Gives the playback position in seconds, using the reciprocal stored in Play_Core; for
		/// example, 22050 samples at 44100 Hz gives 0.5. Before Play_Core runs, the factor is 1, so
		/// Time returns the raw sample count.
		/// </summary>
		public float Time { get { return m_AudioSource.timeSamples * m_SoundFrequency; } }
		public float Volume { get { return m_AudioSource.volume; } set { m_AudioSource.volume = value; } }
		public bool StopOnFinish { set { m_SoundStopOnFinish = value; } }

		//
		// Monobehaviour
		//
		void Awake()
		{
			RefreshComponents();
		}

		public void RefreshComponents()
		{
			m_PoolElement = GetComponent<PoolElement>();
		}

		//
		// Methods
		//
		public void Play()
		{
			// Each play takes a slot that Reset releases; refused plays complete at once.
			m_SoundData.m_SoundInstanceCountCurrent++;
			// For example, with a max of 2 and two instances playing, a third Play raises the
			// count to 3, completes at once, and Reset brings the count back to 2.
			if (m_SoundData.m_SoundInstanceCountCurrent > m_SoundData.m_SoundInstanceCountMax)
			{
				OnCompleted();
				return;
			}

			Play_Core();
		}

		protected virtual void Play_Core()
		{
			// The reciprocal is stored so that Time can multiply instead of divide on each read.
			m_SoundFrequency = 1f / m_AudioSource.clip.frequency;
			m_SoundIsPlaying = true;

			// Watching the pool lets a return that happens elsewhere clear the callbacks through
			// OnReturnToPool.
			if (IsPoolable())
				WatchReturnToPool();
		}

		public virtual void Stop()
		{
			m_AudioSource.Stop();
			m_SoundIsPlaying = false;
			OnCompleted();
		}

		public virtual void StopSoft()
		{
			// A sound that has already ended completes now. Otherwise looping is turned off so the
			// clip ends on its own, and ManualUpdate then completes it, as long as StopOnFinish is
			// true.
			if (IsFinished())
			{
				m_SoundIsPlaying = false;
				OnCompleted();
				return;
			}

			m_AudioSource.loop = false;
		}

		public void Resume()
		{
			m_SoundIsPaused = false;
			m_AudioSource.UnPause();
		}

		public void Pause()
		{
			m_SoundIsPaused = true;
			m_AudioSource.Pause();
		}

		public override void ManualUpdate()
		{
			// When StopOnFinish is false, a finished sound stays in the playing state until Stop
			// or Reset is called.
			if (IsFinished() && m_SoundStopOnFinish)
				OnCompleted();
		}

		public void Attach(Transform source)
		{
			// SetParent with worldPositionStays false keeps this zero local position, so the
			// player sits at the source's origin.
			transform.localPosition = Vector3.zero;
			transform.SetParent(source, false);
		}

		public void Detach(Transform optionalParent = null)
		{
			// The world position is kept, so the sound stays where it was.
			transform.SetParent(optionalParent, true);
		}

		//
		// Soundinstance support:
		//
		protected void Initialize(SoundData soundData)
		{
			m_SoundData = soundData;
			SetAudioSourceProperties(m_AudioSource);
		}

		public bool HasSameSoundData(SoundData soundData)
		{
			return m_SoundData == soundData;
		}

		public bool IsPlaying()
		{
			// Both checks return false while paused or before Play_Core runs. IsFinished is true
			// only after the source has stopped and the position is back at zero.
			return m_SoundIsPlaying && !m_SoundIsPaused && (m_AudioSource.isPlaying || Time > 0);
		}

		public bool IsFinished()
		{
			return m_SoundIsPlaying && !m_SoundIsPaused && !m_AudioSource.isPlaying && Time <= 0;
		}

		//
		// Initialization stuff:
		//
		void SetAudioSourceProperties(AudioSource audioSource)
		{
			SetAudioSourceProperties(m_SoundData, audioSource);
		}

		public static void SetAudioSourceProperties(SoundData soundData, AudioSource audioSource)
		{
			SoundSourceData data = soundData.m_SoundSourceData;
			// Without source data, the AudioSource keeps its current settings.
			if (data == null)
				return;

			// A null mixer group leaves the existing output routing in place.
			if (data.OutputAudioMixerGroup != null)
				audioSource.outputAudioMixerGroup = data.OutputAudioMixerGroup;

			audioSource.bypassEffects = data.BypassEffects;
			audioSource.bypassListenerEffects = data.BypassListenerEffects;
			audioSource.bypassReverbZones = data.BypassReverbZones;
			audioSource.playOnAwake = data.PlayOnAwake;
			audioSource.loop = data.Loop;
			audioSource.priority = data.Priority;
			audioSource.volume = data.Volume;
			// Pitch is picked again on each Initialize, so every instance can sound different.
			audioSource.pitch = UnityEngine.Random.Range(data.PitchRandomMin, data.PitchRandomMax);
			audioSource.panStereo = data.PanStereo;
			audioSource.spatialBlend = data.SpatialBlend;
			audioSource.reverbZoneMix = data.ReverbZoneMix;
			audioSource.dopplerLevel = data.DopplerLevel;
			audioSource.spread = data.Spread;
			audioSource.rolloffMode = data.RolloffMode;
			audioSource.minDistance = data.MinDistance;
			audioSource.maxDistance = data.MaxDistance;
		}

		public void SetAbortionCallback(Action<SoundPlayer> abortionCallback)
		{
			m_AbortionCallback = abortionCallback;
		}

		public void ClearAbortionCallback()
		{
			m_AbortionCallback = null;
		}

		void OnAborted()
		{
			if (m_AbortionCallback != null)
				m_AbortionCallback(this);
		}

		public void SetCompletionCallback(BaseAudio audioManager, Action<SoundPlayer> completionCallback)
		{
			// Registration happens only when no completion callback is set, so repeated calls
			// before a Reset register once. The returned delegate is called later to unregister.
			if (m_CompletionCallback == null)
				m_UnregisterCallback = audioManager.RegisterSoundPlayer(this);
			
			m_CompletionCallback = completionCallback;
		}

		void OnCompleted()
		{
			// The callback runs before Reset clears it.
			if (m_CompletionCallback != null)
				m_CompletionCallback(this);
			Reset();
		}

		public void Reset()
		{
			if (m_UnregisterCallback != null)
				m_UnregisterCallback(this);
			
			OnAborted();
			
			m_CompletionCallback = null;
			m_AbortionCallback = null;
			m_UnregisterCallback = null;
			
			// Reset playstate to play from beginning:
			m_SoundIsPlaying = false;
			m_SoundIsPaused = false;
			m_SoundStopOnFinish = true;
			// Every Reset releases the slot its Play took, refused or not.
			m_SoundData.m_SoundInstanceCountCurrent--;
			
			// The player is returned to the pool last, after all of its state has been cleared.
			if (IsPoolable())
				ReturnToPool();
		}

		bool IsPoolable()
		{
			return m_PoolElement != null;
		}

		void ReturnToPool()
		{
			m_PoolElement.ReturnToPool();
		}

		void WatchReturnToPool()
		{
			m_PoolElement.ReturnToPoolWatcher.Add(OnReturnToPool);
		}

		/// <summary>
		/// Only the callbacks are cleared here; the play flags and the instance count are left
		/// unchanged.
		/// </summary>
		void OnReturnToPool(PoolElement poolElement)
		{
			if (m_UnregisterCallback != null)
				m_UnregisterCallback(this);
			
			OnAborted();
			
			m_CompletionCallback = null;
			m_AbortionCallback = null;
			m_UnregisterCallback = null;
		}

		public override string ToString()
		{
			return m_SoundData != null ? "SoundData: " + m_SoundData.name + " | Parent: " + (transform.parent != null ? transform.parent.gameObject.name : "null") : gameObject.name;
		}
	}
}
