using System;
using System.Collections.Generic;

namespace Rendavio.Online.UbiServices.Rest
{
	/// <summary>
	/// The REST side of the online services: the player's session, which gives the player's profile
	/// id. Without a session the player has no profile id, and callers fall back to the federated id
	/// (see GuildService.GetPlayerProfileId).
	/// </summary>
	public sealed class RestUbiService
	{
		/// <summary>
		/// Base address of the sessions service, ending with '/'. Init sets it from OnlineConfiguration.
		/// </summary>
		string ServerUrl { get; set; }

		public UbiServiceAuthentification Authentification
		{
			get;
			private set;
		}

		public void Init()
		{
			ServerUrl = OnlineConfiguration.GameServerUrl ?? "https://ubiservices.example/";
		}

		/// <summary>
		/// Signs the registered player in with its access token; on success the session is kept.
		/// </summary>
		public AsyncValue<UbiServiceAuthentification> CreateSession(string ubimobiAccessToken)
		{
			HttpRequestResult<UbiServiceAuthentification> request = new HttpRequestResult<UbiServiceAuthentification>
			{
				Method = "POST",
				Url = ServerUrl + "sessions",
				Parameters = new Dictionary<string, string> { { "ubimobi_access_token", ubimobiAccessToken } },
			};
			request.Then += () => Authentification = request.Value;
			request.Send();
			return request;
		}

		/// <summary>
		/// Forgets the session.
		/// </summary>
		public void Release()
		{
			Authentification = null;
		}

		public string GetPlayerProfileId()
		{
			return Authentification != null ? Authentification.profileId : null;
		}
	}
}
