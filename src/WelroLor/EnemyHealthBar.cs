/*
 * Displays an enemy's health as a camera-facing bar that fades in on health changes and fades out
 * after m_displayDuration seconds with no change. NotifyHealthChanged activates it, starts the
 * fade-in only if it was not already showing, and restarts the timer. Update copies health to both
 * bars and counts the timer down with GUI delta time. SetTarget or OnFadeOutComplete deactivate
 * the object.
 */
using UnityEngine;
using Rendavio;
using UnityEngine.UI;

namespace WelroLor
{
	public class EnemyHealthBar : MonoBehaviourExtended
	{
		private const string c_fadeInTrigger = "FadeIn";
		private const string c_fadeOutTrigger = "FadeOut";
		private const string c_resetStateTrigger = "ResetState";

		private Animator m_animator;

		[SerializeField]
		private Image m_MainBar;
		[SerializeField]
		private ProgressBar m_SecondBar;

		[SerializeField, Range(0f, 10f)]
		private float m_displayDuration;
		private float m_displayTimer;

		private float m_currentEnemyHealth;

		public void Awake()
		{
			m_animator = GetComponent<Animator>();
		}

		public void SetTarget(GameObject newTarget)
		{
			// Resets to full health and a hidden state so the next notification starts a fresh
			// fade-in.
			m_currentEnemyHealth = 1f;
			m_displayTimer = 0f;
			gameObject.SetActive(false);
		}

		public void Update()
		{
			if (m_MainBar.fillAmount != m_currentEnemyHealth)
			{
				m_MainBar.fillAmount = m_currentEnemyHealth;
			}
			m_SecondBar.Update(m_currentEnemyHealth);

			if (m_displayTimer > 0f)
			{
				m_displayTimer -= TimeManager.GUIDeltaTime;
				if (m_displayTimer <= 0f)
				{
					// The opposite trigger is reset before one is set, so a still-pending fade-in
					// cannot fire after the fade-out; the same holds for the fade-in further down.
					m_animator.ResetTrigger(c_fadeInTrigger);
					m_animator.SetTrigger(c_fadeOutTrigger);
				}
			}
		}

		private void LateUpdate()
		{
			Transform localCameraTransform = Camera.main.transform;
			// Copies the camera's forward and up so the bar stays parallel to the screen.
			transform.rotation = Quaternion.LookRotation(localCameraTransform.forward, localCameraTransform.up);
		}

		public void NotifyHealthChanged(float newPercentage)
		{
			gameObject.SetActive(true);

			if (m_displayTimer <= 0f)
			{
				m_animator.ResetTrigger(c_fadeOutTrigger);
				m_animator.SetTrigger(c_fadeInTrigger);
			}

			m_displayTimer = m_displayDuration;
			m_currentEnemyHealth = newPercentage;
		}

		public void NotifyDeath()
		{
			if (m_displayTimer > 0f)
			{
				m_animator.ResetTrigger(c_fadeInTrigger);
				m_animator.SetTrigger(c_fadeOutTrigger);
			}
		}

		public void OnFadeOutComplete()
		{
			gameObject.SetActive(false);
		}
	}
}
