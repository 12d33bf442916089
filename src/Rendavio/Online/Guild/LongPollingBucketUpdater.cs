using System;
using Rendavio.Online.OMS;

namespace Rendavio.Online.Guild
{
	/// <summary>
	/// Keeps one long-poll request open on a bucket of a guild's game session (the chat room, say)
	/// and hands every answer to Received. It starts polling on the frame after it is built and stops
	/// when disposed. A "log" bucket resumes after the "id" of the last entry received, an "object"
	/// bucket from the "cas" value of the last answer, so no entry is delivered twice.
	/// </summary>
	public sealed class LongPollingBucketUpdater : IUpdateable, IDisposable, ILogger
	{
		readonly GuildService m_service;
		AsyncValue<GameSessionBucketData[]> m_request;
		string m_resumeValue;
		bool m_disposed;
		// After a failed poll the next one waits, so a server that is down is not asked every frame.
		DateTime m_nextPoll;

		public LongPollingBucketUpdater(GuildService service)
		{
			m_service = service;
			AsyncManager.Instance.RegisterUpdateable(this);
		}

		public long GuildId { get; set; }

		public string Bucket { get; set; }

		public string BucketType { get; set; }

		public event Action<GameSessionBucketData[]> Received;

		public string LogPrefix { get { return "[LongPollingBucketUpdater]"; } }

		/// <summary>
		/// Sends the next poll once the previous one has answered. Nothing is sent while the guild has
		/// no game session in the cache (its clan info not yet fetched).
		/// </summary>
		public void Update()
		{
			if (m_disposed || m_request != null || DateTime.Now < m_nextPoll)
				return;

			string gameSessionId = m_service.GetGameSessionId(GuildId);
			if (string.IsNullOrEmpty(gameSessionId))
				return;

			AsyncValue<GameSessionBucketData[]> request = m_service.RequestLogBucketDataLongPoll(gameSessionId, Bucket, BucketType, m_resumeValue);
			m_request = request;
			request.Then += () =>
			{
				m_request = null;
				GameSessionBucketData[] data = request.Value;
				if (m_disposed || data == null || data.Length == 0)
					return;

				string key = BucketType == "object" ? "cas" : "id";
				string last = data[data.Length - 1][key].Value;
				if (!string.IsNullOrEmpty(last))
					m_resumeValue = last;

				if (Received != null)
					Received(data);
			};
			request.Except += () =>
			{
				this.LogWarning("Poll of bucket " + Bucket + " failed: " + request.FailedValue);
				m_nextPoll = DateTime.Now + c_retryDelay;
				m_request = null;
			};
		}

		static readonly TimeSpan c_retryDelay = new TimeSpan(0, 0, 10);

		public void Dispose()
		{
			m_disposed = true;
			AsyncManager.Instance.UnregisterUpdateable(this);
		}
	}
}
