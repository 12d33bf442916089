using System;
using System.Collections.Generic;
using Rendavio.Online.OMS;
using UnityEngine;

namespace Rendavio.Online.Guild
{
	/// <summary>
	/// The login sequence, reported step by step through ConnectionCb.StepChanged:
	/// "Configuration" (the server's endpoints), "Registration" (this device), "Session" (the
	/// player's online-services session and profile id, when those services are in use), "Profile"
	/// (the player's federated profile, made when there is none), "Guild" (the player's clan and
	/// content profiles and guild, when the guild server is in use) and "Shop"
	/// (ConnectionCb.InitializeShop). The callback
	/// emits Then at the end, or fails with the failed request's value at the first error. The
	/// Offline mode fails at once.
	/// </summary>
	public sealed class ConnectionTask : ILogger
	{
		public GuildService GuildService { get; set; }

		public ConnectionCb ConnectionCb { get; set; }

		public OnlineConfiguration.ConnectionModeType ConnectionMode { get; set; }

		public string LogPrefix { get { return "[ConnectionTask]"; } }

		// A profile is made at most once; if the server still has none afterwards, the login fails.
		bool m_profileCreated;

		OnlineMobileService Oms { get { return GuildService.OnlineMobileServices; } }

		public void Run()
		{
			if (ConnectionMode == OnlineConfiguration.ConnectionModeType.Offline || OnlineConfiguration.IsOffline)
			{
				ConnectionCb.FailedValue = "Offline";
				return;
			}

			ConnectionCb.EmitStepChanged("Configuration");
			var parameters = new Dictionary<string, string>
			{
				{"product", OnlineConfiguration.ApplicationId},
				{"portal", OnlineConfiguration.HoustonPortal},
				{"version", OnlineConfiguration.HoustonVersion},
			};
			Async configuration = Oms.InitConfiguration(parameters);
			configuration.Then += RegisterDevice;
			configuration.Except += () => Fail(configuration);
		}

		void RegisterDevice()
		{
			ConnectionCb.EmitStepChanged("Registration");
			if (Oms.DeviceUid == null)
				Oms.DeviceUid = SystemInfo.deviceUniqueIdentifier;

			Async registration = Oms.RegisterDevice();
			registration.Then += CreateSession;
			registration.Except += () => Fail(registration);
		}

		void CreateSession()
		{
			if (!OnlineConfiguration.IsUsingUbiServices)
			{
				RequestProfile();
				return;
			}

			ConnectionCb.EmitStepChanged("Session");
			Async session = GuildService.RestUbiServices.CreateSession(Oms.RegisteredDevice.device.ubimobi_access_token);
			session.Then += RequestProfile;
			session.Except += () => Fail(session);
		}

		void RequestProfile()
		{
			ConnectionCb.EmitStepChanged("Profile");
			AsyncValue<FederatedProfile> profile = GuildService.RequestFederatedProfile();
			profile.Then += () =>
			{
				if (profile.Value != null)
					RequestGuild();
				else if (m_profileCreated)
					ConnectionCb.FailedValue = "The new federated profile was not stored";
				else
					AskProfileName();
			};
			profile.Except += () => Fail(profile);
		}

		/// <summary>
		/// The player names the new profile when the game asks for it and listens for the question;
		/// otherwise the profile gets an empty name.
		/// </summary>
		void AskProfileName()
		{
			if (!OnlineConfiguration.AskForPlayerName || ConnectionCb.ProfileNameAsked == null)
			{
				CreateProfile(string.Empty);
				return;
			}

			AsyncValue<string> name = new AsyncValue<string>();
			name.Then += () => CreateProfile(name.Value);
			ConnectionCb.AskProfileName(name);
		}

		void CreateProfile(string name)
		{
			FederatedProfile profile = ConnectionCb.CreateNewFederatedProfile != null ? ConnectionCb.CreateNewFederatedProfile(name) : null;
			if (profile == null)
			{
				ConnectionCb.FailedValue = "No federated profile could be made";
				return;
			}

			m_profileCreated = true;
			Async saved = Oms.SetPlayerFederatedProfile(profile);
			// Read back, so the service holds the profile as the server stored it.
			saved.Then += RequestProfile;
			saved.Except += () => Fail(saved);
		}

		void RequestGuild()
		{
			if (!OnlineConfiguration.IsUsingRendezVous)
			{
				InitializeShop();
				return;
			}

			ConnectionCb.EmitStepChanged("Guild");
			// Only a signed-in player has a content profile: a federated id stands in for the others.
			string profileId = GuildService.GetPlayerProfileId();
			Async contentProfile = GuildService.RestUbiServices.Authentification != null ? GuildService.RequestContentProfile(profileId) : null;
			var clanProfile = new AsyncCounter().WaitAll(GuildService.RequestClanProfile(profileId), contentProfile);
			clanProfile.Then += () =>
			{
				long guildId = GuildService.GetPlayerGuildId();
				if (guildId == -1)
				{
					InitializeShop();
					return;
				}
				Async clanInfo = GuildService.RequestClanInfo(guildId);
				clanInfo.Then += InitializeShop;
				clanInfo.Except += () => Fail(clanInfo);
			};
			clanProfile.Except += () => Fail(clanProfile);
		}

		void InitializeShop()
		{
			ConnectionCb.EmitStepChanged("Shop");
			if (ConnectionCb.InitializeShop != null)
				ConnectionCb.InitializeShop();
			ConnectionCb.EmitThen();
		}

		void Fail(Async failed)
		{
			this.LogWarning("Connection failed: " + failed.FailedValue);
			ConnectionCb.FailedValue = failed.FailedValue;
		}
	}
}
