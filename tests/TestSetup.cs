using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BehaviorDesigner.Runtime;
using Rendavio;
using UnityEngine;
using WelroLor;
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
    /// process (in the engine a process is one play): drop the tasks an earlier play left pending (their
    /// updates would reach objects that are gone) and give it a new object, as its constructor does.
    /// </summary>
    static void ReviveAsyncManager()
    {
        Rendavio.Online.AsyncManager manager = Rendavio.Online.AsyncManager.Instance;
        foreach (int task in new List<int>(Get<Dictionary<int, Rendavio.Online.Async>>(manager, "m_tasks").Keys))
            manager.Unregister(task);
        if (manager.GameObject != null)
            return;
        var holder = new UnityEngine.GameObject { name = "AsyncManager" };
        UnityEngine.Object.DontDestroyOnLoad(holder);
        typeof(Rendavio.Online.AsyncManager).GetProperty("GameObject").SetValue(manager, holder);
        typeof(Rendavio.Online.AsyncManager).GetProperty("Script").SetValue(manager, manager.RegisterUpdateable(manager));
    }

    /// <summary>A field the scene or the asset sets on the object (the engine's part), declared on its type or a base.</summary>
    public static void Set(object target, string field, object value)
    {
        Example.BootScene.Set(target, field, value);
    }

    public static T Get<T>(object target, string field)
    {
        return (T)Field(target, field).GetValue(target);
    }

    static FieldInfo Field(object target, string field)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info != null)
                return info;
        }
        Assert.Fail(target.GetType().Name + " has no field " + field);
        return null;
    }
}

/// <summary>
/// Builds the boot scene's global data once, as the engine would: MightyGlobalData on an inactive
/// object, its serialized fields (fade canvas and overlay, the CSV tables shipped in Resources)
/// set, then the object activated so Awake runs.
/// </summary>
public static class GameDataBoot
{
    static MightyGlobalData s_globalData;

    public static MightyGlobalData GlobalData
    {
        get
        {
            if (s_globalData == null)
                s_globalData = Boot();
            return s_globalData;
        }
    }

    static MightyGlobalData Boot()
    {
        var root = new GameObject("MightyGlobalData");
        root.SetActive(false);
        var canvas = root.AddComponent<Canvas>();
        var fadeOverlay = root.AddComponent<FadeOverlay>();
        var data = root.AddComponent<MightyGlobalData>();

        TestSetup.Set(data, "m_fadeCanvas", canvas);
        TestSetup.Set(data, "m_fadeOverlay", fadeOverlay);
        Example.BootScene.SetTables(data);

        root.SetActive(true);
        return SingletonMonoBehaviour<MightyGlobalData>.Instance;
    }

    /// <summary>The profile with its saves and the progression monitor the global data's save start owns, and the default stash.</summary>
    public static MightyPlayerProfile ProfileWithSaves()
    {
        MightyGlobalData data = GlobalData;
        new GameObject("SaveManager").AddComponent<SaveManager>();
        TestSetup.Set(data, "m_progressionMonitor", new ProgressionMonitor());
        data.PlayerProfile.SetupDefaultStash();
        return data.PlayerProfile;
    }

    /// <summary>The default profile of the boot scene, on its holder object.</summary>
    public static void SetDefaultProfile(MightyPlayerProfile defaults)
    {
        var holder = new GameObject("DefaultProfile").AddComponent<DefaultPlayerProfileHolder>();
        TestSetup.Set(holder, "DefaultPlayerProfile", defaults);
        TestSetup.Set(GlobalData, "m_defaultProfileData", holder.gameObject);
    }
}

[CollectionDefinition("GameData", DisableParallelization = true)]
public class GameDataCollection { }

/// <summary>
/// The dungeon scene's entity root as the engine builds it: WelroLorEntitiesManager beside its
/// BehaviorManager, with its serialized pool manager (and the pools it lists, named after their prefabs) set
/// before Awake runs.
/// </summary>
static class EntitiesBoot
{
    public static WelroLorEntitiesManager Start(params GameObject[] pooled)
    {
        var root = new GameObject("Entities");
        root.SetActive(false);
        root.AddComponent<BehaviorManager>();
        var entities = root.AddComponent<WelroLorEntitiesManager>();
        var pools = new List<MightyPoolData>();
        foreach (GameObject prefab in pooled)
        {
            var pool = new MightyPoolData();
            TestSetup.Set(pool, "m_prefab", prefab);
            TestSetup.Set(pool, "m_poolName", prefab.name);
            pools.Add(pool);
        }
        var poolManager = new WelroLorPoolManager();
        TestSetup.Set(poolManager, "m_poolsData", pools);
        TestSetup.Set(entities, "m_poolManager", poolManager);
        root.SetActive(true);
        return entities;
    }
}
