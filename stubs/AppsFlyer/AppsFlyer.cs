// Stand-in for the install-attribution analytics SDK (AppsFlyer): it takes the settings and events it
// is given and sends nothing.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) { }
    public static void setIsDebug(bool shouldEnable) { }
    public static void init(string devKey) { }
    public static void setAppID(string appId) { }
    public static void trackAppLaunch() { }
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { }
}

/// <summary>The object the SDK sends its callbacks to; nothing calls back here.</summary>
public class AppsFlyerTrackerCallbacks : MonoBehaviour { }
