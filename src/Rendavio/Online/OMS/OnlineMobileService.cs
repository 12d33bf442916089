/*
 * Wraps the game's HTTP backend as a singleton: InitConfiguration must run first, because it
 * stores the product, portal and version and fetches the HoustonConfiguration whose URLs every
 * later request targets. Registration then stores a RegisteredDevice whose access token most calls
 * add to their query, and GetFederatedProfiles and CreateGameSession fill Profile and GameSession,
 * which the session and bucket calls check. Each request method adds an action and its fixed keys
 * to the caller's dictionary, sends it through HttpRequestResult and returns the pending result,
 * so callers attach Then or Except to it. Update, when called regularly, re-registers the device
 * once the stored registration is older than thirty minutes.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;
using SimpleJSON;

namespace Rendavio.Online.OMS
{
    /// <summary>
    /// Holds the configuration, device, profile and session from earlier responses; Release clears
    /// them.
    /// </summary>
    public sealed class OnlineMobileService : ManualSingleton<OnlineMobileService>, ILogger
    {
        /// <summary>
        /// Set by the RegisteredDevice setter; Update measures the thirty-minute re-registration
        /// window from it.
        /// </summary>
        DateTime                        m_lastAuthentification;
        /// <summary>
        /// Earliest time at which Update does its checks again.
        /// </summary>
        DateTime                        m_next;
        RegisteredDevice                m_registeredDevice = null;
        /// <summary>
        /// Non-null while a re-registration started by Update is pending, so Update starts no
        /// second one.
        /// </summary>
        AsyncValue<RegisteredDevice>    m_registering = null;

        public string Portal {
            get;
            private set;
        }
        public string ProductId
        {
            get;
            private set;
        }
        public string Version
        {
            get;
            private set;
        }
        public HoustonConfiguration HoustonConfiguration
        {
            get;
            private set;
        }
        public RegisteredDevice RegisteredDevice
        { 
            get { return m_registeredDevice; }
            // Every assignment, including null from Release, also refreshes the authentication
            // timestamp.
            private set { m_lastAuthentification = DateTime.Now; m_registeredDevice = value; } 
        }
        public FederatedProfile Profile
        {
            get;
            private set;
        }
        public GameSession GameSession
        {
            get;
            private set;
        }
        public string DeviceUid
        {
            get;
            set;
        }

        /// <summary>
        /// Base URL for GetServerTime, which appends "profile/" directly, so a configured value
        /// needs a trailing slash.
        /// </summary>
        public string ConfigServerUrl
        {
            get {
		        return OnlineConfiguration.GameServerUrl ?? "https://gamecfg.example/";
            }
        }

        /// <summary>
        /// Prefix for the log lines this service writes through ILogger.
        /// </summary>
        public string LogPrefix { get { return "[OMS]"; } }


        public void Init()
        {
        }

        public void Release()
        {
            HoustonConfiguration    = null;
            // Going through the setter also stamps m_lastAuthentification.
            RegisteredDevice        = null;
            Profile                 = null;
            GameSession             = null;
        }

        /// <summary>
        /// Example: a device registered at time t is re-registered by the first Update after t + 30
        /// minutes, checked at most once every 10 seconds.
        /// </summary>
        public void Update()
        {
            DateTime now = DateTime.Now;

            if (now < m_next)
                return;

            // Set before the other checks, so even an early return waits the full 10 seconds
            // before the next check.
            m_next = now + new TimeSpan(0, 0, 10);

            // Renewal only happens after a first successful registration; Update never does the
            // first one itself.
            if (RegisteredDevice == null)
                return;

            if (m_registering != null)
                return;

            if (now > (m_lastAuthentification + new TimeSpan(0, 30, 0)))
            {
                m_registering = RegisterDevice();

                // Clearing on both success and failure lets a later Update retry.
                m_registering.Then += ()=> { m_registering = null; };
                m_registering.Except += ()=> { m_registering = null; };
            }
        }

        /// <summary>
        /// Only logs each missing key and does not stop the caller, which then reads the key and
        /// gets a KeyNotFoundException from the dictionary indexer.
        /// </summary>
        void CheckMandatoryParameters(Dictionary<string, string> parameters, params string[] mandatoryParamNames)
        {
            foreach (var p in mandatoryParamNames)
            {
                if (!parameters.ContainsKey(p))
                    this.LogError("Missing input parameter '" + p + "' parameter");
            }
        }

        void CheckMandatoryParameters(Dictionary<string, string> parameters)
        {

        }

        /// <summary>
        /// Reports each null argument through LogAssert; callers then dereference these values, so
        /// a null RegisteredDevice fails with a NullReferenceException on its access token.
        /// </summary>
        void CheckDataAilable(params object[] data)
        {
            foreach(var d in data)
                this.LogAssert(d != null, "Missing Data");
        }

        /// <summary>
        /// The HttpRequestResult is sent before it is returned, so callers attach their handlers to
        /// a request already in flight.
        /// </summary>
        public AsyncValue<T> SendRequest<T>(string method, string url, Dictionary<string, string> parameters)
        {
            HttpRequestResult<T> requestResult = new HttpRequestResult<T>
            {
                Method = method,
                Url = url,
                Parameters = parameters,
            };

            requestResult.Send();
            return requestResult;
        }


        /// <summary>
        /// A non-null dictionary is returned as is, so every request method below writes its action
        /// and keys into the caller's own dictionary.
        /// </summary>
        static Dictionary<string, string> CreateIfNull(Dictionary<string, string> inputParameters)
        {
            return (inputParameters != null) ? inputParameters : new Dictionary<string, string>();
        }

        //-----------------------------
        // Server Configuration & Time
        //-----------------------------

        public Async InitConfiguration(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            // All three keys are read just below; a missing one throws there after being logged.
            CheckMandatoryParameters(parameters, "product", "portal", "version");

            ProductId   = parameters["product"];
            Portal      = parameters["portal"];
            Version     = parameters["version"];

            parameters["gzip"]  = "off";

            // Uses GameServerUrl directly with its own fallback rather than ConfigServerUrl.
            string configServerUrl = OnlineConfiguration.GameServerUrl ?? "https://gamecfg.example";

            AsyncValue<HoustonConfiguration> requestResult = this.SendRequest<HoustonConfiguration>("GET", configServerUrl, parameters);

            requestResult.Then += 
                () =>
                { 
                	// Every method that reads HoustonConfiguration URLs depends on this
                	// assignment.
                	this.HoustonConfiguration = requestResult.Value; 
                }; 

            return requestResult;
        }
        

        public AsyncValue<DateTime> GetServerTime()
        {
            string url = ConfigServerUrl + "profile/";

            // The cast gives access to ResponseHeaders; SendRequest always builds an
            // HttpRequestResult, so the null branch is not reached.
            var requestResult = this.SendRequest<JSONArray>("GET", url, null) as HttpRequestResult<JSONArray>;

            if (requestResult == null)
            {
                this.LogAssert(false, "Should never happends");
                throw new Exception("Should never happends");
            }

            // A separate result lets the response be turned into a DateTime before callers see it.
            AsyncValue<DateTime> res = new AsyncValue<DateTime>();

            requestResult.Then += 
                () => 
                { 
                    string dateStr;

                    if (requestResult.ResponseHeaders.TryGetValue("Server-Time", out dateStr))
                    {
                        // The header must match exactly, e.g. "2020-01-31 23:05:09"; any other
                        // shape fails the result.
                        DateTime parsed;
                        // DateTimeStyles.None leaves the parsed value with an unspecified
                        // DateTimeKind.
                        if (DateTime.TryParseExact(dateStr, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                            res.Value = parsed;
                        else
                            res.FailedValue = null;
                    }
                    else
                    {
                        res.FailedValue = null;
                    }
                };

            // A failed HTTP request fails the time result too.
            requestResult.Except += () => { res.FailedValue = null; };

            return res;
        }


        //-----------------------
        // Registration
        //-----------------------

        public AsyncValue<RegisteredDevice> RegisterDevice(Dictionary<string, string> inputParameters = null)
        {
            // Called by Update with no arguments, so the fields set by InitConfiguration and
            // DeviceUid supply every value sent.
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters);

            CheckDataAilable(HoustonConfiguration);

            parameters["action"] = "register";
            parameters["portal"] = Portal; 
            parameters["Version"] = Version; 
            parameters["productid"] = ProductId; 
            parameters["deviceuid"] = DeviceUid; 
            parameters["gzip"] = "off";

            if (OnlineConfiguration.LogRequest)
                this.LogWarning("Using Fake DeviceUId " + parameters["deviceuid"]);

            string url = HoustonConfiguration.user_profile;

            AsyncValue<RegisteredDevice> requestResult = this.SendRequest<RegisteredDevice>("GET", url, parameters);

            requestResult.Then += 
                ()=> 
                { 
                    if (OnlineConfiguration.LogRequest)
                        this.LogMessage("Device registration successfully received");

                    // Assigning through the property also restarts the thirty-minute renewal
                    // window in Update.
                    RegisteredDevice = requestResult.Value;
                } 
            ;

            return requestResult;
        }



        /// <summary>
        /// Same request as RegisterDevice but with the gp_auth action and the caller's authtoken
        /// instead of the device uid; Update's later renewals go through RegisterDevice.
        /// </summary>
        public AsyncValue<RegisteredDevice> RegisterGooglePlus(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "authtoken");

            CheckDataAilable(HoustonConfiguration);

            parameters["action"] = "gp_auth";
            parameters["portal"] = Portal; 
            parameters["Version"] = Version; 
            parameters["productid"] = ProductId; 
            parameters["gzip"] = "off";

            this.LogWarning("Using Google auth with token");

            string url = HoustonConfiguration.user_profile;

            AsyncValue<RegisteredDevice> requestResult = this.SendRequest<RegisteredDevice>("GET", url, parameters);

            requestResult.Then += 
                ()=> 
                { 
                    if (OnlineConfiguration.LogRequest)
                        this.LogMessage("Device registration successfully received");

                    RegisteredDevice = requestResult.Value;
                } 
            ;

            return requestResult;
        }


        /// <summary>
        /// Sends a POST whose query carries the action and access token while the "data" value
        /// travels alone in a url-encoded body. It reads RegisteredDevice without checking it
        /// first, so it needs a completed registration.
        /// </summary>
        public AsyncValue<JSONNode> SetPlayerFederatedProfileGameData(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "data");

            var bodyParams = new Dictionary<string, string>();

            bodyParams["data"] = parameters["data"];
            // Removed so that the payload is not also sent in the query; the caller's dictionary
            // loses the key.
            parameters.Remove("data");

            parameters["action"]                = "game_set";
            parameters["productid"]             = ProductId;
            parameters["ubimobi_access_token"]  = RegisteredDevice.device.ubimobi_access_token;
            parameters["gzip"] = "off";

            string url = HoustonConfiguration.user_profile;

            var m_httpRequest = new HttpRequestResult<JSONNode>
            {
                Method                  = "POST",
                Url                     = url,
                Parameters              = parameters,
                BodyUrlEncodedParameters= bodyParams,
                ContentType             = "application/x-www-form-urlencoded",
            };

            m_httpRequest.Send();

            return m_httpRequest;
        }


        /// <summary>
        /// On success Profile becomes the first returned profile that matches one of three rules,
        /// tried per profile in order. If none matches, Profile keeps its old value.
        /// </summary>
        public AsyncValue<FederatedProfile[]> GetFederatedProfiles(Dictionary<string, string> inputParameters)
        {
            var parameters = CreateIfNull(inputParameters);

            CheckDataAilable(HoustonConfiguration, RegisteredDevice);

            parameters["action"] = "game_get";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
            parameters["gzip"] = "off";

            string url = HoustonConfiguration.user_profile;

            var requestResult = SendRequest<FederatedProfile[]>("GET", url, parameters);

            requestResult.Then += 
                ()=> 
                { 
                    var profiles = requestResult.Value;

                    foreach (var profile in profiles)
                    {
                        // With no federated_id filter the first profile is taken.
                        if (!parameters.ContainsKey("federated_id"))
                        {
                            Profile = profile;
                            return;
                        }

                        // A single id equal to the device's own takes the first profile; a list
                        // such as "a,b" skips this test.
                        if (parameters["federated_id"].Contains(",") == false && parameters["federated_id"] == RegisteredDevice.device.federated_id)
                        {
                            Profile = profile;
                            return;
                        }

                        // Otherwise a profile is taken only if its own federated_id field equals
                        // the device's.
                        if (((JSONNode)profile)["federated_id"] != null && ((JSONNode)profile)["federated_id"].Value == RegisteredDevice.device.federated_id)
                        {
                            Profile = profile;
                            return;
                        }
                    }
                };

            return requestResult;
        }



        //-----------------------
        // Game Session
        //-----------------------
        public AsyncValue<GameSession> CreateGameSession(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "allowed");

            CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);

            parameters["action"] = "start";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
            parameters["gzip"] = "off";

            string url = HoustonConfiguration.game_session;

            AsyncValue<GameSession> requestResult = this.SendRequest<GameSession>("POST", url, parameters);

            requestResult.Then += ()=> { GameSession = requestResult.Value; };

            return requestResult;
        }



        /// <summary>
        /// The caller supplies the game_session_id; the stored GameSession is left as it is.
        /// </summary>
        public AsyncValue<GameSession> StopGameSession(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);

            CheckMandatoryParameters(parameters, "game_session_id");

            parameters["action"] = "stop";
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
            parameters["gzip"] = "off";

            string url = HoustonConfiguration.game_session;

            AsyncValue<GameSession> requestResult = this.SendRequest<GameSession>("POST", url, parameters);

            return requestResult;
        }



        /// <summary>
        /// Sends the matchmaking action and returns the server's list of sessions.
        /// </summary>
        public AsyncValue<GameSessions> ListGameSession(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters);

            CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);

            parameters["action"] = "matchmaking";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
            parameters["gzip"] = "off";

            string url = HoustonConfiguration.game_session;

            AsyncValue<GameSessions> requestResult = this.SendRequest<GameSessions>("POST", url, parameters);

            return requestResult;
        }

        //-----------------------
        // Game Session Data
        //-----------------------

        public AsyncValue<JSONNode> CreateGameSessionBucketData(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "bucket");

            CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile, GameSession);

            parameters["action"]                = "bucket_create";
            parameters["productid"]             = ProductId;
            parameters["ubimobi_access_token"]  = RegisteredDevice.device.ubimobi_access_token;
            // Always taken from the stored session, replacing any game_session_id the caller
            // passed.
            parameters["game_session_id"]       = (string)GameSession["game_session_id"];
            parameters["gzip"] = "off";

            string url = HoustonConfiguration.game_session;

            AsyncValue<JSONNode> requestResult = this.SendRequest<JSONNode>("POST", url, parameters);
            return requestResult;
        }
        


        public AsyncValue<JSONNode> SetGameSessionBucketData(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "bucket", "data");

            CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);

            parameters["action"] = "set";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
            // A caller-supplied game_session_id targets another session; otherwise the stored
            // GameSession is checked and used.
            if (!parameters.ContainsKey("game_session_id"))
            {
                CheckDataAilable(GameSession);
                parameters["game_session_id"] = (string)GameSession["game_session_id"];
            }
            parameters["gzip"] = "off";

            string url = HoustonConfiguration.game_session;

            AsyncValue<JSONNode> requestResult = this.SendRequest<JSONNode>("POST", url, parameters);

            return requestResult;
        }
        
               
        /// <summary>
        /// Sends the same "get" action as GetGameSessionLogBucketData; the two differ only in
        /// whether the response is decoded as one item or an array.
        /// </summary>
        public AsyncValue<GameSessionBucketData> GetGameSessionObjectBucketData(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "bucket");
            
            CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);
            
            parameters["action"] = "get";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
            if (!parameters.ContainsKey("game_session_id"))
            {
                // GameSession is not checked here, so without a caller id and a stored session
                // this throws a NullReferenceException.
                parameters["game_session_id"] = (string)GameSession["game_session_id"];
            }
            parameters["gzip"] = "off";
            
            string url = HoustonConfiguration.game_session;
                
            AsyncValue<GameSessionBucketData> requestResult = this.SendRequest<GameSessionBucketData>("POST", url, parameters);
                
            return requestResult;
        }
        
        
        
        public AsyncValue<GameSessionBucketData[]> GetGameSessionLogBucketData(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);
            
            CheckMandatoryParameters(parameters, "bucket");
            
            CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);
            
            parameters["action"] = "get";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
            if (!parameters.ContainsKey("game_session_id"))
            {
                parameters["game_session_id"] = (string)GameSession["game_session_id"];
            }
            parameters["gzip"] = "off";
            
            string url = HoustonConfiguration.game_session;
                
            AsyncValue<GameSessionBucketData[]> requestResult = this.SendRequest<GameSessionBucketData[]>("POST", url, parameters);
                
            return requestResult;
        }
        
        
             
        public AsyncValue<JSONNode> ResetGameSessionBucketData(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "bucket", "data");

            // Checks GameSession even when the caller supplies its own game_session_id.
            CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile, GameSession);

            parameters["action"] = "reset";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
            if (!parameters.ContainsKey("game_session_id"))
            {
                parameters["game_session_id"] = (string)GameSession["game_session_id"];
            }
            parameters["gzip"] = "off";

            string url = HoustonConfiguration.game_session;
            
            AsyncValue<JSONNode> requestResult = this.SendRequest<JSONNode>("POST", url, parameters);

            return requestResult;
        }

        //-----------------------
        // User Profile
        //-----------------------

        public string GetPlayerFederatedId()
        {
            // Null before registration; otherwise the device's federated id.
            if (RegisteredDevice == null)
                return null;

            return (string)RegisteredDevice.device.federated_id;
        }



        /// <summary>
        /// Saves the "public" and "private" parts of the profile as two separate game_set requests,
        /// marked with public 1 and 0. The returned counter waits on those present, and its
        /// UserValue list gathers each response as it arrives.
        /// </summary>
        public Async SetPlayerFederatedProfile(FederatedProfile profile)
        {
            AsyncCounter counter = new AsyncCounter();

            var userValue = new List<JSONNode>();

            counter.UserValue = userValue;

            Func<Async> setPublic = ()=> {
                var parameters = new Dictionary<string, string>();

                parameters["data"] = JsonHelper.ToJson(profile["public"]);
                parameters["public"] = "1";

                var requestResult = SetPlayerFederatedProfileGameData(parameters);

                requestResult.Then += 
                    ()=> 
                    {
                        var json = requestResult.Value;
                        userValue.Add(json);
                    }
                    ;

                return requestResult;
            };

            Func<Async> setPrivate = ()=> {
                var parameters = new Dictionary<string, string>();

                parameters["data"] = JsonHelper.ToJson(profile["private"]);
                parameters["public"] = "0";

                var requestResult = SetPlayerFederatedProfileGameData(parameters);

                requestResult.Then += 
                    ()=> 
                    {
                        var json = requestResult.Value;

                        userValue.Add(json);
                    };

                return requestResult;
            };

            counter.BeginWaitList();
            // Both requests are started here without waiting for each other; an absent part sends
            // nothing.
            if (profile["public"] != null) { counter.WaitOne(setPublic.Invoke()); }
            if (profile["private"] != null) { counter.WaitOne(setPrivate.Invoke()); }
            counter.EndWaitList();

            return counter;
        }

        //-----------------------
        // MessageBox
        //-----------------------

        public AsyncValue<JSONNode> GetMessageBox(Dictionary<string, string> inputParameters = null)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters);

            CheckDataAilable(HoustonConfiguration, RegisteredDevice);

            parameters["action"] = "get_messagebox";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;

            string url = HoustonConfiguration.user_profile;

            AsyncValue<JSONNode> requestResult = this.SendRequest<JSONNode>("GET", url, parameters);

            return requestResult;
        }



        /// <summary>
        /// Marks the message with the given messageid as read.
        /// </summary>
        public AsyncValue<JSONNode> ReadMessage(Dictionary<string, string> inputParameters = null)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "messageid");

            CheckDataAilable(HoustonConfiguration, RegisteredDevice);

            parameters["action"] = "read_message";
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;

            string url = HoustonConfiguration.user_profile;

            AsyncValue<JSONNode> requestResult = this.SendRequest<JSONNode>("GET", url, parameters);

            return requestResult;
        }



        public AsyncValue<JSONNode> DeleteMessage(Dictionary<string, string> inputParameters = null)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "messageid");

            CheckDataAilable(HoustonConfiguration, RegisteredDevice);

            parameters["action"] = "delete_message";
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;

            string url = HoustonConfiguration.user_profile;

            AsyncValue<JSONNode> requestResult = this.SendRequest<JSONNode>("GET", url, parameters);

            return requestResult;
        }



        // Send1Message
        public AsyncValue<JSONNode> SendMessage(Dictionary<string, string> inputParameters)
        {
            Dictionary<string, string> parameters = CreateIfNull(inputParameters);

            CheckMandatoryParameters(parameters, "destinations", "message");

            CheckDataAilable(HoustonConfiguration, RegisteredDevice);

            parameters["action"] = "send_message";
            parameters["productid"] = ProductId;
            parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;

            string url = HoustonConfiguration.user_profile;

            AsyncValue<JSONNode> requestResult = this.SendRequest<JSONNode>("GET", url, parameters);

            return requestResult;
        }

        //-----------------------
        // DLC
        //-----------------------

        public AsyncValue<CheckDLCData> CheckDLC(string gameVersion)
        {
            CheckDataAilable(HoustonConfiguration);

            var parameters = new Dictionary<string,string>{{"product",ProductId}, 
                                                           {"game_version", gameVersion}, 
                                                           {"gzip", "off"}
            };


            string url = HoustonConfiguration.dlc_check;
            return this.SendRequest<CheckDLCData>("GET", url, parameters);
        }
        

        /// <summary>
        /// Unlike SendRequest, all parameters go in the url-encoded body and none in the query.
        /// </summary>
        public AsyncValue<T> SendRequesUrlEncoded<T>(string method, string url, Dictionary<string, string> parameters)
        {
            HttpRequestResult<T> m_httpRequest = new HttpRequestResult<T>
            {
                Method = method,
                Url = url,
                BodyUrlEncodedParameters = parameters,
                ContentType = "application/x-www-form-urlencoded",
            };

            m_httpRequest.Send();

            return m_httpRequest;
        }

        /// <summary>
        /// Forwards the caller's parameters unchanged as the body to the receipt validation URL
        /// from the configuration.
        /// </summary>
        public AsyncValue<ReceiptValidation> ValidateIAPPurchase(Dictionary<string, string> inputParameter)
        {
            var parameters = CreateIfNull(inputParameter);

            var url = HoustonConfiguration.google_receipt_validation;
            
            var requestResult = SendRequesUrlEncoded<ReceiptValidation>("POST", url, parameters);
            
            return requestResult;
    
        }
    }
}
