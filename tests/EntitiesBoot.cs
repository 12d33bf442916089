using System.Reflection;
using BehaviorDesigner.Runtime;
using UnityEngine;
using WelroLor;

/// <summary>
/// The dungeon scene's entity root as the engine builds it: WelroLorEntitiesManager beside its
/// BehaviorManager, with its serialized pool manager set before Awake runs.
/// </summary>
static class EntitiesBoot
{
    public static WelroLorEntitiesManager Start()
    {
        var root = new GameObject("Entities");
        root.SetActive(false);
        root.AddComponent<BehaviorManager>();
        var entities = root.AddComponent<WelroLorEntitiesManager>();
        typeof(WelroLorEntitiesManager).GetField("m_poolManager", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(entities, new WelroLorPoolManager());
        root.SetActive(true);
        return entities;
    }
}
