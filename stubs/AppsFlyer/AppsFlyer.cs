// Stand-in for the install-attribution analytics SDK (AppsFlyer): it keeps the settings and events it
// is given and sends nothing.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();
    public static string DevKey { get; private set; }
    public static string AppId { get; private set; }
    public static bool IsDebug { get; private set; }

    public static void setAppsFlyerKey(string key) { DevKey = key; }
    public static void setIsDebug(bool shouldEnable) { IsDebug = shouldEnable; }
    public static void init(string devKey) { DevKey = devKey; }
    public static void setAppID(string appId) { AppId = appId; }
    public static void trackAppLaunch() { TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>("launch", new Dictionary<string, string>())); }
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues)); }
}

/// <summary>The object the SDK sends its callbacks to; nothing calls back here.</summary>
public class AppsFlyerTrackerCallbacks : MonoBehaviour { }
