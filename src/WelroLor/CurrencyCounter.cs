/*
 * Shows a currency total that counts up smoothly to higher amounts and snaps down to lower ones.
 * OnCurrencyGathered only stores the latest amount, and each ManualUpdate passes it to Refresh.
 * Refresh animates the label and steps the Animator by hand with GUI delta time, so nothing moves
 * while that delta is zero or the object is inactive.
 */
using System.Globalization;
using System.Text;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	[RequireComponent(typeof(Animator))]
	public class CurrencyCounter : MonoBehaviourExtended
	{
		public Text m_Label;
		private Animator m_Animator;
		private StringBuilder m_LabelStringBuilder = new StringBuilder(CurrencyCounterConstants.STRING_BUILDER_LENGTH);

		public float m_CurrencyIncrementDuration = 0.5f;
		private float m_CurrencyAmountLatest = 0;
		private float m_CurrencyAmount = 0;
		/// <summary>
		/// Target the displayed amount counts toward; comparing new values against it tells whether
		/// the total went up or down.
		/// </summary>
		private float m_CurrencyIncrementMax = 0;
		private float m_CurrencyIncrementSpeed;

		private void Awake()
		{
			m_Animator = GetComponent<Animator>();
		}

		private void Start()
		{
			m_Animator.speed = 0.0f;
		}

		public override void ManualUpdate()
		{
			Refresh(m_CurrencyAmountLatest);
		}

		public void Reset()
		{
			m_CurrencyAmountLatest = 0f;
		}

		public void OnCurrencyGathered(int currencyAmount)
		{
			m_CurrencyAmountLatest = currencyAmount;
		}

		public void Refresh(float currencyValue)
		{
			float dt = TimeManager.GUIDeltaTime;
			if (dt == 0f || !gameObject.activeInHierarchy)
			{
				return;
			}

			float nextCurrencyValue = currencyValue;
			if (nextCurrencyValue > m_CurrencyIncrementMax)
			{
				m_Animator.SetTrigger(CurrencyCounterConstants.ANIMATOR_PARAMETER_ONBUMP);
				m_CurrencyIncrementMax = nextCurrencyValue;
				// Speed is chosen so the count reaches the target in m_CurrencyIncrementDuration
				// seconds: going from 0 to 100 with 0.5 s gives 200 per second, so 0.1 s frames
				// show 20, then 40, and so on.
				m_CurrencyIncrementSpeed = (m_CurrencyIncrementMax - m_CurrencyAmount) / m_CurrencyIncrementDuration;
			}
			else if (nextCurrencyValue < m_CurrencyIncrementMax)
			{
				m_CurrencyIncrementMax = nextCurrencyValue;
				m_CurrencyAmount = nextCurrencyValue;

				m_LabelStringBuilder.Remove(0, m_LabelStringBuilder.Length);
				m_LabelStringBuilder.AppendFormat(CultureInfo.InvariantCulture, CurrencyCounterConstants.STRING_BUILDER_FORMAT, Mathf.Round(m_CurrencyAmount));
				m_Label.text = m_LabelStringBuilder.ToString();
			}

			if (m_CurrencyIncrementMax > m_CurrencyAmount)
			{
				// Min stops the last step from overshooting the target.
				m_CurrencyAmount = Mathf.Min(m_CurrencyIncrementMax, m_CurrencyAmount + m_CurrencyIncrementSpeed * dt);

				m_LabelStringBuilder.Remove(0, m_LabelStringBuilder.Length);
				m_LabelStringBuilder.AppendFormat(CultureInfo.InvariantCulture, CurrencyCounterConstants.STRING_BUILDER_FORMAT, Mathf.Round(m_CurrencyAmount));
				m_Label.text = m_LabelStringBuilder.ToString();
			}

			// The Animator is kept at speed 0 and advanced only here by dt, so the bump plays only
			// while Refresh runs.
			m_Animator.speed = 1.0f;
			m_Animator.Update(dt);
			m_Animator.speed = 0.0f;
		}

		protected static class CurrencyCounterConstants
		{
			public static int ANIMATOR_PARAMETER_ONBUMP = Animator.StringToHash("OnBump");

			public const ushort STRING_BUILDER_LENGTH = 5;
			public const string STRING_BUILDER_FORMAT = "{0:F0}";
		}
	}
}
