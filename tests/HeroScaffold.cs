using System.Reflection;
using UnityEngine;
using WelroLor;

/// <summary>Shared set-up for the tests: a hero to hang character components on, and assets built as the editor would.</summary>
static class HeroScaffold
{
    /// <summary>
    /// A hero woken through its own Awake (its character components, and the roll and revive actions shipped
    /// in Resources) in a dungeon scene with its device parameters and data manager, from a prefab with an
    /// animated model, and with the neutral affliction modifiers its Initialize sets.
    /// </summary>
    public static GamePlayer Hero(float strength = 100f, float hp = 500f)
    {
        return Hero<GamePlayer>(strength, hp);
    }

    /// <summary>The player's target marker prefab: a sprite of a blank texture.</summary>
    static GameObject TargetMarker(GameObject parent)
    {
        var marker = new GameObject("TargetMarker");
        marker.transform.SetParent(parent.transform, false);
        var sprite = new Sprite();
        Set(sprite, "m_Texture", new Texture2D(256, 256, TextureFormat.RGB24, false));
        marker.AddComponent<SpriteRenderer>().sprite = sprite;
        return marker;
    }

    /// <summary>The enemies' health bar prefab: an animated bar and its trailing second bar.</summary>
    static GameObject EnemyHealthBar(GameObject parent)
    {
        var bar = new GameObject("EnemyHealthBar");
        bar.transform.SetParent(parent.transform, false);
        bar.AddComponent<Animator>();
        var second = bar.AddComponent<ProgressBar>();
        second.m_Image = bar.AddComponent<UnityEngine.UI.Image>();
        Set(bar.AddComponent<EnemyHealthBar>(), "m_MainBar", second.m_Image);
        Set(bar.GetComponent<EnemyHealthBar>(), "m_SecondBar", second);
        return bar;
    }

    /// <summary>The same, for a hero of the given class (the player's own hero is a HumanGamePlayer).</summary>
    public static T Hero<T>(float strength = 100f, float hp = 500f) where T : GamePlayer
    {
        if (!Rendavio.SingletonMonoBehaviour<MightyDeviceParams>.IsCreated())
            new GameObject("DeviceParams").AddComponent<MightyDeviceParams>();
        if (!Rendavio.SingletonMonoBehaviour<MightyDataManager>.IsCreated())
        {
            var dataObject = new GameObject("DataManager");
            dataObject.SetActive(false);
            var dataManager = dataObject.AddComponent<MightyDataManager>();
            Set(dataManager, "m_characterPlanarShadowMaterial", new Material((Shader)null));
            Set(dataManager, "m_currentTargetPrefab", TargetMarker(dataObject));
            Set(dataManager, "m_currentDestructibleTargetPrefab", TargetMarker(dataObject));
            Set(dataManager, "m_characterAlphaMaterial", new Material((Shader)null));
            Set(dataManager, "m_enemyHealthBarPrefab", EnemyHealthBar(dataObject));
            var alert = new GameObject("EnemyAlert");
            alert.transform.SetParent(dataObject.transform, false);
            alert.AddComponent<Animation>();
            Set(dataManager, "m_enemyAlertPrefab", alert);
            var emitter = new GameObject("ProjectileEmitter");
            emitter.transform.SetParent(dataObject.transform, false);
            Set(dataManager, "m_baseProjectileEmitterPrefab", emitter.AddComponent<ProjectileEmitter>().gameObject);
            dataObject.SetActive(true);
        }
        var go = new GameObject("Hero");
        var model = new GameObject("Model");
        model.transform.SetParent(go.transform, false);
        model.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        T hero = go.AddComponent<T>();
        typeof(GameCharacter).GetMethod("ResetAfflictionDataModifiers", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hero, null);
        hero.BaseStats.STR = hero.CurrentStats.STR = strength;
        hero.BaseStats.HP = hero.CurrentStats.HP = hp;
        return hero;
    }

    /// <summary>Sets a serialized field, public or private, as the engine does when it loads an asset.</summary>
    public static T Set<T>(T target, string field, object value)
    {
        TestSetup.Set(target, field, value);
        return target;
    }

    /// <summary>Runs frames until the game clock has advanced by the given seconds, and returns the seconds it advanced.</summary>
    public static float RunFor(float seconds, System.Action eachFrame)
    {
        float start = Time.time;
        while (Time.time - start < seconds)
        {
            PlayerLoop.RunFrame();
            eachFrame();
        }
        return Time.time - start;
    }

    /// <summary>Ships an asset (its serialized fields as JSON) under a Resources folder, as the editor would.</summary>
    public static void ShipAsset(string resources, string path, string json)
    {
        string file = System.IO.Path.Combine(resources, path + ".json");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
        System.IO.File.WriteAllText(file, json);
    }

    /// <summary>Runs the load with Resources read from the given folder, then puts the shipped folder back.</summary>
    public static T LoadingFrom<T>(string resources, System.Func<T> load)
    {
        string shipped = Resources.Root;
        Resources.Root = resources;
        try { return load(); }
        finally { Resources.Root = shipped; }
    }
}
