using System;
using System.Collections.Generic;
using Rendavio.Online.OMS;
using Rendavio.Online.RendezVous;

namespace Rendavio.Online.Guild
{
	/// <summary>
	/// Creates a guild in four steps: a game session for the guild's chat room, the chat bucket in
	/// it, the guild itself (its metadata names the session under "gameSessionId"), then the caches
	/// of the player's clan profile and the new guild. The creation cost is taken only once the
	/// server has made the guild. Ends with a CreateResult in Value, or in FailedValue when the
	/// player cannot pay or a request fails.
	/// </summary>
	public sealed class GuildCreationTask : AsyncValue<CreateResult>
	{
		readonly GuildService m_service;
		readonly string m_name;
		readonly string m_banner;
		readonly string m_description;
		readonly string m_inviteType;
		readonly int m_levelRequired;
		readonly int m_mightyRequired;
		readonly string m_location;

		public GuildCreationTask(GuildService service, string name, string banner, string description, string inviteType, int levelRequired, int mightyRequired, string location)
		{
			m_service = service;
			m_name = name;
			m_banner = banner;
			m_description = description;
			m_inviteType = inviteType;
			m_levelRequired = levelRequired;
			m_mightyRequired = mightyRequired;
			m_location = location;
		}

		public void Run()
		{
			if (!m_service.CanCreate())
			{
				Fail("Not enough soft currency to create a guild");
				return;
			}

			// Any player may join a guild, so its chat session is open to all.
			var request = new Dictionary<string, string>();
			request["allowed"] = "all";
			AsyncValue<GameSession> session = m_service.OnlineMobileServices.CreateGameSession(request);
			session.Then += () => CreateChatBucket((string)session.Value["game_session_id"]);
			session.Except += () => Fail(session);
		}

		// The bucket is made in the session CreateGameSession has just stored as the current one.
		void CreateChatBucket(string gameSessionId)
		{
			var request = new Dictionary<string, string>();
			request["bucket"] = "guild_chatroom";
			AsyncValue<SimpleJSON.JSONNode> bucket = m_service.OnlineMobileServices.CreateGameSessionBucketData(request);
			bucket.Then += () => CreateClan(gameSessionId);
			bucket.Except += () => Fail(bucket);
		}

		void CreateClan(string gameSessionId)
		{
			var metadata = new MetaDataCollection
			{
				{"banner", m_banner },
				{"description", m_description },
				{"required_level", m_levelRequired },
				{"required_mighty", m_mightyRequired },
				{"gameSessionId", gameSessionId },
			};

			AsyncValue<ClanInfo> clan = m_service.RendezVous.CreateClan(m_service.RdvClanCategory, m_name, String.Empty, m_location, m_inviteType, metadata);
			clan.Then += () =>
			{
				long guildId = Convert.ToInt64(clan.Value["id"].Value);
				if (!m_service.TryRemoveSoftCurrency(m_service.GuildCreationCostSoftCurrency))
					this.LogWarning("The guild was made but its cost could not be taken");
				FillCaches(guildId);
			};
			clan.Except += () => Fail(clan);
		}

		void FillCaches(long guildId)
		{
			AsyncCounter counter = new AsyncCounter();
			counter.WaitAll(
				m_service.RequestClanProfile(m_service.GetPlayerProfileId()),
				m_service.RequestClanInfo(guildId));
			counter.Then += () => Value = new CreateResult { GuildId = guildId };
			counter.Except += () => Fail(counter);
		}

		void Fail(Async failed)
		{
			HttpError error = failed.FailedValue as HttpError;
			if (error != null)
				Fail(error.Message);
			else
				Fail(failed.FailedValue != null ? failed.FailedValue.ToString() : "Request failed");
		}

		void Fail(string message)
		{
			this.LogWarning(message);
			FailedValue = new CreateResult { ErrorMessage = message };
		}
	}
}
