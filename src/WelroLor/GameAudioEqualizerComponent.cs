/*
 * Drives an audio mixer EQ parameter from the health progress that the HumanGamePlayer reports.
 * The watcher only stores the latest value. Each ManualUpdate moves the smoothed progress toward
 * that value, evaluates the curve at the smoothed progress, and writes the result, clamped to
 * 0..1, to the shared mixer. Reset snaps back to full progress at once.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace WelroLor
{
	[System.Serializable]
	public class GameAudioEqualizerComponent
	{
		private const string AUDIO_MIXER_EQ_FREQUENCY_GAIN = "EQ_FrequencyGain";

		private const float CORE_DEFAULT_PROGRESS = 1f;
		private const float CORE_DEFAULT_DAMPING = 0f;

		[SerializeField][Header("Audio Data")]
		private AnimationCurve m_EqualizerPlayerLife;
		[SerializeField]
		private float m_EqualizerDamping;

		private float m_ProgressLatest = CORE_DEFAULT_PROGRESS;
		private float m_Progress = CORE_DEFAULT_PROGRESS;

		public void Initialize(HumanGamePlayer humanGamePlayer)
		{
			humanGamePlayer.RegisterHealthProgressWatcher(NoticePlayerHealthProgress);
		}

		public void Reset()
		{
			// The target is set to full, then applied with zero damping, so m_Progress jumps
			// straight to 1 and the mixer is written once.
			NoticePlayerHealthProgress(CORE_DEFAULT_PROGRESS);

			ResfreshEqualizerPlayerLife_CustomDamping(CORE_DEFAULT_DAMPING);
		}

		public void ManualUpdate()
		{
			ResfreshEqualizerPlayerLife();
		}
		
		private void ResfreshEqualizerPlayerLife()
		{
			ResfreshEqualizerPlayerLife(m_ProgressLatest);
		}

		private void ResfreshEqualizerPlayerLife_CustomDamping(float equalizerDamping)
		{
			ResfreshEqualizerPlayerLife(m_ProgressLatest, equalizerDamping);
		}

		private void ResfreshEqualizerPlayerLife(float progress)
		{
			ResfreshEqualizerPlayerLife(progress, m_EqualizerDamping);
		}

		private void ResfreshEqualizerPlayerLife(float progress, float equalizerDamping)
		{
			// Skips the mixer write while the smoothed value already equals the target, so a
			// steady value costs no SetFloat call each frame.
			if (m_ProgressLatest == m_Progress)
				return;
			
			if (equalizerDamping == 0f)
			{
				m_Progress = m_ProgressLatest;
			}
			else
			{
				float distance = m_ProgressLatest - m_Progress;
				float sign = Mathf.Sign(distance);
			
				m_Progress = Damp(m_Progress, m_ProgressLatest, Time.unscaledDeltaTime, m_EqualizerDamping);
			}

			ResfreshEqualizerValue();
		}

		private float Damp(float source, float target, float dt, float factor)
		{
			// A weighted average of the current value and the target by factor and dt; for
			// example, source 1, target 0, factor 0.2 and dt 0.02 give 0.2 / 0.22 ≈ 0.91, so a
			// larger factor moves more slowly.
			return (source * factor + target * dt) / (factor + dt);
		}

		private void ResfreshEqualizerValue()
		{
			AudioMixer audioMixer = Rendavio.SingletonMonoBehaviour<MainProcess>.Instance.SharedAudio.AudioMixer;
			audioMixer.SetFloat(AUDIO_MIXER_EQ_FREQUENCY_GAIN, Mathf.Clamp01(m_EqualizerPlayerLife.Evaluate(m_Progress)));
		}

		private void NoticePlayerHealthProgress(float progress)
		{
			m_ProgressLatest = progress;
		}
	}
}
