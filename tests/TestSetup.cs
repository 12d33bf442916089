using System;
using System.IO;
using Xunit;

// The engine stand-in keeps its objects and clocks in static state, as the engine does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    /// <summary>
    /// A fresh player: no objects, clocks at zero, not online nor set offline (a login sets the process-wide
    /// setting from its options), and an empty data folder for saves and prefs.
    /// </summary>
    public static string FreshPlayer()
    {
        UnityEngine.PlayerLoop.Reset();
        Rendavio.Online.OnlineConfiguration.IsOffline = false;
        WelroLor.OnlineMainProcess.Instance.IsOnline = false;
        WelroLor.OnlineMainProcess.Instance.IsFullyInitialized = false;
        string data = Path.Combine(Path.GetTempPath(), "welrolor-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        ReviveAsyncManager();
        return data;
    }

    /// <summary>
    /// A fresh player destroys every object, the online task manager's too, but the manager is made once a
    /// process (in the engine a process is one play): give it a new object, as its constructor does.
    /// </summary>
    static void ReviveAsyncManager()
    {
        Rendavio.Online.AsyncManager manager = Rendavio.Online.AsyncManager.Instance;
        if (manager.GameObject != null)
            return;
        var holder = new UnityEngine.GameObject { name = "AsyncManager" };
        UnityEngine.Object.DontDestroyOnLoad(holder);
        typeof(Rendavio.Online.AsyncManager).GetProperty("GameObject").SetValue(manager, holder);
        typeof(Rendavio.Online.AsyncManager).GetProperty("Script").SetValue(manager, manager.RegisterUpdateable(manager));
    }
}
