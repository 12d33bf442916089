using System;

namespace Rendavio.Online.UbiServices.Rest
{
	/// <summary>
	/// The REST side of the online services: the player's session. Without a session the player has
	/// no profile id, and callers fall back to the federated id (see GuildService.GetPlayerProfileId).
	/// </summary>
	public sealed class RestUbiService
	{
		public UbiServiceAuthentification Authentification
		{
			get;
			private set;
		}

		public void Init()
		{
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
