/*
 * Savable that keeps install date, session count and total play time in Tracking.sav. Play time is
 * accumulated lazily: the last RealTimeSinceStartup reading is kept, and the difference is folded
 * into the stored total on application pause, where the data is then saved by force, and before
 * the forced save when SaveManager is destroyed.
 */
using System;
using System.Globalization;

using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[SavableFileName("Tracking.sav")]
	public sealed class MightyTrackingSave : Savable
	{
		#region	RealTimeSinceStartup Variables

		/// <summary>
		/// RealTimeSinceStartup reading at the last refresh; starts at 0.
		/// </summary>
		private uint m_gameSessionDuration;

		#endregion

		#region MightyTrackingSave Variables

		private MightyTrackingSaveData m_trackingSaveData = new MightyTrackingSaveData();

		public string InstallDate { get { return m_trackingSaveData.InstallDate; } }
		public uint GameSessionCount { get { return m_trackingSaveData.GameSessionCount; } }
		/// <summary>
		/// Adds the unflushed time, e.g. stored 100, last refresh at 40, now 55 gives 115.
		/// </summary>
		public ulong GameSessionDurationTotal { get { return m_trackingSaveData.GameSessionDurationTotal + RealTimeSinceLastRefresh; } }
		private uint RealTimeSinceLastRefresh { get { return RealTimeSinceStartup - m_gameSessionDuration; } }
		public uint RealTimeSinceStartup { get { return (uint)Mathf.CeilToInt(TimeManager.LastFrameTime); } }

		#endregion

		/// <summary>
		/// SaveManager and MainProcess instances must exist when this is constructed. A loaded file
		/// replaces the whole data object, so its stored install date overrides the one set here.
		/// </summary>
		public MightyTrackingSave()
		{
			SaveManager.Instance.RegisterSavableOnDestroy(this);

			RegisterGameSessionDurationWatchers();
			SetInstallDate();
		}

		private void RegisterGameSessionDurationWatchers()
        {
            MainProcess mainProcess = SingletonMonoBehaviour<MainProcess>.Instance;
            mainProcess.RegisterApplicationPauseWatcher(SaveGameSessionDurationTotal);
        }

		#region Savable Methods

		public override SavableData GetSavableObject()
		{
			return m_trackingSaveData;
		}

		public override void SetupFromSavableObject(SavableData source)
		{
			m_trackingSaveData = (MightyTrackingSaveData)source;
		}

		public override void PrepareSaveOnDestroy()
		{
			RefreshGameSessionDurationTotal();
		}

		#endregion

		public void IncreaseGameSessionCount()
		{
			m_trackingSaveData.GameSessionCount++;
		}

		private void SetInstallDate()
		{
			m_trackingSaveData.InstallDate = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture); // We use the ISO 8601 "round-trip" format for storage.
		}

		private void RefreshGameSessionDurationTotal()
        {
            // Read before the mark moves, otherwise the difference would be 0.
            uint realTimeSinceLastRefresh = RealTimeSinceLastRefresh;
            m_gameSessionDuration = RealTimeSinceStartup;
            m_trackingSaveData.GameSessionDurationTotal += realTimeSinceLastRefresh;
        }

		private void SaveGameSessionDurationTotal()
		{
			RefreshGameSessionDurationTotal();
			SaveManager.Instance.Save(this, true);
		}
    }
}
