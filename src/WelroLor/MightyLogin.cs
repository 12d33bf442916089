namespace WelroLor
{
	using Rendavio;
	using Rendavio.Online;
	using Rendavio.Online.Guild;
	using Rendavio.Online.OMS;
	using SimpleJSON;
	using UnityEngine;

	/// <summary>
	/// Login scene state: the silent login MainProcess loads after boot. It reads the login options
	/// ("Login.conf", defaults when there is none) into the online configuration, starts the online
	/// services and analytics, connects in the options' mode, then hands on to
	/// MainProcess.LoadStartingScene whether the connection succeeded or not (offline play).
	/// </summary>
	public sealed class MightyLogin : MonoBehaviourExtended
	{
		private ConnectionCb m_connection;

		private void Start()
		{
			LoginOption loginOption = new LoginOption();
			SingletonMonoBehaviour<SaveManager>.Instance.loadSavable(loginOption);
			ApplyOnlineOption(loginOption.OnlineOption);

			// The services start on first access; analytics takes its event client from them.
			GuildService guildService = OnlineMainProcess.GuildService;
			MightyTrackingManager.Init();

			m_connection = new ConnectionCb();
			// A first login's profile: the public and private parts the online profile reads, under the
			// name the login gives; the player's profile fills them in when it is saved online.
			m_connection.CreateNewFederatedProfile = name => new FederatedProfile { { "public", new JSONClass { { "Name", name } } }, { "private", new JSONClass() } };
			m_connection.InitializeShop = SingletonMonoBehaviour<MightyGlobalData>.Instance.ShopManager.RequestIAPInitialization;
			m_connection.Then += OnConnected;
			m_connection.Except += OnConnectionFailed;
			guildService.Connect(m_connection, OnlineConfiguration.ConnectionMode);
		}

		private static void ApplyOnlineOption(OnlineOption option)
		{
			OnlineConfiguration.IsOffline = !option.Online;
			OnlineConfiguration.ConnectionMode = (OnlineConfiguration.ConnectionModeType)option.ConnectionMode;
			OnlineConfiguration.LogRequest = option.LogRequest;
			OnlineConfiguration.UbiserviceDebugProfileIndex = option.UbiserviceDebugProfileIndex;
			OnlineConfiguration.IsUsingProxy = option.IsUsingProxy;
			OnlineConfiguration.ProxyName = option.ProxyName;
			OnlineConfiguration.IsUsingHouston = option.IsUsingHouston;
			OnlineConfiguration.IsUsingUbiServices = option.IsUsingUbiservices;
			OnlineConfiguration.IsUsingRendezVous = option.IsUsingRendezVous;

			OnlineMainProcess online = OnlineMainProcess.Instance;
			online.IsUsingHouston = option.IsUsingHouston;
			online.IsUsingUbiServices = option.IsUsingUbiservices;
			online.IsUsingRendezVous = option.IsUsingRendezVous;
		}

		private void OnConnected()
		{
			Debug.Log("Login: online (federated id " + OnlineMainProcess.GuildService.GetPlayerFederatedId() + ").");
			OnlineMainProcess.Instance.IsOnline = true;
			OnlineMainProcess.Instance.IsFullyInitialized = true;
			// The player's online profile is the signed-in player's, whose profiles the connection cached.
			OnlineMainProcess.Instance.PlayerProfile.ProfileId = OnlineMainProcess.GuildService.GetPlayerProfileId();

			MainProcess mainProcess = SingletonMonoBehaviour<MainProcess>.Instance;
			mainProcess.NoticeOnlineInitializationComplete();
			mainProcess.LoadStartingScene();
		}

		private void OnConnectionFailed()
		{
			OnlineMainProcess.Instance.IsOnline = false;
			Debug.Log("Login: playing offline (" + m_connection.FailedValue + ").");

			SingletonMonoBehaviour<MainProcess>.Instance.LoadStartingScene();
		}
	}
}
