using UnityEngine;
using UnityEngine.UI;

using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Header above the daily castle briefing: the castle name and the time left before the event
	/// closes.
	/// </summary>
	public sealed class MenuDailyLimitedCastleUI : MonoBehaviourExtended
	{
		[Header("UI Elements")]
		[SerializeField] private GameObject m_questBriefingHeader;
		[SerializeField] private Text m_castleName;
		[SerializeField] private Text m_remainingTime;

		public void ShowQuestBriefingHeader(DailyLimitedCastle dailyLimitedCastle)
		{
			m_questBriefingHeader.SetActive(true);
			m_castleName.text = dailyLimitedCastle.CastleData.NameLocalizationId;
			RefreshQuestBriefingHeader(dailyLimitedCastle);
		}

		/// <summary>
		/// Days are shown only while at least one full day is left, e.g. "1d 06:00:00" or
		/// "05:59:59".
		/// </summary>
		public void RefreshQuestBriefingHeader(DailyLimitedCastle dailyLimitedCastle)
		{
			int days, hours, minutes, seconds;
			dailyLimitedCastle.GetRemainingTime(out days, out hours, out minutes, out seconds);

			string time = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
			m_remainingTime.text = days > 0 ? string.Format("{0}d {1}", days, time) : time;
		}

		public void HideQuestBriefingHeader()
		{
			m_questBriefingHeader.SetActive(false);
		}
	}
}
