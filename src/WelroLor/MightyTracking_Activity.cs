using Rendavio;
using UnityEngine;

namespace WelroLor
{
	#region TrackingManager

	/// <summary>
	/// Tracks whether the player is interacting, sending a player start event on the first input
	/// and stopping the session after a stretch without input.
	/// </summary>
	public class MightyTracking_Activity : IControllable
	{
		const uint INACTIVITY_MAX = 300; //sec. anything above will generated a session stop

		/// <summary>
		/// uint.MaxValue marks "no input since the last reset"; IsPlayerActive and NoticeInput both
		/// key off it.
		/// </summary>
		uint m_latestInputTimestamp = uint.MaxValue;

		uint RealtimeSinceStartup { get { return (uint)Mathf.Max(0, Time.realtimeSinceStartup); } }

		public bool IsPlayerActive { get { return m_latestInputTimestamp != uint.MaxValue; } }

		public MightyTracking_Activity()
		{
		}

		/// <summary>
		/// While no input is recorded the difference is negative as an int but becomes a huge uint
		/// in the comparison, so the check must only fire once a real timestamp exists;
		/// ResetActivityTracker restores the sentinel after each stop.
		/// </summary>
		public void ManualUpdate()
		{
			//	Timed out
			if ((int)RealtimeSinceStartup - m_latestInputTimestamp >= INACTIVITY_MAX)
			{
				MightyTrackingManager.StopSession(MightyTrackingManager.PlayerStopCause.Inactivity);

				//  We need a manual reset of activity tracker to avoid double event from potential input to be sure that StartPlayerStart event will be sent later
				ResetActivityTracker();
			}
		}

		public void ResetActivityTracker()
		{
			m_latestInputTimestamp = uint.MaxValue;
		}

		public void NoticeInput()
		{
			// Only the first input after a reset sends the start event, so continuous input does
			// not repeat it.
			if (m_latestInputTimestamp == uint.MaxValue)
			{
				MightyTrackingManager.PlayerStartEvent();
			}

			m_latestInputTimestamp = RealtimeSinceStartup;
		}

		#region IControllable
		/// <summary>
		/// Input is counted even when it lands on UI, so menu taps keep the session alive.
		/// </summary>
		public bool IgnoreUI { get { return true; } }

		public void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
		{
			NoticeInput();
		}

		public void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
		{
			NoticeInput();
		}

		public void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
		{
			NoticeInput();
		}

		public void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
		{
			NoticeInput();
		}

		public void ResetInputs()
		{
		}
		#endregion
	}

	#endregion
}
