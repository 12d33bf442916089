using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Measures the frame rate while it lives (e.g. during an automated run) and logs the number
	/// of frames, the average frame rate and the slowest frame when it goes away.
	/// </summary>
	public class PerformanceTracker : MonoBehaviour
	{
		private int		m_frameCount		= 0;
		private float	m_totalTime			= 0f;
		private float	m_slowestFrameTime	= 0f;

		void Update()
		{
			float frameTime = Time.unscaledDeltaTime;
			m_frameCount++;
			m_totalTime += frameTime;
			if (frameTime > m_slowestFrameTime)
				m_slowestFrameTime = frameTime;
		}

		void OnDestroy()
		{
			if (m_frameCount == 0 || m_totalTime <= 0f)
				return;
			Debug.Log(string.Format("Performance: {0} frames, {1:0.0} fps on average, slowest frame {2:0.000} s",
				m_frameCount, m_frameCount / m_totalTime, m_slowestFrameTime));
		}
	}
}
