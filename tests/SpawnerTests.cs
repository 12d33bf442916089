/*
 * Exercises SpawnerInfo, which holds spawn waves, each a list of factories that name a prefab or
 * an environment alias with an amount. The tests build prefabs carrying a GameplayElement type.
 * They then check the spawner's label and type, its per-type element and drop-source counts,
 * pooled spawning from a wave, the story objective that counts enemies left, and in-place editing
 * of waves and factories. EntitiesBoot.Start runs before any spawning or game setup.
 */
using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class SpawnerTests
{
    static GameObject Prefab(string name, GameplayElementType type)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<GameplayElement>().ElementType = type;
        prefab.AddComponent<MightySpawner>();
        return prefab;
    }

    [Fact]
    public void ASpawnerCountsItsElementsAndDropSourcesAndSpawnsThemFromThePool()
    {
        TestSetup.FreshPlayer();
        EntitiesBoot.Start();
        GameObject chest = Prefab("Chest", GameplayElementType.Chest);
        GameObject enemy = Prefab("Goblin", GameplayElementType.Enemy);
        var spawner = ScriptableObject.CreateInstance<SpawnerInfo>();

        spawner.AddWave(chest, 2);
        // AddWave returns the new wave's index, which is then used to add a second factory to that
        // same wave.
        int second = spawner.AddWave(EnvironmentAliases.Destructible, 1);
        spawner.GetWave(second).AddFactory(enemy, 3);

        // The label and type come from the first factory of the first wave, the chest.
        Assert.Equal("Chest", spawner.FindSpawnerLabel());
        Assert.Equal(GameplayElementType.Chest, spawner.FindSpawnerType());
        // Each type is seeded at zero and ComputeGameElementCount fills the given dictionary: 2
        // chests, 1 destructible and 3 goblins across both waves.
        var counts = new Dictionary<GameplayElementType, uint>
        {
            { GameplayElementType.Enemy, 0 }, { GameplayElementType.Destructible, 0 }, { GameplayElementType.Chest, 0 }, { GameplayElementType.Mimic, 0 },
        };
        spawner.ComputeGameElementCount(counts);
        Assert.Equal(2u, counts[GameplayElementType.Chest]);
        Assert.Equal(1u, counts[GameplayElementType.Destructible]);
        Assert.Equal(3u, counts[GameplayElementType.Enemy]);

        var sources = new DropSourceCount();
        sources.Initialize();
        // The destructible is counted as an element above but gives no drop source, while chests
        // and goblins keep their amounts of 2 and 3.
        spawner.IncreaseDropSourceCount(ref sources, 1, null);
        Assert.Equal(2, sources.GetSourceCount(GameplayElementType.Chest, 1));
        Assert.Equal(3, sources.GetSourceCount(GameplayElementType.Enemy));
        Assert.Equal(0, sources.GetSourceCount(GameplayElementType.Destructible));

        SpawnerWaveInfo wave = spawner.GetWave(second);
        // Pools are prepared before SpawnObject draws from them, and the spawned object is a copy
        // of the goblin prefab, not the prefab itself.
        wave.PreparePools(null);
        ITrackedObject spawned = wave.SpawnObject(null, null, 1);
        Assert.NotNull(spawned);
        Assert.Equal(GameplayElementType.Enemy, spawned.GetLinkedTransform().GetComponent<GameplayElement>().ElementType);
        Assert.NotSame(enemy, spawned.GetLinkedTransform().gameObject);
        // The wave's first factory uses the destructible alias and gives no prefab here.
        Assert.Null(wave.GetPrefab(0, null));
    }

    [Fact]
    public void KillingEveryEnemyAFactorySpawnsMeetsTheKillEveryEnemyObjective()
    {
        TestSetup.FreshPlayer();
        MightyGlobalData globalData = GameDataBoot.GlobalData;
        TestSetup.Set(globalData, "m_progressionMonitor", new ProgressionMonitor());
        EntitiesBoot.Start();
        var spawner = ScriptableObject.CreateInstance<SpawnerInfo>();
        spawner.AddWave(Prefab("Goblin", GameplayElementType.Enemy), 2);
        var dungeon = ScriptableObject.CreateInstance<DungeonInfo>();
        // The dungeon's only spawner holds two goblins, so it takes both deaths below to bring
        // EnemiesNotKilled to 0.
        dungeon.SpawnersNEW.AddSpawner(0, 0, spawner);
        var killEveryEnemy = ScriptableObject.CreateInstance<StoryObjective>();
        killEveryEnemy.m_conditionFactories.Add(new ConditionFactory
        {
            m_condition = ConditionFactory.StoryCondition.ValueChecker,
            m_trackedValueType = StoryTrackedValueType.EnemiesNotKilled,
            m_comparator = StoryComparator.Equal,
            m_targetValue = 0,
        });

        // The dungeon scene: the game with its level and game system as children, set before they wake.
        var root = new GameObject("Game");
        root.SetActive(false);
        var level = new GameObject("Level").AddComponent<EmptyMightyLevel>();
        level.transform.SetParent(root.transform, false);
        level.Dungeon = dungeon;
        TestSetup.Set(level, "m_questId", "Castle_01_Quest_01");
        TestSetup.Set(level, "m_levelObjectives", new List<StoryObjective> { killEveryEnemy });
        TestSetup.Set(level, "m_objectiveRewards", new[] { new SerializedDrop { ID = "SC", Amount = 10 } });
        var system = new GameObject("GameSystem").AddComponent<MightyStoryGameSystem>();
        system.transform.SetParent(root.transform, false);
        TestSetup.Set(system, "m_objectivesManager", new StoryObjectiveManager());
        var game = root.AddComponent<MightyBaseGame>();
        root.SetActive(true);

        // The new StoryModeLogic is not kept; the test relies only on what its constructor does
        // with the game.
        new StoryModeLogic(game);
        var goblin = ScriptableObject.CreateInstance<EnemyData>();
        // After one death one goblin is left, so objective 0 is still open.
        system.GameEvent.OnEnemyDeath(goblin, false);
        Assert.False(system.ObjectiveManager.IsObjectiveCompleted(0));
        system.GameEvent.OnEnemyDeath(goblin, false);
        Assert.True(system.ObjectiveManager.IsObjectiveCompleted(0));
    }

    [Fact]
    public void WavesAndFactoriesAreEditedInPlaceAndLabelsFollowTheFirstFactory()
    {
        TestSetup.FreshPlayer();
        var spawner = ScriptableObject.CreateInstance<SpawnerInfo>();
        // With no waves the label is the empty text and the type is GameplayElementType.Count.
        Assert.Equal("Empty spawner", spawner.FindSpawnerLabel());
        Assert.Equal(GameplayElementType.Count, spawner.FindSpawnerType());

        int first = spawner.AddWave(EnvironmentAliases.Destructible, 2);
        Assert.Equal(0, first);
        Assert.True(spawner.GetWaveOpen(first));
        // The alias factory is labelled from its preset element, and setting preset 7 changes the
        // label.
        Assert.Equal("Large destructible", spawner.FindSpawnerLabel());
        Assert.Equal(GameplayElementType.Destructible, spawner.FindSpawnerType());
        spawner.SetWaveFactoryElement(0, 0, EnvironmentAliases.Destructible, 7);
        Assert.Equal("Destructible", spawner.FindSpawnerLabel());

        spawner.AddWaveFactory(0, -1);
        // DuplicateWave returns 1 and leaves two waves, with only the wave at index 1 open.
        int original = spawner.DuplicateWave(0);
        Assert.Equal(1, original);
        Assert.Equal(2, spawner.GetWaveCount());
        Assert.False(spawner.GetWaveOpen(0));
        Assert.True(spawner.GetWaveOpen(1));
        Assert.Equal(2, spawner.GetWaveFactoryCount(0));

        // Removing a factory from wave 0 leaves wave 1 with two, so the waves do not share a
        // factory list.
        spawner.RemoveWaveFactory(0, 0);
        Assert.Equal(1, spawner.GetWaveFactoryCount(0));
        Assert.Equal(2, spawner.GetWaveFactoryCount(1));
        spawner.RemoveWave(0);
        Assert.Equal(1, spawner.GetWaveCount());
        // The remaining wave still has preset element 7 in its first factory.
        Assert.Equal(7, spawner.GetWaveFactoryElement(0, 0).PresetElementIndex);
    }
}
