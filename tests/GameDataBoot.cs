using System.Reflection;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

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

        Set(data, "m_fadeCanvas", canvas);
        Set(data, "m_fadeOverlay", fadeOverlay);
        Set(data, "m_experiencePerLevelCsv", Csv("ExperiencePerLevel"));
        Set(data, "m_gearVariables", Csv("GearVariables"));
        Set(data, "m_playerWeaponsData", Csv("PlayerWeaponsData"));
        Set(data, "m_gearStats", Csv("GearStats"));
        Set(data, "m_enemyStats", Csv("EnemyStats"));
        Set(data, "m_gearUpgrades", Csv("GearUpgrades"));
        Set(data, "m_gearUpgradeCostsSC", Csv("GearUpgradeCostsSC"));
        Set(data, "m_gearRankUpRecipes", Csv("GearRankUpRecipes"));
        Set(data, "m_gearConversionToFuse", Csv("GearFusePointsConversion"));
        Set(data, "m_gearFuseCosts", Csv("GearFuseCosts"));
        Set(data, "m_gearFuseRequirements", Csv("GearFuseRequirements"));

        root.SetActive(true);
        return SingletonMonoBehaviour<MightyGlobalData>.Instance;
    }

    static TextAsset Csv(string name)
    {
        var asset = Resources.Load<TextAsset>("Data/CSV/" + name);
        Assert.NotNull(asset);
        return asset;
    }

    static void Set(object target, string field, object value)
    {
        FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        Assert.NotNull(info);
        info.SetValue(target, value);
    }
}

[CollectionDefinition("GameData", DisableParallelization = true)]
public class GameDataCollection { }
