using System;
using System.IO;
using Xunit;

// The engine stand-in keeps its objects and clocks in static state, as the engine does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    /// <summary>A fresh player: no objects, clocks at zero, and an empty data folder for saves and prefs.</summary>
    public static string FreshPlayer()
    {
        UnityEngine.PlayerLoop.Reset();
        string data = Path.Combine(Path.GetTempPath(), "welrolor-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        return data;
    }
}
