/*
 * Image fill bar that either jumps to a new value or eases toward it with a time-based damp,
 * stepped by repeated Update calls with the target value.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	using Rendavio;

	public class ProgressBar : MonoBehaviourExtended
	{
		public Image m_Image;

		private float m_Progress;
		private float m_ProgressTarget;
		[Range(0.0f, 3.0f)]
		public float m_ProgressDamping = 0f;
		private float m_ProgressSign = 1.0f;

		void Start()
		{
		}

		public void Update()
		{
			
		}
		
		/// <summary>
		/// The direction of travel is recorded when the target changes. Easing continues only while
		/// progress is still short of the target in that direction, so reaching the target stops
		/// further writes.
		/// </summary>
		public void Update(float progressValue)
		{
			float dt = TimeManager.GUIDeltaTime;
			if (dt == 0.0f)
			{
				return;
			}

			if (m_ProgressTarget != progressValue)
			{
				m_ProgressTarget = progressValue;

				if (m_ProgressDamping == 0.0f)
				{
					m_Progress = m_ProgressTarget;
					m_Image.fillAmount = m_Progress;
				}
				else
				{
					m_ProgressSign = Mathf.Sign(m_ProgressTarget - m_Progress);
				}
			}

			if (m_ProgressSign * m_ProgressTarget > m_ProgressSign * m_Progress)
			{
				m_Progress = Damp(m_Progress, m_ProgressTarget, dt, m_ProgressDamping);
				if (Mathf.Abs(m_ProgressTarget - m_Progress) < 0.001) // snap to target to avoid floating point residue
				{
					m_Progress = m_ProgressTarget;
				}

				m_Image.fillAmount = m_Progress;
			}
		}

		public void QuickFill(float progressValue)
		{
			m_ProgressTarget = progressValue;
			
			m_Progress = m_ProgressTarget;
			m_Image.fillAmount = m_Progress;
		}

		/// <summary>
		/// Weighted average of source and target: source 0, target 1, dt 0.1 and factor 0.9 give
		/// 0.1 / 1.0 = 0.1; a larger factor moves more slowly.
		/// </summary>
		public float Damp(float source, float target, float dt, float factor)
		{
			return (source * factor + target * dt) / (factor + dt);
		}
	}
}
