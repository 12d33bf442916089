using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;
using System.Globalization;
using System.Text;

namespace WelroLor
{
	/// <summary>
	/// Shows damage per second over the last 20 seconds of the player's hits. OnPlayerAttack
	/// records each hit with the current game time. ManualUpdate drops hits older than that window,
	/// divides the summed damage of the rest by the time since the oldest hit kept, and writes the
	/// rounded value to the label.
	/// </summary>
	public class DpsCounter : MonoBehaviourExtended
	{
		private const float c_eventLifeTime = 20f;

		/// <summary>
		/// An event is a damage taken at a time
		/// </summary>
		public struct DpsEvent
		{
			public float Damage;
			public float Time;

			public DpsEvent(float damage)
			{
				Damage = damage;
				Time = TimeManager.GameTimeSinceStartup;
			}
		}

		public Text m_Label;

		private StringBuilder m_LabelStringBuilder = new StringBuilder(CurrencyCounterConstants.STRING_BUILDER_LENGTH);

		private List<DpsEvent> m_events = new List<DpsEvent>();

		private void Awake()
		{
		}

		public override void ManualUpdate()
		{
			float dt = TimeManager.GUIDeltaTime;
			if (dt == 0f || !gameObject.activeInHierarchy)
			{
				return;
			}

			float time = TimeManager.GameTimeSinceStartup;

			// remove the events that are expired
			for (int i = m_events.Count - 1; i >= 0; --i)
			{
				// Removal runs in reverse so RemoveAt does not shift entries that have not been
				// checked yet.
				if (time - m_events[i].Time >= c_eventLifeTime)
				{
					m_events.RemoveAt(i);
				}
			}


			// Events are appended as they happen, so index 0 holds the earliest kept hit and sets
			// the start of the window.
			float dps = 0f;
			if (m_events.Count > 0)
			{
				// damage of the time window
				float sumDamages = 0f;
				foreach (DpsEvent e in m_events)
				{
					sumDamages += e.Damage;
				}

				// dps depends on time window
				float timeWindow = time - m_events[0].Time;

				// the dps = sum of damages divided by the time window
				if (timeWindow > 0f)
				{
					// Example: hits of 30 at time 10 and 50 at time 14, read at time 15, give 80 /
					// 5 = 16. A single hit read in the same instant gives a zero window and leaves
					// dps at 0.
					dps = sumDamages / timeWindow;
				}

			}

			m_LabelStringBuilder.Remove(0, m_LabelStringBuilder.Length);
			m_LabelStringBuilder.AppendFormat(CultureInfo.InvariantCulture, CurrencyCounterConstants.STRING_BUILDER_FORMAT, Mathf.Round(dps));
			m_Label.text = m_LabelStringBuilder.ToString();
		}

		public void OnPlayerAttack(float damage)
		{
			m_events.Add(new DpsEvent(damage));
		}


		protected static class CurrencyCounterConstants
		{

			public const ushort STRING_BUILDER_LENGTH = 5;
			public const string STRING_BUILDER_FORMAT = "{0:F0}";
		}
	}
}
