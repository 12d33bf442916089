/*
 * Drives two progress bars and their icons from rift timer and completion progress. The watcher
 * callbacks only store the latest values, and ManualUpdate passes them to Refresh. Refresh maps
 * each 0–1 progress into the fill range between start and end, moves the matching icon's
 * horizontal anchors there and feeds the mapped value to the bar.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class RiftProgressBar : MonoBehaviourExtended
	{
		[SerializeField]
		private ProgressBar m_CompletionProgressBar;
		[SerializeField]
		private ProgressBar m_TimerProgressBar;
		
		[SerializeField]
		private RectTransform m_CompletionIcon;
		[SerializeField]
		private RectTransform m_TimerIcon;

		[SerializeField]
		private float m_FillAmountStart = 0.13f;
		[SerializeField]
		private float m_FillAmountEnd = 0.87f;

		/// <summary>
		/// Start at -1 so the first Refresh with any progress in 0–1 positions the icons.
		/// </summary>
		private float m_TimerProgress = -1f;
		private float m_TimerProgressLatest;
		private float m_CompletionProgress = -1f;
		private float m_CompletionProgressLatest;

		void Awake()
		{
		}

		public void OnTimerProgressChanged(float timerProgress)
		{
			m_TimerProgressLatest = timerProgress;
		}
		public void OnCompletionProgressChanged(float completionProgress)
		{
			m_CompletionProgressLatest = completionProgress;
		}

		public override void ManualUpdate()
		{
			Refresh(m_TimerProgressLatest, m_CompletionProgressLatest);
		}

		public void Refresh(float timerProgress, float completionProgress)
		{
			float dt = TimeManager.GUIDeltaTime;
			if (dt == 0.0f || !gameObject.activeInHierarchy)
			{
				return;
			}

			// The bar is fed every frame, so its damping keeps advancing between value changes.
			if (m_TimerProgress != timerProgress)
			{
				m_TimerProgress = timerProgress;

				// Maps progress into the fill range: with 0.13 and 0.87, progress 0.5 gives 0.13 +
				// 0.74 × 0.5 = 0.5.
				float fillAmount = Mathf.Lerp(m_FillAmountStart, m_FillAmountEnd, m_TimerProgress);

				m_TimerIcon.anchorMin = new Vector2(fillAmount, m_TimerIcon.anchorMin.y);
				m_TimerIcon.anchorMax = new Vector2(fillAmount, m_TimerIcon.anchorMax.y);
			}
			m_TimerProgressBar.Update(Mathf.Lerp(m_FillAmountStart, m_FillAmountEnd, m_TimerProgress));

			if (m_CompletionProgress != completionProgress)
			{
				m_CompletionProgress = completionProgress;

				float fillAmount = Mathf.Lerp(m_FillAmountStart, m_FillAmountEnd, m_CompletionProgress);

				m_CompletionIcon.anchorMin = new Vector2(fillAmount, m_CompletionIcon.anchorMin.y);
				m_CompletionIcon.anchorMax = new Vector2(fillAmount, m_CompletionIcon.anchorMax.y);
			}
			m_CompletionProgressBar.Update(Mathf.Lerp(m_FillAmountStart, m_FillAmountEnd, m_CompletionProgress));
		}
	}
}
