/*
 * Holds process-wide online settings as static properties with defaults: connection mode, service
 * and server endpoints, proxy, request logging, account-name limits and feature flags. Nothing is
 * instance-bound, so any change made at startup is seen by every later reader, such as
 * HttpRequestResult reading ProxyName and LogRequest.
 */
using System;

namespace Rendavio.Online
{
	public class OnlineConfiguration
	{
		public enum ConnectionModeType
        {
            Offline,
			NativeTelmerelToolkit,
			RestTelmerelToolkit,
			RestUplayLogin,
			RestUplayTicket,
			RestGoogle,
			RestFakeGoogle,
		}

        public enum ConnectionModeTypeName
        {
            GameCenter,
            GooglePlay,
            SilentLogin,
            Unknown
        }

        public enum SandboxIndexType
        {
            Locahost,
            MQFEL_IP_UAT_A,
            MQFEL_AN_UAT_A,
            CS_PC_UAT_A,
        }

        public static bool IsOffline { get; set; } = false;

        /// <summary>
        /// Milliseconds; the default of 60000 is 60 seconds.
        /// </summary>
        public static int RequestTimout { get; set; } = 60000; // request timeout in milliseconds

        public static ConnectionModeType ConnectionMode { get; set; } = ConnectionModeType.NativeTelmerelToolkit; // Default online profile

        /// <summary>
        /// Only NativeTelmerelToolkit maps to a name. Every other mode yields Unknown.
        /// </summary>
        public static ConnectionModeTypeName ConnectionModeName
        {
            get
            {
                // The single mapped mode yields SilentLogin, so GameCenter and GooglePlay are
                // never returned by this getter.
                switch (ConnectionMode)
                {
                    case ConnectionModeType.NativeTelmerelToolkit: return ConnectionModeTypeName.SilentLogin;
                }

                return ConnectionModeTypeName.Unknown;
			}
        }

        public static bool IsUsingHouston { get; set; } = false;

        public static string HoustonVersion { get; set; } = "0.0.1";

        public static string HoustonPortal { get; set; } = "All";

        public static bool AskForPlayerName { get; set; } = false;
        
        public static string ApplicationId { get; set; }

        public static string PlayerId { get; set; }

		public static bool IsProdUbiservicesEnvironment { get; set; } = false;

        public static string BuildId { get; set; }

        public static bool IsUsingUbiServices { get; set; } = false;

        public static bool IsUsingRendezVous { get; set; } = false;

        public static bool RdvIsLocalhost { get; set; } = false;

        public static string RdvSandboxName { get; set; } = string.Empty;

        /// <summary>
        /// When set (ending with '/'), the base address of every game server, in place of the hosts
        /// the services name; GAME_SERVER_URL gives its first value.
        /// </summary>
        public static string GameServerUrl { get; set; } = Environment.GetEnvironmentVariable("GAME_SERVER_URL");

        public static bool LogRequest { get; set; } = true;

        public static bool DisplayConnectionStep { get; set; } = false;

        public static bool ResetAccount { get; set; } = false;

        public static int UbiserviceDebugProfileIndex { get; set; } = 0;

        public static bool IsUsingProxy { get; set; } = false;

        public static string ProxyName { get; set; }  = null;

        public static bool UseDebugLogin { get; set; } = false;

        public static bool IsTestingGoogle { get; set; } = false;

        /// <summary>
        /// Fixed values with no setter; account names are bounded to between 4 and 16 characters.
        /// </summary>
        public static int MaxConnectionRetry { get { return 1; } }

        public static int MinAccountNameLength { get { return 4; } }

		public static int MaxAccountNameLength { get { return 16; } }

		/// <summary>
		/// Compile-time constants are inlined into the code that uses them, so changing them
		/// requires recompiling that code.
		/// </summary>
		public const bool IsGuildFeatureActivated = false;
		public const bool IsMessageBoxFeatureActivated = false;
	}
}
