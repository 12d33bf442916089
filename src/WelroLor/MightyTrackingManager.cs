using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using DNA;
using Rendavio;
using Rendavio.Online;
using UnityEngine;

namespace WelroLor
{
  public class MightyTrackingManager : MonoBehaviour
  {
    // Singleton
    public static string s_installAdvertisingIdentifier = null;
    public static string s_installDate = null;
    public static string s_playerIdentifier = null;
    public static string s_connectionMode = null;

    private static MightyTrackingManager instance = null;

    // Parameters
    private static string[] s_playerStopCauseSTR =
      new string[] { "app_quit", "no_activity", "no_activity", "app_crashed" };

    private MightyTrackingSave trackingSave;
    private MightyTracking_Activity trackingActivity;

    public enum PlayerStopCause
    {
      Quit,
      LostFocus,
      Inactivity,
      Error
    }

    private struct SessionData
    {
      public bool IsPaying;
      public int LevelsPlayed;
      private uint m_sessionStartTimeStamp;

      public SessionData(uint startTimeStamp)
      {
        IsPaying = false;
        LevelsPlayed = 0;
        m_sessionStartTimeStamp = startTimeStamp;
      }

      public uint SessionStartTimeStamp { get { return m_sessionStartTimeStamp; } }
    }

    private SessionData m_sessionData;
    private bool m_isApplicationFocused = true;

    /// <summary>
    /// True only once Init has created the instance and loaded the save. Most entry points below
    /// check this; the ones that do not will throw before Init.
    /// </summary>
    public static bool Initialized { get { return instance != null && instance.trackingSave != null; } }

    /// <summary>
    /// Reads instance without a null check, so it throws before Init or after destroy.
    /// </summary>
    public static MightyTracking_Activity TrackingActivity { get { return instance.trackingActivity; } }

    public static MightyTrackingSave TrackingSave { get { return instance.trackingSave; } }

    /// <summary>
    /// Sends a Quit stop only if the app still has focus and the player is active. After a focus
    /// loss, the session was already closed with LostFocus, and sending again would report it
    /// twice.
    /// </summary>
    private void OnDestroy()
    {
      if (Initialized)
      {
        if (m_isApplicationFocused && instance.trackingActivity.IsPlayerActive)
        {
          StopSession(PlayerStopCause.Quit);
        }

        Terminate_AppsFlyer();
      }

      // Clearing the singleton lets a later Init build a new manager.
      instance = null;
    }

    /// <summary>
    /// Closes the session when focus is lost and opens a new one when focus returns.
    /// m_isApplicationFocused is updated only at the end, so each branch compares against the
    /// previous state.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
      // Only manage these events if the player is initialized.
      if (!Initialized)
      {
        return;
      }

      if (!focus)
      {
        // We were in focus, and the player was playing, close the session and leave.
        if (m_isApplicationFocused && instance.trackingActivity.IsPlayerActive)
        {
          StopSession(PlayerStopCause.LostFocus);
        }
      }
      else
      {
        // Skip session restart if the window regained focus without really loosing it
        if (!m_isApplicationFocused)
        {
          StartSession();
          // The activity tracker is reset and shown an input so the new session begins as active
          // instead of carrying over the idle time from the unfocused period.
          instance.trackingActivity.ResetActivityTracker();
          instance.trackingActivity.NoticeInput();
        }
      }

      m_isApplicationFocused = focus;
    }

    /// <summary>
    /// Registered in Init on Application.logMessageReceived. Every Error, Exception or Assert log
    /// sends a player.stop with the Error cause. No new session is started afterwards, so several
    /// error logs in one session each send a stop with the same start time.
    /// </summary>
    private static void OnApplicationError(string logString, string stackTrace, LogType type)
    {
      if (!Initialized)
      {
        return;
      }

      switch (type)
      {
        case LogType.Error:
        case LogType.Exception:
        case LogType.Assert:
          StopSession(PlayerStopCause.Error);
          break;
      }
    }

    private void OnIAPPurchase()
    {
      m_sessionData.IsPaying = true;
    }

    private void OnStartedLevel()
    {
      m_sessionData.LevelsPlayed++;
    }

    #region Initialisation - Termination

    /// <summary>
    /// Builds the singleton once; later calls return without doing anything. The order matters:
    /// instance must exist before InitTrackingSave writes to it, the save must be loaded before
    /// StartSession reads its clock, and Initialized turns true as soon as the save is set.
    /// </summary>
    public static void Init()
    {
      // Only initialize the singleton once.
      if (instance != null)
      {
        return;
      }

      // Constitute a game object and center it in the middle of the screen.
      GameObject go_myScript = new GameObject("AppsFlyerTrackerCallbacks",
                                              typeof(AppsFlyerTrackerCallbacks), typeof(MightyTrackingManager));
      instance = go_myScript.GetComponent<MightyTrackingManager>();
      DontDestroyOnLoad(instance);

      // Init other markets.
      Init_AppsFlyer();

      // Init the DNA event system
      UbiServices.Facade uService = ManualSingleton<Rendavio.Online.UbiServices.Native.NativeUbiService>.Instance.Facade;
      // DNA events are only wired up when the service facade exists. Otherwise DNATrackingManager
      // is left uninitialised here.
      if (uService != null)
      {
        DNATrackingManager.Init(uService.getEventClient());
      }
      else if (OnlineConfiguration.ConnectionMode == OnlineConfiguration.ConnectionModeType.NativeTelmerelToolkit)
      {
      }

      // Init tracking save file
      InitTrackingSave();

      // Init Tracking values
      instance.StartSession();

      // Init Activity monitoring
      instance.trackingActivity = new MightyTracking_Activity();
      // Marks the player active right away so the first focus or destroy check sees an active
      // session.
      instance.trackingActivity.NoticeInput();

      // Register to app error event
      Application.logMessageReceived += OnApplicationError;
    }

    /// <summary>
    /// Starts a new session: clears the paying flag and level count and stamps the start with the
    /// save's RealTimeSinceStartup.
    /// </summary>
    private void StartSession()
    {
      m_sessionData = new SessionData(trackingSave.RealTimeSinceStartup);
    }

    /// <summary>
    /// Builds and sends the player.stop event for the current session. It reads instance, the
    /// tracking save and the global player profile without checking them, so it must only run after
    /// Init. It does not reset m_sessionData; only StartSession does that.
    /// </summary>
    public static void StopSession(PlayerStopCause stopCause)
    {
      // Collect the required elements.
      bool isPayingSession = instance.m_sessionData.IsPaying;
      int levelsPlayedSinceLastMenu = instance.m_sessionData.LevelsPlayed;

      ushort xpLevelCurrent = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Experience.CurrentLevel;
      ulong gameSessionDurationTotal = instance.trackingSave.GameSessionDurationTotal;
      // Unsigned subtraction that assumes the save's clock has not moved back past the session
      // start. For example, a start of 120 and a current value of 450 give 330.
      uint gameSessionDuration =
        instance.trackingSave.RealTimeSinceStartup - instance.m_sessionData.SessionStartTimeStamp;

      // Translate the stop cause to a string.
      string cause = "UNKNOWN";
      int causeVal = (int)stopCause;
      // Guards against enum values that have no string, for example a value cast from an int.
      // Those values are reported as "UNKNOWN" instead of throwing.
      if (causeVal >= 0 && causeVal < s_playerStopCauseSTR.Length)
      {
        cause = s_playerStopCauseSTR[(int)stopCause];
      }

      // Send the event.
      StopEvent(isPayingSession, xpLevelCurrent, cause, gameSessionDurationTotal, gameSessionDuration,
                levelsPlayedSinceLastMenu);
    }

    /// <summary>
    /// Uses the local clock's tick count as text. Two calls within the same tick return the same
    /// id.
    /// </summary>
    public static string GetTrackingUniqueId()
    {
      return DateTime.Now.Ticks.ToString();
    }

    /// <summary>
    /// Loads the persisted tracking save if one exists; otherwise a fresh save is used. Each Init
    /// counts one more game session and saves right away, so the count survives a crash. A
    /// GameLaunch tutorial step is sent on every launch.
    /// </summary>
    private static void InitTrackingSave()
    {
      SaveManager sManager = SaveManager.Instance;

      // Check if a save exist and try to load it.
      instance.trackingSave = new MightyTrackingSave();

      if (sManager.IsSaveExisting<MightyTrackingSave>())
      {
        sManager.loadSavable(instance.trackingSave);
      }

      // Increase the game session count
      instance.trackingSave.IncreaseGameSessionCount();
      sManager.Save(instance.trackingSave);

      // Send game lauch tutorial event
      MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GameLaunch,
                                               MightyTutorialTracking.TutorialStepType.Forced);
    }

    // Actions
    public static void SaveTrackingSave()
    {
      if (!Initialized)
      {
        return;
      }

      SaveManager.Instance.Save(instance.trackingSave);
    }

    /// <summary>
    /// Replaces the save with a fresh one and persists it. The running session's start stamp is
    /// kept, so the next StopSession subtracts it from the new save's clock.
    /// </summary>
    public static void ResetTrackingSave()
    {
      if (!Initialized)
      {
        return;
      }

      instance.trackingSave = new MightyTrackingSave();
      SaveManager.Instance.Save(instance.trackingSave);
    }
    #endregion Initialisation - Termination

    #region Debug Log

    /// <summary>
    /// Compiled out unless TRACKING_VERBOSE is defined. Calls to it, including their argument
    /// expressions, then disappear.
    /// </summary>
    [Conditional("TRACKING_VERBOSE")]
    private static void LogFormat(string format, params object[] args)
    {
    }

    [Conditional("TRACKING_VERBOSE")]
    private static void LogEvent<ArgsType>(ArgsType args)
    {
      // Extract event name
      string typeName = typeof(ArgsType).Name;
      // Drops the last four characters of the type name. For example, "PurchaseEventArgs" (17
      // characters) becomes "PurchaseEvent" (13). A type name shorter than four characters would
      // make Substring throw.
      string eventCallName = "Tracking." + typeName.Substring(0, typeName.Length - 4) + "(";

      // Only public fields are listed; the Name property is not included.
      FieldInfo[] fields = typeof(ArgsType).GetFields();
      bool first = true;

      // Build event parameters
      foreach (FieldInfo member in fields)
      {
        if (first)
        {
          first = false;
        }
        else
        {
          eventCallName += ", ";
        }
        eventCallName += member.Name + " = " + member.GetValue(args);
      }

      eventCallName += ")";
    }

    #endregion Debug Log

    #region Tracking

    #region Context events (+)

    public static void StartContextEvent(string contextType, string contextName)
    {
      DNATrackingManager.StartContextEvent(contextType, contextName);
    }

    public static void StopContextEvent(string contextType, string contextName)
    {
      DNATrackingManager.StopContextEvent(contextType, contextName);
    }

    #endregion Context events (-)

    #region Activity Control (+)

    /// <summary>
    /// Meant to be called each frame by the owner. It does nothing until Init has run.
    /// </summary>
    public static void ManualUpdate()
    {
      if (Initialized)
      {
        instance.trackingActivity.ManualUpdate();
      }
    }
    #endregion Activity Control (-)

    #region Forced Close (+)
    /// <summary>
    /// Has no fields; only the event name is sent.
    /// </summary>
    public struct ForcedCloseEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string Name
      {
        get { return "forcedClose"; }
      }
    }

    public static event Action<ForcedCloseEventArgs> OnForcedClose;

    public static void ForcedCloseEvent()
    {
      ForcedCloseEventArgs args = new ForcedCloseEventArgs();

      // Send Event
      LogEvent(args);

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnForcedClose != null)
      {
        OnForcedClose(args);
      }
    }
    #endregion //Forced Close

    #region Purchase
    /// <summary>
    /// Payload for the player.iap event.
    /// </summary>
    public struct PurchaseEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string houstonTransactionID; //"Purchase transaction ID"
      public string itemID; //"Item ID or SKU"
      public string moneyCurrency; //"Money currency code ie. USD"
      public string moneyIAP; //"Cost in local currency"
      public int playerProgress;
      public string promotionID; //"Code of promotion used by player to purchase things if any"";
      public string storeTransactionID; //"Store receipt ID"
      public int totalPurchases; //"Number of purchases by player (IAP only)"
      public int totalStoreVisits; //"Numbers of visits to the IAP store by player"

      public string Name
      {
        get { return "player.iap"; }
      }
    }

    public static event Action<PurchaseEventArgs> OnPurchase;

    /// <summary>
    /// Event purchase player transaction.
    /// </summary>
    public static void PurchaseEvent(string houstonTransactionID, string itemID, string moneyCurrency,
                                     string moneyIAP, int playerProgress, string promotionID,
                                     string storeTransactionID, int totalPurchases, int totalStoreVisits)
    {
      // Every call sends the event; nothing here removes duplicates by transaction id.
      PurchaseEventArgs args = new PurchaseEventArgs();
      args.houstonTransactionID = houstonTransactionID;
      args.itemID = itemID;
      args.moneyCurrency = moneyCurrency;
      args.moneyIAP = moneyIAP;
      args.playerProgress = playerProgress;
      args.promotionID = promotionID;
      args.storeTransactionID = storeTransactionID;
      args.totalPurchases = totalPurchases;
      args.totalStoreVisits = totalStoreVisits;

      // Marks the whole current session as paying before the events go out, so a later StopSession
      // reports isPayingSession = 1.
      instance.OnIAPPurchase();
      // The attribution service receives moneyIAP and the currency as the strings given, with no
      // parsing.
      PurchaseEvent_AppsFlyer(moneyIAP, moneyCurrency);

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnPurchase != null)
      {
        OnPurchase(args);
      }
    }

    #endregion // Purchase

    #region Secondary Store
    public struct SecondaryStoreEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string itemID; //"item identifier in the store: Huston Item SKU"
      public int itemQuantity; //"quantity to be bought (ex: 2 bottles of poition)"
      public string promotionType;
      //"Type of promo. Can be targeted promo (EventTarget) or Sale on whole store (SaleGeneral)"
      public string currency; //"Currency being spent"
      public long moneyIAP; //"Money spent to buy the item (ex: Soft currency spent)" 
      public int playerProgress; //"Player Progression in Terms of Game Levels"
      public long totalPurchases;
      //"the total number of purchases that have been made after the purchase happened (including purchases that are being tracked)"
      public string source; //"source"
      public int itemLevel; // "level of item in store (or player level of item for MF)",
      public string customItemName; // "custom item name (ability type in store for MF)",
      public string itemType; // "the type of the item(equipment, material, potion,...etc)",
      public int remainingEnergy; // "remainingEnergy of the player"

      public string Name
      {
        get { return "player.iap.secondaryStore"; }
      }
    }

    public static event Action<SecondaryStoreEventArgs> OnSecondaryStore;

    /// <summary>
    /// Register a purchase from the secondary store.
    /// </summary>
    /// <param name="itemID"> item identifier in the store: Huston Item SKU </param>
    /// <param name="itemQuantity"> quantity to be bought (ex: 2 bottles of poition) </param>
    /// <param name="promotionType"> "Type of promo. Can be targeted promo (EventTarget) or sale on whole store (int)" </param>
    /// <param name="currency"> currency being spent </param>
    /// <param name="moneyIAP"> Money spent to buy the item (ex: Soft currency spent)" </param>
    /// <param name="playerProgress"> Player Progression in Terms of Game Levels" </param>
    /// <param name="totalPurchases"> the total number of purchases that have been made after the purchase happened (including purchases that are being tracked)" </param>
    public static void SecondaryStoreEvent(string itemID, int itemQuantity, string promotionType, string currency, long moneyIAP, int playerProgress,
        long totalPurchases, string source, int itemLevel, string customItemName, string itemType, int  remainingEnergy)
    {
      // All fields are copied as given; no value is checked or defaulted.
      var args = new SecondaryStoreEventArgs();

      //Required
      args.itemID = itemID;
      args.itemQuantity = itemQuantity;
      args.promotionType = promotionType;
      args.currency = currency;
      args.moneyIAP = moneyIAP;
      args.playerProgress = playerProgress;
      args.totalPurchases = totalPurchases;
      args.source = source;
      args.itemLevel = itemLevel;
      args.customItemName = customItemName;
      args.itemType = itemType;
      args.remainingEnergy = remainingEnergy;
      
      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnSecondaryStore != null)
      {
        OnSecondaryStore(args);
      }
    }
    #endregion // Secondary Store

    #region Customer Support

    public struct CustomerSupportEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int pvpMatchesPlayed;//"PvP matches player took part of"
      public int totalPurchases;//"Sum of previously recorded purchases"
      public int sessionCount;//"Total session count player had"
      public int playerProgress;//"Total Story Quests Player Completed"

      public string Name
      {
        get { return "game.cs"; }
      }
    }

    public static event Action<CustomerSupportEventArgs> OnCustomerSupport;

    /// <summary>
    /// Customer support creation
    /// </summary>
    public static void CustomerSupportEvent(int pvpMatchesPlayed, int totalPurchases, int sessionCount, int playerProgress)
    {
      CustomerSupportEventArgs args = new CustomerSupportEventArgs();

      args.pvpMatchesPlayed = pvpMatchesPlayed;
      args.totalPurchases = totalPurchases;
      args.sessionCount = sessionCount;
      args.playerProgress = playerProgress;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnCustomerSupport != null)
      {
        OnCustomerSupport(args);
      }
    }
    #endregion Customer Support

    #region Cross-Promotion

    public enum CrossPromotionType
    {
      CrossPromotionTypeMock
    };

    public enum CrossPromotionTargetType
    {
      CrossPromotionTargetTypeMock
    };

    public enum CrossPromotionTargetStore
    {
      CrossPromotionTargetStoreMock
    };

    public struct CrossPromotionEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string cpAdZone;//"Emplacement of ad in game" [set in: app-config.json]
      public string cpCampaignID;//"CP Campaign ID"
      public CrossPromotionType cpType;//"Ad cross promotion type" [set in: app-config.json]
      public string cpGameCode;//"Targeted game code ie. MQ_HC or MF_WP" [set in: tracking file]
      public CrossPromotionTargetType targetType;//"Type of cross promo target (ie. In App purchase or Game)"
      public CrossPromotionTargetStore targetStore;//"Store of targeted game"
      public string targetURL;//"URL of ad destination" [set in: tracking file]
      public int playerProgress;//"Total Story Quests Player Completed" [set in: tracking file]

      public string Name
      {
        get { return "game.cp"; }
      }
    }

    public static event Action<CrossPromotionEventArgs> OnCrossPromotion;

    /// <summary>
    /// To be used with all cross-promotion events.
    /// </summary>
    public static void CrossPromotionEvent(string cpAdZone, string cpCampaignID, CrossPromotionType cpType, string cpGameCode, CrossPromotionTargetType targetType, CrossPromotionTargetStore targetStore, string targetURL, int playerProgress)
    {
      CrossPromotionEventArgs args = new CrossPromotionEventArgs();

      args.cpAdZone = cpAdZone;
      args.cpCampaignID = cpCampaignID;
      args.cpType = cpType;
      args.cpGameCode = cpGameCode;
      args.targetType = targetType;
      args.targetStore = targetStore;
      args.targetURL = targetURL;
      args.playerProgress = playerProgress;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnCrossPromotion != null)
      {
        OnCrossPromotion(args);
      }
    }

    #endregion // CrossPromotion

    #region Player Start
    public struct PlayerStartEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string os;//"OS family ie. ANDROID"
      public string hardware;//"Hardware type ie Nexus7"
      public string osVersion;//"Operating system (OS) build version"
      public string timeZone;//"Time zone in minutes (60 for GMT, -420 for west coast of US)";
      public string federatedID;//"The MightyFederated ID associated with this player"
      public int hcBalance;//"Hard currency balance at session start"
      public int scBalance;//"Soft currency balance at session start"
      public int levelsCompleted;//"Quest levels completed"
      public int remainingEnergy;//"Remaining energy at session start"
      public int maxEnergy;//"Max Energy"
      public int playerXP;//"Total Player Experience Points"
      public int playerProgress;//"Current level of Player"
      public int pushNotif;//"Opt-in for push notification during game (0-1)"


      public string Name
      {
        get { return "player.start"; }
      }
    }

    public static event Action<PlayerStartEventArgs> OnPlayerStart;

    /// <summary>
    /// Control the start of the player session.
    /// </summary>
    public static void PlayerStartEvent()
    {
      // Reads the live player profile and online services, so this must run after they exist.
      MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;

      PlayerStartEventArgs args = new PlayerStartEventArgs();
      // The OS family is fixed to "Android" and does not come from the device.
      args.os = "Android";
      args.hardware = SystemInfo.deviceModel;
      args.osVersion = SystemInfo.operatingSystem;
      args.timeZone = OnlineMainProcess.Instance.PlayerProfile.Timezone.ToString();
      args.federatedID = OnlineMainProcess.OnlineMobileServices.GetPlayerFederatedId();
      // Both currency balances are cast to int before sending.
      args.hcBalance = (int)playerProfile.Resources.HardCurrency;
      args.scBalance = (int)playerProfile.Resources.SoftCurrency;
      args.levelsCompleted = playerProfile.GetStoryQuestsCompletedCount();
      args.maxEnergy = playerProfile.Energy.MaxEnergy;
      args.remainingEnergy = playerProfile.Energy.CurrentEnergy;
      args.playerXP = (int)playerProfile.Experience.CurrentExperience;
      args.playerProgress = playerProfile.Experience.CurrentLevel;
      // Push opt-in is always sent as 0.
      args.pushNotif = 0;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnPlayerStart != null) OnPlayerStart(args);
    }
    #endregion //PlayerStart

    #region Player Stop
    public struct PlayerStopEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int isPayingSession; //"Paying session flag (0-1)";
      public int playerProgress; //"Current level of Player";
      public string stopCause; //"Cause of PlayerStop"
      public int totalPlaytime; //"Total play time in second (since install)";
      public int sessionPlaytime; //"Current session play time in second";
      public int levelsPlayed;//"Quests played during the session"
      public string Name
      {
        get { return "player.stop"; }
      }
    }

    public static event Action<PlayerStopEventArgs> OnPlayerStop;

    /// <summary>
    /// Control the stop of the player session.
    /// </summary>
    public static void StopEvent(bool isPayingSession, int playerProgress, string stopCause, ulong totalPlaytime,
                                 uint sessionPlaytime, int levelsPlayed)
    {
      PlayerStopEventArgs args = new PlayerStopEventArgs();
      // Converts the bool to 0 or 1 for the event.
      args.isPayingSession = isPayingSession ? 1 : 0;
      args.playerProgress = playerProgress;
      args.stopCause = stopCause;

      // Convert the player time to integer but first make sure they are in a safe range.
      args.totalPlaytime = (int)Mathf.Min(int.MaxValue, totalPlaytime);
      args.sessionPlaytime = (int)Mathf.Min(int.MaxValue, sessionPlaytime);

      args.levelsPlayed = levelsPlayed;

	  DNATrackingManager.GenericCustomEventHandler(args);

      if (OnPlayerStop != null) OnPlayerStop(args);
    }
    #endregion //PlayerStop

    #region Crash
    public enum CrashType
    {
      CrashTypeMock
    };

    /// <summary>
    /// Indexed by (int)CrashType. It must have one entry per enum member, or CrashEvent throws
    /// IndexOutOfRangeException.
    /// </summary>
    static readonly string[] s_crashTypes = new string[]
    {
      "CrashTypeMock final name"
    };

    /// <summary>
    /// Same indexing and length rule as s_crashTypes.
    /// </summary>
    static readonly string[] s_crashMessages = new string[]
    {
      "Please provide a valid message for [CrashTypeMock]"
    };

    public struct CrashEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string errorType;//"The error type/name"
      public string errorMessage;//"The associated error message";
      public int playerProgress;//"The current player progress in game";
      public int isFatal;//"Is it a fatal crash? (1: yes, 0: no)";

      public string Name
      {
        get { return "game.crash"; }
      }
    }

    public static event Action<CrashEventArgs> OnCrash;

    /// <summary>
    /// Control the events of player crash.
    /// </summary>
    public static void CrashEvent(CrashType errorType, int playerProgress, int isFatal)
    {
      CrashEventArgs args = new CrashEventArgs();

      // The enum value is turned into the strings from the two tables, so errorType and
      // errorMessage always come as a pair.
      args.errorType = s_crashTypes[(int)errorType];
      args.errorMessage = s_crashMessages[(int)errorType];
      args.playerProgress = playerProgress;
      args.isFatal = isFatal;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnCrash != null) OnCrash(args);
    }
    #endregion //Crash

    #region Authentification
    public enum AuthentificationProvider
    {
      AuthentificationProviderMock
    }

    public enum AuthentificationGender
    {
      AuthentificationGenderMock
    }

    public struct AuthentificationEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public AuthentificationProvider provider;
      public AuthentificationGender gender;//"MightyFederated: dropdown"
      public int yearOfBirth;//"MightyFederated: dropdown"

      public string Name
      {
        get { return "player.authentification"; }
      }
    }

    public static event Action<AuthentificationEventArgs> OnAuthentification;

    /// <summary>
    /// Track the initialization of a community authentification.
    /// </summary>
    public static void AuthentificationEvent(AuthentificationProvider provider, AuthentificationGender gender, int yearOfBirth)
    {
      AuthentificationEventArgs args = new AuthentificationEventArgs();

      args.provider = provider;
      args.gender = gender;
      args.yearOfBirth = yearOfBirth;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnAuthentification != null) OnAuthentification(args);
    }
    #endregion //Authentification

    #region Content download
    public enum ContentDownloadStatus
    {
      ContentDownloadStatusMock
    }

    public enum ContentDownloadType
    {
      SecondaryDownload,
      Event
    }

    public struct ContentDownloadEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public ContentDownloadStatus status;//"OK or NOK (Au chargement's choix)";
      public string downloadType;//"Event_XXX or SecondaryDown (Au chargement's choix)"
      public int size;//"Resource size in kb"
      public int duration;//"Download time in ms"

      public string Name
      {
        get { return "player.contentDownload"; }
      }
    }

    public static event Action<ContentDownloadEventArgs> OnContentDownload;

    /// <summary>
    /// Track the download of a new content.
    /// </summary>
    public static void ContentDownloadEvent(ContentDownloadStatus status, ContentDownloadType downloadType, int size, int duration, string downloadContentName = null)
    {

      string contentDownloadTypeToString = downloadType.ToString();

      if (downloadType == ContentDownloadType.Event)
        contentDownloadTypeToString += "_" + downloadContentName;

      var args = new ContentDownloadEventArgs()
      {
        status = status,
        downloadType = contentDownloadTypeToString,
        size = size,
        duration = duration
      };


      DNATrackingManager.GenericCustomEventHandler(args);
      if (OnContentDownload != null) OnContentDownload(args);
    }

    #endregion //Content download

    #region Legal Popup
    public enum LegalPopupType
    {
      LegalPopupTypeMock
    }

    //"TOU,PP,CC,CC_accepted, CC & TOU, CC & PP, TOU & PP, CC & TOU & PP"
    static readonly string[] s_legalPopupTypes = new string[]
    {
      "LegalPopupTypeMock final name"
    };

    public struct LegalPopupEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int nbViews;//"TOTAL nb of cc pop-up views"
      public string legalPopupType;//""TOU,PP,CC,CC_accepted, CC & TOU, CC & PP, TOU & PP, CC & TOU & PP""
      public int duration;//"Total time (ms) to load (from OnGUI & OnLoaded)"
      /// <summary>
      /// Nullable, so "no value" can be told apart from 0.
      /// </summary>
      public int? accepted;//"0 = No interaction 1 = accepted CC"

      public string Name
      {
        get { return "game.legalpopup"; }
      }
    }

    public static event Action<LegalPopupEventArgs> OnLegalPopup;

    /// <summary>
    /// Track the display of legal pop-ups in game.
    /// </summary>
    public static void LegalPopupEvent(int nbViews, LegalPopupType legalPopupType, int duration, int? accepted)
    {
      LegalPopupEventArgs args = new LegalPopupEventArgs();

      args.nbViews = nbViews;
      args.legalPopupType = s_legalPopupTypes[(int)legalPopupType];
      args.duration = duration;
      args.accepted = accepted;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnLegalPopup != null) OnLegalPopup(args);
    }
    #endregion //Legal Popup

    #region Mode
    public enum ModeType
    {
      Tutorial,
      PvP,
      PvE,
      Building,
      Social,
      Settings,
      MoreGames
    }

    public struct ModeArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public ModeType playingMode;//"Current game mode selected (tutorial, Building, PVP, PvE, Social, Settings, More Games)";
      public string rank;//=N/A or PVP Ranking or BUgetID or LVL number (if just BCK from PVP or LVL will fail));
      /// <summary>
      /// Null is sent for modes where success does not apply.
      /// </summary>
      public int? isSuccess;//"!!!!null for Building, PvP_matchmaking_in or PvP_matchmaking_create : 0=false, 1=true"
      public int duration;//"Time in mode (ms)"

      public string Name
      {
        get { return "player.mode"; }
      }
    }

    public static event Action<ModeArgs> OnMode;

    /// <summary>
    /// Track the mode of the game during player game session duration.
    /// </summary>
    public static void ModeEvent(ModeType playingMode, string rank, int? isSuccess, int duration)
    {
      ModeArgs args = new ModeArgs();

      args.playingMode = playingMode;
      args.rank = rank;
      args.isSuccess = isSuccess;
      args.duration = duration;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnMode != null) OnMode(args);
    }

    /// <summary>
    /// Track a mode without the last parameters (rank and isSuccess)
    /// </summary>
    public static void SimpleModeEvent(ModeType playingMode, int duration)
    {
      ModeEvent(playingMode, null, null, duration);
    }
    #endregion //Mode



    #region FloorStart
    // No Parameters
    public static event Action OnFloorStart;

    public static void FloorStartEvent()
    {
      if (OnFloorStart != null) OnFloorStart();
    }
    #endregion //FloorStart

    #region FloorEnd
    public struct FloorEndEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string levelID;//"ID for quest ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone"";
      public GearPlaystyle playStyle; //: "playstyle selected",
      public GameModes levelType;//"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)"";
      public int floorNb;//"Floor number for quest (0,1,2,3,4 ...)"";
      public float startingHP;//"Player's health as level starts, accurate to 0.1 (.1, .2 .3)"";
      public float endingHP;//"Player's health as level ends, accurate to 0.1 (.1, .2 .3)"";
      public int playerHP;//"Player's maximum health during quest";
      public int chestOpen;//"Chests opened by player during quest";
      public int chestAvailable;//"Chests that were available in the area";
      public int enemiesKilled;//"Enemies killed by player";
      public int enemiesMax;//"Total number of enemies that spawned";
      public int propsDestroyed;//"Props destroyed by player";
      public int propsMax;//"Total number of props that spawned";
      public int rolls;//"Rolls/dodges used by player";
      public int attack1Combo;//"# of uses of off-hand attack combo";
      public int attack2Combo;//"# of uses of off-hand attack combo 2.0"
      public int attack3Combo;//"# of uses of second off-hand attack combo in Magician hands attacks"
      public int attack4Combo;//"# of uses of power combo"
      public float minFramerate;//"Minimum framerate recorded for the entire session";
      public float maxFramerate;//"Maximum framerate recorded for the entire session";
      public float avgFramerate;//"Average framerate recorded for the entire session";
      public float medFramerate;//"Median framerate recorded for the entire session";
      /// <summary>
      /// Marked to be left out when the DNA manager serialises the event. Local subscribers still
      /// see it.
      /// </summary>
      [DNATrackingManager.IgnoreField]
      public string variation; //"A/B test"
      public string Name
      {
        get { return "floorEnd"; }
      }
    }

    public static event Action<FloorEndEventArgs> OnFloorEnd;

    /// <summary>
    /// Track the floor end en game.
    /// </summary>
    public static void FloorEndEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, int floorNb, float startingHP, float endingHP, int playerHP, int chestOpened,
                                       int chestAvailable, int enemiesKilled, int enemiesMax, int propsDestroyed, int propsMax, int rolls, int attack1Combo, int attack2Combo, int attack3Combo, int attack4Combo,
                                       float minFramerate, float maxFramerate, float avgFramerate, float medFramerate, String variation)
    {
      FloorEndEventArgs args = new FloorEndEventArgs();

      args.levelID = levelID;
      args.playStyle = playStyle;
      args.levelType = levelType;
      args.floorNb = floorNb;
      args.startingHP = startingHP;
      args.endingHP = endingHP;
      args.playerHP = playerHP;
      args.chestOpen = chestOpened;
      args.chestAvailable = chestAvailable;
      args.enemiesKilled = enemiesKilled;
      args.enemiesMax = enemiesMax;
      args.propsDestroyed = propsDestroyed;
      args.propsMax = propsMax;
      args.rolls = rolls;
      args.attack1Combo = attack1Combo;
      args.attack2Combo = attack2Combo;
      args.attack3Combo = attack3Combo;
      args.attack4Combo = attack4Combo;
      args.minFramerate = minFramerate;
      args.maxFramerate = maxFramerate;
      args.avgFramerate = avgFramerate;
      args.medFramerate = medFramerate;
      args.variation = variation;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnFloorEnd != null) OnFloorEnd(args);
    }
    #endregion //FloorEnd

    #region Revive
    public struct ReviveEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string levelID; //"ID for quest ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone"";
      public int floorNb;//"Floor number for quest (0,1,2,3,4 ...)"";
      public int roomNb;//"Room number for quest";
      public int reviveCost; //"Total hard currency cost for the continue";
      public GearPlaystyle playstyle; //"playstyle selected",
      public GameModes levelType;//"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)"";
      public int playerHP;//"Player's maximum health during quest";
      public int metaScoreBase; //"Player's total base metascore";

      public string Name
      {
        get { return "revive"; }
      }
    }

    public static event Action<ReviveEventArgs> OnRevive;

    /// <summary>
    /// Track the use of a revive instead of to a death.
    /// </summary>
    public static void ReviveEvent(string levelID, int floorNb, int roomNb, int reviveCost, GearPlaystyle playStyle, GameModes levelType, int playerHP, int metaScoreBase)
    {
      ReviveEventArgs args = new ReviveEventArgs();

      args.levelID = levelID;
      args.floorNb = floorNb;
      args.roomNb = roomNb;
      args.reviveCost = reviveCost;
      args.playstyle = playStyle;
      args.levelType = levelType;
      args.playerHP = playerHP;
      args.metaScoreBase = metaScoreBase;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnRevive != null) OnRevive(args);
    }

    #endregion //Revive

    #region Death
    public struct DeathEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string levelID; //"ID for quest ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone"";
      public int floorNb;//"Floor number for quest (0,1,2,3,4 ...)"";
      public int roomNb;//"Room number for quest";
      public GearPlaystyle playstyle; //"playstyle selected",
      public GameModes levelType;//"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)"";
      public int playerHP;//""Player's maximum health during quest"";
      public int metaScoreBase; //"Player's total base metascore";
	public int playerProgress;
      public string fatalBlow; //"What ended the level";

      public string Name
      {
        get { return "death"; }
      }
    }

    public static event Action<DeathEventArgs> OnDeath;

    /// <summary>
    /// Track player deaths.
    /// </summary>
    public static void DeathEvent(string levelID, int floorNb, int roomNb, GearPlaystyle playStyle, GameModes levelType, int playerHP, int metaScoreBase, int playerProgress, string fatalBlow)
    {
      DeathEventArgs args = new DeathEventArgs();

      args.levelID = levelID;
      args.floorNb = floorNb;
      args.roomNb = roomNb;
      args.playstyle = playStyle;
      args.levelType = levelType;
      args.playerHP = playerHP;
      args.metaScoreBase = metaScoreBase;
	  args.playerProgress = playerProgress;
      args.fatalBlow = fatalBlow;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnDeath != null) OnDeath(args);
    }

    #endregion //Death

    #region LevelEnd
    public enum LevelEndOutcome
    {
      Win,
      Lose,
      Quit
    }

    public struct LevelEndEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string levelID; //"ID for quest ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone"";
      public GearPlaystyle playstyle; //"playstyle selected",
      public GameModes levelType;//"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)"";
      public float endingHP;//"Player's health as level ends, accurate to 0.1 (.1, .2 .3)"";
      public int playerHP;//""Player's maximum health during quest"";
      public int metaScoreBase; //"Player's total base metascore"
      public int levelDuration; //"Time to complete/fail level";
      public int playerLevel; //"Player's remaining energy at end of session";
      public int xpGained; // "Player's total XP gained after the session"
      public LevelEndOutcome levelOutcome; //"Not a boolean so we can track quits"

      public string Name
      {
        get { return "levelEnd"; }
      }
    }

    public static event Action<LevelEndEventArgs> OnLevelEnd;

    /// <summary>
    /// Track the end of a game session.
    /// </summary>
    public static void LevelEndEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, float endingHP, int playerHP, int metaScoreBase, int levelDuration, int playerLevel,
        int xpGained, LevelEndOutcome outcome)
    {
      LevelEndEventArgs args = new LevelEndEventArgs();

      args.levelID = levelID;
      args.playstyle = playStyle;
      args.levelType = levelType;
      args.endingHP = endingHP;
      args.playerHP = playerHP;
      args.metaScoreBase = metaScoreBase;
      args.levelDuration = levelDuration;
      args.playerLevel = playerLevel;
      args.xpGained = xpGained;
      args.levelOutcome = outcome;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnLevelEnd != null) OnLevelEnd(args);
    }
    #endregion //LevelEnd

    #region Gear Tracking Data
    /// <summary>
    /// Smaller gear record, name and item level only, for use inside events.
    /// </summary>
    public struct GearShortTrackingData : DNA.DNATrackingManager.IDNAEventSubStruct
    {
      public string Name;
      public int iLvl;
    }

    /// <summary>
    /// Gear record embedded in gacha, equip, upgrade, material, fuse and sell events.
    /// </summary>
    public struct GearTrackingData : DNA.DNATrackingManager.IDNAEventSubStruct
    {
      public string Name;
      public int iLvl;
      public string Stars;
      public string Slot;
      public string AffixName;
      public string AffixRank;
      public string Element;
    }
    #endregion //Gear Tracking Data

    #region Gacha
    public struct GachaEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string actionId; //"PURCHASE Basic_Gear_Directive or MATERIAL_Store_Directive or REROLL "; //"ID for the action performed";
      public string gachaType; //"Type of Gacha (BASIC, ADVANCED)"; "Wheel"; "Shop"
      public float gachaPrice; //"Amount of HC used"
      public string gachaCurrency; //"HC or MATERIAL"
      public string itemType; //"Weapon, Head, Torso, Hands, Shoulders, Legs, Material, Soft Currency, Social"
      public int itemQty; //"Material QTY or # of TICKETS gained";
      public GearTrackingData item;

      public string Name
      {
        get { return "gacha"; }
      }
    }

    public static event Action<GachaEventArgs> OnGacha;

    /// <summary>
    /// Track of the use of gacha.
    /// </summary>
    public static void GachaEvent(string actionId, string gachaType, string gachaCurrency, float gachaPrice, string itemType, int itemQty, GearTrackingData item)
    {
      GachaEventArgs args = new GachaEventArgs();

      args.actionId = actionId;
      args.gachaType = gachaType;
      args.gachaPrice = gachaPrice;
      args.gachaCurrency = gachaCurrency;
      args.itemType = itemType;
      args.itemQty = itemQty;
      args.item = item;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnGacha != null) OnGacha(args);
    }
    #endregion //Gacha

    #region Loot
    public struct LootEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string actionID; //"ID for the action performed";
      public int playerProgress; //"The total number of Story Levels Player have Completed";
      public string levelID; //"ID for quest ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone";
      public string levelType; //"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)";
      public string source; //"CHEST_BOUNTY, MATERIAL, or MONSTER";
      public string itemType; //"GOLD, HC, MATERIAL or WEAPON, HEAD, CHEST, HANDS, BOOTS, SHOULDERS for loot, CHANCE_BASED_PER_MONSTER_TYPE_50/50 or BOSS_100% for chance";
      public string itemName; //"material name or loot name";
      public int itemiLvl; //"loot level or N/A";
      public string itemStars; //"loot Star number";
      public string itemSlot; //"gear Auxiliary Stat ( number or N/A )";
      public int itemQty; //"gear drop level or N/A";
      public string affixName; // "gear affix name or N/A";
      public string affixRank; // "gear affix rank or N/A";
      public string element;

      public string Name
      {
        get { return "loot"; }
      }
    }

    public static event Action<LootEventArgs> OnLoot;

    /// <summary>
    /// Track the loot during the gameplay.
    /// </summary>
    public static void LootEvent(string actionID, int playerProgress, string levelID, string levelType, string source, string itemType, string itemName, int itemiLvl, string itemStars,
        string itemSlot, int itemQty, string affixName, string affixRank, string element)
    {
      LootEventArgs args = new LootEventArgs();

      args.actionID = actionID;
      args.playerProgress = playerProgress;
      args.levelID = levelID;
      args.levelType = levelType;
      args.source = source;
      args.itemType = itemType;
      args.itemName = itemName;
      args.itemiLvl = itemiLvl;
      args.itemStars = itemStars;
      args.itemSlot = itemSlot;
      args.itemQty = itemQty;
      args.affixName = affixName;
      args.affixRank = affixRank;
      args.element = element;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnLoot != null) OnLoot(args);
    }
    #endregion //Loot

    #region GearEquip
    public struct GearEquipEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public GearTrackingData item;
      public string equipType;//STORE, LOOT, GACHA, CRAFT, MONSTER

      public string Name
      {
        get { return "gearEquip"; }
      }
    }

    public static event Action<GearEquipEventArgs> OnGearEquip;

    /// <summary>
    /// Track the equipment of a gear.
    /// </summary>
    public static void GearEquipEvent(GearTrackingData item, string equipType)
    {
      GearEquipEventArgs args = new GearEquipEventArgs();

      args.item = item;
      args.equipType = equipType;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnGearEquip != null) OnGearEquip(args);
    }
    #endregion //GearEquip

    #region Upgrade
    public struct GearUpgradeEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string actionId; //"UPGRADE or EVOLVE"; //"ID for the action performed";
      public string upgradeType;//CRAFT, STORE, RE-ROLL
      public int upgradeCost;//cost of gear craft in SC
      public GearTrackingData item;

      public string Name
      {
        get { return "gearUpgrade"; }
      }
    }

    public static event Action<GearUpgradeEventArgs> OnGearUpgrade;

    /// <summary>
    /// Track the upgrade of a gear.
    /// </summary>
    public static void GearUpgradeEvent(string actionId, string upgradeType, int upgradeCost, GearTrackingData item)
    {
      GearUpgradeEventArgs args = new GearUpgradeEventArgs();

      args.actionId = actionId;
      args.upgradeType = upgradeType;
      args.upgradeCost = upgradeCost;
      args.item = item;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnGearUpgrade != null) OnGearUpgrade(args);
    }
    #endregion //Upgrade

    #region Materials Upgrade
    public struct MaterialsUsedEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string actionId; //"UPGRADE, RE-ROLL, EVOLVE"; //"ID for the action performed";
      public MaterialType materialID; //"ID for the type of material consumed";
      public MaterialElement materialElement; //"Element of the material Fire, Water, Arcane, Poison, Universal";
      public int materialQty; //Quantity of materials (material) consumed (e.g. 10)";
      public int materialBalance; //" Material consumed balance remaining (to indicate whether material ran out)";
      public GearTrackingData item;

      public string Name
      {
        get { return "materialsUsed"; }
      }
    }
    public static event Action<MaterialsUsedEventArgs> OnMaterialsUsed;

    /// <summary>
    /// Track the materials consumed on a gear.
    /// </summary>
    public static void MaterialsUsedEvent(string actionId, MaterialType materialID, MaterialElement materialElement, int materialQty, int materialBalance, GearTrackingData item)
    {
      MaterialsUsedEventArgs args = new MaterialsUsedEventArgs();

      args.actionId = actionId;
      args.materialID = materialID;
      args.materialElement = materialElement;
      args.materialQty = materialQty;
      args.materialBalance = materialBalance;
      args.item = item;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnMaterialsUsed != null) OnMaterialsUsed(args);
    }
    #endregion //Materials Upgrade

    #region GearFused
    public struct GearFusedEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string actionID;//"EVOLVE or RE-ROLL"
      public GearTrackingData item;
      public GearTrackingData itemFused;

      public string Name
      {
        get { return "gearFused"; }
      }
    }

    public static event Action<GearFusedEventArgs> OnGearFused;

    /// <summary>
    /// Track the fusion of two gears.
    /// </summary>
    public static void GearFusedEvent(string actionID, GearTrackingData item, GearTrackingData itemFused)
    {
      GearFusedEventArgs args = new GearFusedEventArgs();

      args.actionID = actionID;
      args.item = item;
      args.itemFused = itemFused;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnGearFused != null) OnGearFused(args);
    }
    #endregion //GearFused

    #region GearSold
    public struct GearSoldEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string actionID;//"SELL or INVENTORY_CLEAN_UP"
      public string currency;//"SoftCurrency or gear"
      public int currencyQty;//"0 or Quantity of materials scrapped (Quantity)"

      public GearTrackingData item;

      public string Name
      {
        get { return "gearSold"; }
      }
    }

    public static event Action<GearSoldEventArgs> OnGearSold;

    /// <summary>
    /// Track the sale of a gear.
    /// </summary>
    public static void GearSoldEvent(string actionID, string currency, int currencyQty, GearTrackingData item)
    {
      GearSoldEventArgs args = new GearSoldEventArgs();

      args.actionID = actionID;
      args.currency = currency;
      args.currencyQty = currencyQty;
      args.item = item;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnGearSold != null) OnGearSold(args);
    }
    #endregion //GearSold

    #region TrackRecycleEvent

    /// <summary>
    /// Sends one gearSold event for the soft currency gained, if there is any, then one for each
    /// material and element pair whose gained count is above zero. Nothing is sent when the recycle
    /// gives nothing.
    /// </summary>
    public static void TrackRecycleEvent(string actionID, Gear gear, ref GearRecycleResults recycleResults)
    {
      var itemSold = gear.GetTrackingData();

      if (recycleResults.SoftCurrency > 0)
      {
        // Soft currency is cast to int for the event.
        GearSoldEvent(actionID, "SoftCurrency", (int)recycleResults.SoftCurrency, itemSold);
      }

      // The loops walk the underlying enum values from A_1 up to but not including 15, and from
      // Universal up to but not including 5. Enum members added outside those bounds are not
      // reported.
      const MaterialType start = MaterialType.A_1;
      const int end = 15;
      const MaterialElement startElement = MaterialElement.Universal;
      const int endElement = 5;

      for (MaterialType itMaterial = start; (int)itMaterial < end; ++itMaterial)
      {
        for (MaterialElement itElement = startElement; (int)itElement < endElement; ++itElement)
        {
          uint qtyGained = recycleResults.GetMaterialCount(itMaterial, itElement);
          if (qtyGained > 0)
          {
            // The currency label is built from the enum names; for example, A_1 with Universal
            // gives "Material_A_1_Universal". Counts are cast from uint to int.
            GearSoldEvent(actionID, "Material_" + itMaterial + "_" + itElement, (int)qtyGained, itemSold);
          }
        }
      }
    }
    #endregion //TrackRecycleEvent

    #region SkillEquip
    public struct SkillEquipEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string skillName;
      public int skillLevel;//"(1,2,3)";
      public int skillSlot;//"(1 or 2)";

      public string Name
      {
        get { return "skillEquip"; }
      }
    }

    public static event Action<SkillEquipEventArgs> OnSkillEquip;

    /// <summary>
    /// Track the equipment of a skill.
    /// </summary>
    public static void SkillEquipEvent(string skillName, int skillLevel, int skillSlot)
    {
      SkillEquipEventArgs args = new SkillEquipEventArgs();

      args.skillName = skillName;
      args.skillLevel = skillLevel;
      args.skillSlot = skillSlot;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnSkillEquip != null) OnSkillEquip(args);
    }
    #endregion //SkillEquip

    #region SkillUsed
    public struct SkillUsedEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string skillName; //"Skillset:Skill name";
      public int skillLevel; //"(1,2,3)";
      public int floorNb; //"Floor number for quest (0,1,2,3,4 ...)"";
      public string levelID; //"ID for quest ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone";
      public GearPlaystyle playstyle; //"playstyle selected",
      public GameModes levelType; //"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)";

      public string Name
      {
        get { return "skillUsed"; }
      }
    }

    public static event Action<SkillUsedEventArgs> OnSkillUsed;

    /// <summary>
    /// Track the use of a skill.
    /// </summary>
    public static void SkillUsedEvent(string skillName, int skillLevel, int floorNb, string levelID, GearPlaystyle playstyle, GameModes levelType)
    {
      SkillUsedEventArgs args = new SkillUsedEventArgs();

      args.skillName = skillName;
      args.skillLevel = skillLevel;
      args.floorNb = floorNb;
      args.levelID = levelID;
      args.playstyle = playstyle;
      args.levelType = levelType;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnSkillUsed != null) OnSkillUsed(args);
    }
    #endregion //SkillUsed

    #region ItemBought
    public struct ItemBoughtEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string source;//"STORE, CONSUMABLES_MENU"
      public int itemLevel;//"level of item in store (or player level of item)"; // should int but not granted yet, 0 by default
      public string itemID;//"item identifier in the store: Huston Item SKU";
      public string itemType;//"the type of the item";
      public MightyCurrencyType currencyType;//"the type of currency the items were bought with";
      public int currencyValue;//"the amount of the type of currency the items were bought with";

      public string Name
      {
        get { return "itemBought"; }
      }
    }

    public static event Action<ItemBoughtEventArgs> OnItemBought;

    /// <summary>
    /// Track the purchase of an item.
    /// </summary>
    public static void ItemBoughtEvent(string source, int itemLevel, string itemID, string itemType, MightyCurrencyType currencyType, int currencyValue)
    {
      ItemBoughtEventArgs args = new ItemBoughtEventArgs();

      args.source = source;
      args.itemLevel = itemLevel;
      args.itemID = itemID;
      args.itemType = itemType;
      args.currencyType = currencyType;
      args.currencyValue = currencyValue;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnItemBought != null) OnItemBought(args);
    }

    #endregion //ItemBought

    #region Tutorial
    public struct TutorialEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int stepNb; //"0-31/32";
      public string stepDescription; //"Textual label corresponding to the step";
      public string stepType; //"Forced or Optional";
      public int tutorialDuration;//"Time to complete the tutorial in ms : only sent once if 31/32";
      public int sessionNb;//"Session count when tutorial was completed : only sent once if 31/32";
      public string installDate;//"Date of the install";
      public string versionNb;//"1.01";

      public string Name
      {
        get { return "tutorial"; }
      }
    }

    public static event Action<TutorialEventArgs> OnTutorial;

    /// <summary>
    /// Track the tutorial steps.
    /// </summary>
    public static void TutorialEvent(int stepNb, string stepDescription, string stepType, int tutorialDuration, int sessionNb, string installDate, string versionNb)
    {
      TutorialEventArgs args = new TutorialEventArgs();

      args.stepNb = stepNb;
      args.stepDescription = stepDescription;
      args.stepType = stepType;
      args.tutorialDuration = tutorialDuration;
      args.sessionNb = sessionNb;
      args.installDate = installDate;
      args.versionNb = versionNb;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnTutorial != null) OnTutorial(args);
    }
    #endregion //Tutorial

    #region Status
    public struct StatusEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int HCBalance; //"Hard Currency balance at end of the session";
      public int SCBalance; //"Soft Currency balance at end of the session";
      public int levelsCompleted; //"Total number of levels completed at end of the session";
      public long HCSpent; //"Total number of HC purchased by player at end of the session";
      public long SCSpent; //"Total number of SC purchased by player at end of the session";
      public long HCGained;
      public long SCGained;
      public int playerLevel;//"Player level at end of the session";

      public string Name
      {
        get { return "status"; }
      }
    }

    public static event Action<StatusEventArgs> OnStatus;

    /// <summary>
    /// Track the player status.
    /// </summary>
    public static void StatusEvent(int HCBalance, int SCBalance, int levelsCompleted, long HCSpent, long SCSpent, long HCGained, long SCGained, int playerLevel)
    {
      StatusEventArgs args = new StatusEventArgs();

      args.HCBalance = HCBalance;
      args.SCBalance = SCBalance;
      args.levelsCompleted = levelsCompleted;
      args.HCSpent = HCSpent;
      args.SCSpent = SCSpent;
      args.HCGained = HCGained;
      args.SCGained = SCGained;
      args.playerLevel = playerLevel;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnStatus != null) OnStatus(args);
    }
    #endregion //Status

    #region Inventory
    public struct InventoryEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int headNb; //"Total number of inventory items of type HEAD at end of session";
      public int torsoNb; //"Total number of inventory items of type TORSO at end of session";
      public int legsNb; //"Total number of inventory items of type PANTS at end of session";
      public int handsNb; //"Total number of inventory items of type GAUNTLET at end of session";
      public int bootsNb; //"Total number of inventory items of type BOOTS at end of session";
      public int weaponsNb; //"Total number of inventory items of type AUXILIARYWEAPON at end of session";
      public int petsNb; //"Total number of inventory items of type PET at end of session";
      public int shouldersNb; //"Total number of inventory items of type SHOULDER at end of session";

      public string Name
      {
        get { return "inventory"; }
      }
    }

    public static event Action<InventoryEventArgs> OnInventory;

    /// <summary>
    /// Track the content of the inventory.
    /// </summary>
    public static void InventoryEvent(int headNb, int torsoNb, int legsNb, int handsNb, int bootsNb, int weaponsNb, int petsNb, int shouldersNb)
    {
      InventoryEventArgs args = new InventoryEventArgs();

      args.headNb = headNb;
      args.torsoNb = torsoNb;
      args.legsNb = legsNb;
      args.handsNb = handsNb;
      args.bootsNb = bootsNb;
      args.weaponsNb = weaponsNb;
      args.petsNb = petsNb;
      args.shouldersNb = shouldersNb;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnInventory != null) OnInventory(args);
    }
    #endregion //Inventory

    #region LevelSummary
    public struct LevelSummaryArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string levelID; //"ID for quest level ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone";
      public GearPlaystyle playstyle; //"playstyle selected",
      public GameModes levelType; //"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)";
      public int playerHP; //"Maximum player HP";
      public int metascoreBase; //"Total metascore (all gear added)";
      public int metascoreRequired; //"Minimum metascore to do the level";
      public int energy; //"Having or Not level energy (deprecated from game)";
      public int remainingEnergy; //"Remaining energy to play (deprecated from game)";

      public string Name
      {
        get { return "levelLaunch.summary"; }
      }
    }

    public static event Action<LevelSummaryArgs> OnLevelSummary;

    /// <summary>
    /// Track the launch of a level.
    /// </summary>
    public static void LevelSummaryEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, int playerHP, int metascoreBase, int metascoreRequired, int energy, int remainingEnergy)
    {
      LevelSummaryArgs args = new LevelSummaryArgs();

      args.levelID = levelID;
      args.playstyle = playStyle;
      args.levelType = levelType;
      args.playerHP = playerHP;
      args.metascoreBase = metascoreBase;
      args.metascoreRequired = metascoreRequired;
      args.energy = energy;
      args.remainingEnergy = remainingEnergy;

      // The level counter for the session is raised only after Init. Before that, the event is
      // still sent, but the level is not counted in player.stop.
      if (Initialized)
      {
        instance.OnStartedLevel();
      }

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnLevelSummary != null) OnLevelSummary(args);
    }
    #endregion //LevelSummary

    #region LevelSkill
    public struct LevelSkillArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string levelID; //"ID for quest ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone";
      public GearPlaystyle playstyle; //"playstyle selected",
      public GameModes levelType; //"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)";
      public string skill1; //"skill name, Off-Hand Melee, Off-Hand Ranged, Power or None";
      public string skill2; //"skill name, Off-Hand Melee, Off-Hand Ranged, Power or None";
      public string skill3; //"skill name, Off-Hand Melee, Off-Hand Ranged, Power or None";
      public int skill1Lvl; //"0,1,2,3";
      public int skill2Lvl; //"0,1,2,3";
      public int skill3Lvl; //"0,1,2,3";

      public string Name
      {
        get { return "levelLaunch.skill"; }
      }
    }

    public static event Action<LevelSkillArgs> OnLevelSkill;

    /// <summary>
    /// Track the skills used at the launch of a level.
    /// </summary>
    public static void LevelSkillEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, string skill1, string skill2, string skill3, int skill1Lvl, int skill2Lvl, int skill3Lvl)
    {
      LevelSkillArgs args = new LevelSkillArgs();

      args.levelID = levelID;
      args.playstyle = playStyle;
      args.levelType = levelType;
      args.skill1 = skill1;
      args.skill2 = skill2;
      args.skill3 = skill3;
      args.skill1Lvl = skill1Lvl;
      args.skill2Lvl = skill2Lvl;
      args.skill3Lvl = skill3Lvl;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnLevelSkill != null) OnLevelSkill(args);
    }

    #endregion //LevelSkill

    #region LevelGear
    public struct LevelGearArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string levelID; //"ID for quest ("HC_#:#", "TU_#:#", "PVE_#:#") #:# ...World Zone";
      public GearPlaystyle playstyle; //"playstyle selected",
      public GameModes levelType; //"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)";
      public string head; //"Head Item Name";
      public string torso; //"Torso Item Name";
      public string legs; //"Legs Item Name";
      public string hands; //"Hands Item Name";
      public string shoulders; //"Shoulders Item Name";
      public string weapon; //"Weapon Item Name";
      public int headilvl; //"head iLvl value";
      public int torsoilvl; //"torso iLvl value";
      public int legsilvl; //"legs iLvl value";
      public int handsilvl; //"hands iLvl value";
      public int shouldersilvl; //"shoulders iLvl value";
      public int weaponilvl; //"weapon iLvl value";

      public string Name
      {
        get { return "levelLaunch.gear"; }
      }
    }

    public static event Action<LevelGearArgs> OnLevelGear;

    /// <summary>
    /// Track the gear equipped at the launch of a level.
    /// </summary>
    public static void LevelGearEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, string head, string torso, string legs, string hands, string shoulders, string weapon,
        int headilvl, int torsoilvl, int legsilvl, int handsilvl, int shouldersilvl, int weaponilvl)
    {
      LevelGearArgs args = new LevelGearArgs();

      args.levelID = levelID;
      args.playstyle = playStyle;
      args.levelType = levelType;
      args.head = head;
      args.torso = torso;
      args.legs = legs;
      args.hands = hands;
      args.shoulders = shoulders;
      args.weapon = weapon;
      args.headilvl = headilvl;
      args.torsoilvl = torsoilvl;
      args.legsilvl = legsilvl;
      args.handsilvl = handsilvl;
      args.shouldersilvl = shouldersilvl;
      args.weaponilvl = weaponilvl;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnLevelGear != null) OnLevelGear(args);
    }
    #endregion //LevelGear

    #region LevelAffix
    public struct LevelAffixArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string levelID; //"ID for quest";
      public GearPlaystyle playstyle; //"playstyle selected",
      public GameModes levelType; //"Quest, Tutorial, or PvE, or PvP ( probably shouldnt be used given the target of the current LOF)";
      public string headAffix;//Head Affix Name
      public string torsoAffix;// Torso Affix Name
      public string legsAffix; //Legs Affix Name
      public string handsAffix; //Hands Affix Name
      public string shouldersAffix; //Shoulders Affix Name
      public string weaponAffix;  //Weapon Affix Name
      public string petAffix; //Pet Affix Name
      public int headAffixRank;//Head Affix Rank
      public int torsoAffixRank;// Torso Affix Rank
      public int legsAffixRank; //Legs Affix Rank
      public int handsAffixRank; //Hands Affix Rank
      public int shouldersAffixRank; //Shoulders Affix Rank
      public int weaponAffixRank;  //Weapon Affix Rank
      public int petAffixRank; //Pet Affix Rank

      /// <summary>
      /// Uses the same event name as LevelGearArgs.
      /// </summary>
      public string Name
      {
        get { return "levelLaunch.gear"; }
      }
    }
    public static event Action<LevelAffixArgs> OnLevelAffix;

    /// <summary>
    /// Track the gear affixes at the launch of a level.
    /// </summary>
    public static void LevelAffixEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, string headAffix, string torsoAffix, string legsAffix, string handsAffix,
        string shouldersAffix, string weaponAffix, string petAffix, int headAffixRank, int torsoAffixRank, int legsAffixRank, int handsAffixRank, int shouldersAffixRank,
        int weaponAffixRank, int petAffixRank)
    {
      LevelAffixArgs args = new LevelAffixArgs();

      args.levelID = levelID;
      args.playstyle = playStyle;
      args.levelType = levelType;
      args.headAffix = headAffix;
      args.torsoAffix = torsoAffix;
      args.legsAffix = legsAffix;
      args.handsAffix = handsAffix;
      args.shouldersAffix = shouldersAffix;
      args.weaponAffix = weaponAffix;
      args.petAffix = petAffix;
      args.headAffixRank = headAffixRank;
      args.torsoAffixRank = torsoAffixRank;
      args.legsAffixRank = legsAffixRank;
      args.handsAffixRank = handsAffixRank;
      args.shouldersAffixRank = shouldersAffixRank;
      args.weaponAffixRank = weaponAffixRank;
      args.petAffixRank = petAffixRank;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnLevelAffix != null) OnLevelAffix(args);
    }
    #endregion //LevelAffix

    #region LevelUp
    public struct LevelUpEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int playerLevel; //"Current player level";
      public int cumulativeXP; //"Total Player accumulated XP at the time level up was triggered";

      public string Name
      {
        get { return "levelUp"; }
      }
    }

    public static event Action<LevelUpEventArgs> OnLevelUp;

    /// <summary>
    /// Track the player level up.
    /// </summary>
    public static void LevelUpEvent(int playerLevel, int cumulativeXP)
    {
      LevelUpEventArgs args = new LevelUpEventArgs();

      args.playerLevel = playerLevel;
      args.cumulativeXP = cumulativeXP;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnLevelUp != null) OnLevelUp(args);
    }
    #endregion //LevelUp

    #region DailyQuest
    public struct DailyQuestEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public string dailyQuestID;//"ID for daily quest"
      public string dailyQuestRewardType;//"Reward Type (Currency, Material, Gear)"
      public int dailyQuestRewardQty;// "Reward Quantity for Currency or Material or always 1 for Gear"
      public string dailyQuestRewardID; // "Reward identifier for Currency (SoftCurrency or HardCurrency) or Material (name of the material) or Gear (name of the gear)"
      public int dailyQuestExperience; //"XP number earned after completing the daily quest"	
      public int playerProgress; //"Story quests completed"

      public string Name
      {
        get { return "dailyquest"; }
      }
    }

    public static event Action<DailyQuestEventArgs> OnDailyQuest;

    /// <summary>
    /// Track the completion of a daily quest.
    /// </summary>
    public static void DailyQuestEvent(string dailyQuestID, string dailyQuestRewardType, int dailyQuestRewardQty, string dailyQuestRewardID, int dailyQuestExperience, int playerProgress)
    {
      DailyQuestEventArgs args = new DailyQuestEventArgs();

      args.dailyQuestID = dailyQuestID;
      args.dailyQuestRewardType = dailyQuestRewardType;
      args.dailyQuestRewardQty = dailyQuestRewardQty;
      args.dailyQuestRewardID = dailyQuestRewardID;
      args.dailyQuestExperience = dailyQuestExperience;
      args.playerProgress = playerProgress;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnDailyQuest != null) OnDailyQuest(args);
    }
    #endregion //DailyQuest

    #region Popup
    public enum PopupType
    {
      PopupTypeMock
    };

    public enum PopupStatus
    {
      PopupStatusMock
    };

    public enum PopupAction
    {
      PopupActionMock
    };

    public struct PopupEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public PopupType popupType;//"Name of popup";
      public PopupStatus popupStatus;//"Shown or navigating",
      public PopupAction popupAction;//"On the shown step: closeClick , Purchase for PopUp_Shop or PopUp_SecondaryStore, Cancel, HCmenu for Popup_Shop only";
      public int remainingEnergy;//"Energy at action";

      public string Name
      {
        get { return "popup"; }
      }
    }

    public static event Action<PopupEventArgs> OnPopup;

    /// <summary>
    /// Track the display of pop-ups.
    /// </summary>
    public static void PopupEvent(PopupType popupType, PopupStatus popupStatus, PopupAction popupAction, int remainingEnergy)
    {
      PopupEventArgs args = new PopupEventArgs();

      args.popupType = popupType;
      args.popupStatus = popupStatus;
      args.popupAction = popupAction;
      args.remainingEnergy = remainingEnergy;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnPopup != null) OnPopup(args);
    }

    #endregion // Popup

    #region Optimize
    public struct OptimizeEventArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int oldMetascore; //""Old total metascore"",
      public int newMetascore; //""New total metascore""
      public string levelId;//"level (HC_1-3 HC_3_5)"
      public string Name
      {
        get { return "optimize"; }
      }
    }

    public static event Action<OptimizeEventArgs> OnOptimize;

    /// <summary>
    /// Track the optimization of the equipped gear.
    /// </summary>
    public static void OptimizeEvent(int oldMetascore, int newMetascore, string levelId)
    {
      OptimizeEventArgs args = new OptimizeEventArgs();

      args.oldMetascore = oldMetascore;
      args.newMetascore = newMetascore;
      args.levelId = levelId;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnOptimize != null) OnOptimize(args);
    }

    #endregion //Optimize


    #region ShopClick
    public struct ShopClickArgs : DNA.DNATrackingManager.IDNAEventArgs
    {
      public int playerProgress;//"Current level of Player";
      public int remainingEnergy;//"Remaining energy at session start";
      public string buttonId;//"source";

      public string Name
      {
        get { return "shop.click"; }
      }
    }

    public static event Action<ShopClickArgs> OnShopClick;

    /// <summary>
    /// Track the shop click
    /// </summary>
    public static void ShopClickEvent(int playerProgress, int remainingEnergy, string buttonId)
    {
      ShopClickArgs args = new ShopClickArgs();

      args.playerProgress = playerProgress;
      args.remainingEnergy = remainingEnergy;
      args.buttonId = buttonId;

      DNATrackingManager.GenericCustomEventHandler(args);

      if (OnShopClick != null) OnShopClick(args);
    }
    #endregion //ShopClick

    #region Localization
    public static void LocalizationEvent()
    {
      DNATrackingManager.LocalizationEvent();
    }
    #endregion //Localization

    #endregion Tracking

    #region IGNORE Market Specific

    /// <summary>
    /// Called from Init before the DNA setup and before the save is loaded. Debug logging in the
    /// attribution SDK follows the build type.
    /// </summary>
    private static void Init_AppsFlyer()
    {
      AppsFlyer.setAppsFlyerKey(APPS_FLYER_DEV_KEY);
      AppsFlyer.setIsDebug(UnityEngine.Debug.isDebugBuild);
      AppsFlyer.init(APPS_FLYER_DEV_KEY);
      AppsFlyer.setAppID("YOUR_APP_ID");
      AppsFlyer.trackAppLaunch();
    }

    /// <summary>
    /// Called from OnDestroy when initialised; it currently does nothing.
    /// </summary>
    private static void Terminate_AppsFlyer()
    {

    }

    /// <summary>
    /// Generic purchase event for Appsflyer.
    /// </summary>
    private static void PurchaseEvent_AppsFlyer(string revenue, string currency)
    {
      // Sends the attribution service's purchase event with revenue and currency taken as strings.
      string eventString = "af_purchase";

      var eventValue = new Dictionary<string, string>() {
          {"af_revenue", revenue},
          {"af_currency", currency}
      };

      AppsFlyer.trackRichEvent(eventString, eventValue);
    }
    #endregion IGNORE Market Specific

    #region External Submit Functions
    /// <summary>
    /// Collects four install and login values into the static fields, then completes resultParent
    /// once all four sub-tasks finish. A failure in any sub-task is copied into resultParent's
    /// FailedValue. The ref parameter is copied into a local first because lambdas cannot capture
    /// ref parameters.
    /// </summary>
    public static void TrySetGameStartDnaEventRequirements(ref Async resultParent)
    {
      var resParent = resultParent;

      var res = new AsyncCounter();
      // Forwards the failure value to the parent Async so the caller sees which sub-task failed.
      res.Except += () => { resParent.FailedValue = res.FailedValue; }; // directly redirect Exception to our result
      // Runs on the main thread once every awaited task has emitted "then".
      res.MainThreadThen += () => { resParent.EmitThen(); };

      var installIDfaTask = TrySetInstallAdvertisingIdentifier(ref res);
      var installDateTask = TrySetInstallDate(ref res);
      var playerIdentifierTask = TrySetPlayerIdentifier(ref res);
      var connectionModeTask = TrySetConnectionMode(ref res);
      // All four tasks are created before WaitAll is called. The three synchronous ones have
      // already emitted "then" by this point.
      res.WaitAll(new Async[] { installIDfaTask, installDateTask, playerIdentifierTask, connectionModeTask });
    }

    /// <summary>
    /// Wraps the advertising-id request in its own Async and forwards its failure to the shared
    /// counter.
    /// </summary>
    private static Async TrySetInstallAdvertisingIdentifier(ref AsyncCounter resultParent)
    {
      var resParent = resultParent;
      var res = new Async();
      res.Except += () => { resParent.FailedValue = res.FailedValue; }; // directly redirect Exception to our result
      TrySetInstallAdvertisingIdentifier_Core(ref res);
      return res;
    }

    /// <summary>
    /// Copies the ref parameter into a local because C# lambdas cannot capture ref parameters. The
    /// callback below completes this Async on every path, so it always ends in "then" and never in
    /// an exception.
    /// </summary>
    private static void TrySetInstallAdvertisingIdentifier_Core(ref Async resultAlreadyFilledIn)
    {
      var res = resultAlreadyFilledIn;
      var addIdCallbackReceivedWrapCallback = new Application.AdvertisingIdentifierCallback(
        (string advertisingId, bool trackingEnabled, string error) =>
        {
          // An empty or null error counts as success and stores the id the platform returned. Any
          // other error stores null but still completes, so a missing advertising id never blocks
          // game start.
          if (error == null || error == string.Empty)
          {
            s_installAdvertisingIdentifier = advertisingId;
            res.EmitThen();
          }
          else
          {
            s_installAdvertisingIdentifier = null;
            res.EmitThen();
          }
        });
      // When the platform will not run the request, the callback is called by hand with no id and
      // no error. That path stores a null id and still completes the Async.
      if (!Application.RequestAdvertisingIdentifierAsync(addIdCallbackReceivedWrapCallback))
      {
        addIdCallbackReceivedWrapCallback(null, false, null);
      }
    }

    /// <summary>
    /// Reads the install date synchronously and completes at once. The returned Async is already
    /// finished when the caller receives it.
    /// </summary>
    private static Async TrySetInstallDate(ref AsyncCounter resultParent)
    {
      var resParent = resultParent;
      var res = new Async();
      res.Except += () => { resParent.FailedValue = res.FailedValue; }; // directly redirect Exception to our result

      DateTime installDate;
      installDate = MightyNativeHelpers.GetInstallDate();

      // Got the Install Date, format it
      string eventString = string.Format("{0:O}",
                                         installDate);  // give this time in the ISO 8601 DateTime format (kind of a standard; supported by Houston).
      s_installDate = eventString;
      res.EmitThen();
      return res;
    }

    /// <summary>
    /// A null player id becomes an empty string, so s_playerIdentifier is never null after this
    /// runs.
    /// </summary>
    private static Async TrySetPlayerIdentifier(ref AsyncCounter resultParent)
    {
      var resParent = resultParent;
      var res = new Async();
      res.Except += () => { resParent.FailedValue = res.FailedValue; }; // directly redirect Exception to our result

      string strPlayerIdentifier = OnlineConfiguration.PlayerId ?? string.Empty;
      s_playerIdentifier = strPlayerIdentifier;
      res.EmitThen();
      return res;
    }

    /// <summary>
    /// Maps the login provider to a fixed label. Any provider without a case here is reported as
    /// CONNECTION_MODE_UNKNOWN, so s_connectionMode is never null after this runs.
    /// </summary>
    private static Async TrySetConnectionMode(ref AsyncCounter resultParent)
    {
      var resParent = resultParent;
      var res = new Async();
      res.Except += () => { resParent.FailedValue = res.FailedValue; }; // directly redirect Exception to our result

      OnlineConfiguration.ConnectionModeTypeName enumValue = OnlineConfiguration.ConnectionModeName;
      string strConnectionMode = null;
      switch (enumValue)
      {
        case OnlineConfiguration.ConnectionModeTypeName.GameCenter:
          strConnectionMode = CONNECTION_MODE_GAME_CENTER;
          break;
        case OnlineConfiguration.ConnectionModeTypeName.GooglePlay:
          strConnectionMode = CONNECTION_MODE_GOOGLE_PLAY;
          break;
        case OnlineConfiguration.ConnectionModeTypeName.SilentLogin:
          strConnectionMode = CONNECTION_MODE_SILENT_LOGIN;
          break;
        default:
          strConnectionMode = CONNECTION_MODE_UNKNOWN;
          break;
      }
      s_connectionMode = strConnectionMode;
      res.EmitThen();
      return res;
    }
    #endregion External Submit Functions

    #region External Submit Helper
    /// <summary>
    /// Used both for the key setter and for init.
    /// </summary>
    private const string APPS_FLYER_DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";

    private const string CONNECTION_MODE_GAME_CENTER = "GameCenter";
    private const string CONNECTION_MODE_GOOGLE_PLAY = "GooglePlay";
    private const string CONNECTION_MODE_SILENT_LOGIN = "SilentLogin";
    private const string CONNECTION_MODE_UNKNOWN = "Unknown provider";
    #endregion External Submit Helper

  }

}
