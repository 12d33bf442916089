using System.Reflection;
using UnityEngine;
using WelroLor;

/// <summary>Shared set-up for the WelroLor A-F tests: a hero to hang character components on, and assets built as the editor would.</summary>
static class WelroLorAFScaffold
{
    /// <summary>
    /// A hero on an inactive object, as in a pooled prefab, with the plain character components its Awake builds
    /// (buffs, shields, action alterations, afflictions, movement, and the targetable that effects reach it
    /// through) and the neutral affliction modifiers its Initialize sets. Its visuals need scene assets and are
    /// left out, so buffs and shields used on it are silent and without VFX.
    /// </summary>
    public static GamePlayer Hero(float strength = 100f, float hp = 500f)
    {
        var go = new GameObject("Hero");
        go.SetActive(false);
        GamePlayer hero = go.AddComponent<GamePlayer>();
        Set(hero, "m_buffComponent", new CharacterBuffComponent(hero));
        Set(hero, "m_shieldComponent", new CharacterShieldComponent(hero));
        Set(hero, "m_actionAlterationComponent", new CharacterActionAlterationComponent(hero));
        Set(hero, "m_afflictionComponent", new CharacterAfflictionComponent(hero));
        Set(hero, "m_movementComponent", new CharacterMovementComponent(hero));
        Set(hero, "m_targetComponent", new CharacterTargetComponent(hero));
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
