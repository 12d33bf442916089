using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;
using static Example.BootScene;
using static MenuScene;

/// <summary>
/// The engine's part of loading the Loading scene and the story dungeon's game scene: the Loading
/// scene's root that goes on to the dungeon, and the game scene's root (the game with its level, 3C,
/// HUD, game system and post-process), its data manager, visual effects and device parameters, with
/// the serialized references the scene file sets. Placeholder prefabs stand for the scene's art; the
/// weapons' attacks are the action assets shipped in Resources.
/// </summary>
static class GameScene
{
    /// <summary>Builds the Loading scene's root and the game scene's root each time the game loads them, until Stop.</summary>
    public static void BuildWhenLoaded()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>Builds them no more, so the Loading scene of a later start stays as other tests know it.</summary>
    public static void Stop()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex == (int)ScenesIndex.Loading)
            Root(scene, "Loading").AddComponent<MightyLoadSceneData>();
        else if (scene.buildIndex == (int)ScenesIndex.Game_Story)
            Build(scene);
    }

    static GameObject Root(Scene scene, string name)
    {
        var go = new GameObject(name);
        SceneManager.MoveGameObjectToScene(go, scene);
        return go;
    }

    static Material Material(string name)
    {
        return new Material((Shader)null) { name = name };
    }

    /// <summary>A weapon type's attacks: its basic attack shipped in Resources.</summary>
    static List<MightyActionData> Attacks(string name)
    {
        return new List<MightyActionData> { Resources.Load<MightyActionData>("Data/Actions/" + name) };
    }

    /// <summary>The data manager: materials, the weapons' attacks, the gameplay element prefabs and the game audio.</summary>
    static void DataManager(Scene scene, GameObject assets)
    {
        GameObject root = Root(scene, "DataManager");
        root.SetActive(false);
        var data = root.AddComponent<MightyDataManager>();
        foreach (string material in new[] { "m_characterMaterial", "m_characterPlanarShadowMaterial", "m_characterAlphaMaterial",
            "m_environmentMaterial", "m_environmentFireholeMaterial", "m_environmentCasterMaterial", "m_environmentCasterFireholeMaterial",
            "m_environmentVfxMaterial", "m_planarShadowMaterial", "m_blobShadowMaterial", "m_vignettingMaterial" })
            Set(data, material, Material(material.Substring(2)));
        Set(data, "m_twoHandSwordActions", Attacks("TwoHandsHammer_Atk_1"));
        Set(data, "m_oneHandSwordActions", Attacks("OneHandsSlash_Atk_1"));
        Set(data, "m_oneHandAxeActions", Attacks("OneHandsSlash_Atk_1"));
        Set(data, "m_oneHandHammerActions", Attacks("OneHandsSlash_Atk_1"));
        Set(data, "m_oneHandSpearActions", Attacks("OneHandThrust_Atk_1"));
        Set(data, "m_oneHandWandActions", Attacks("OneHandCast_Atk_1"));
        Set(data, "m_oneHandStaffActions", Attacks("OneHandCast_Atk_1"));
        Set(data, "m_directionalLight", Part<Light>(root, "DirectionalLight"));
        Set(data, "m_spawnerPrefab", Prefab(assets, "Spawner", typeof(MightySpawner)));
        Set(data, "m_gameEventTriggerPrefab", Prefab(assets, "GameEventTrigger", typeof(BoxCollider), typeof(GameEventTrigger)));
        Set(data, "m_blobShadowPrefab", Prefab(assets, "BlobShadow", typeof(MeshRenderer), typeof(BlobShadow)));
        GameObject healthBar = Prefab(assets, "EnemyHealthBar", typeof(Animator), typeof(EnemyHealthBar));
        healthBar.GetComponent<Animator>().runtimeAnimatorController = Controller(new[] { "Hidden", "FadeIn", "FadeOut", "ResetState" });
        Set(healthBar.GetComponent<EnemyHealthBar>(), "m_MainBar", Ui<Image>(healthBar, "MainBar"));
        Set(healthBar.GetComponent<EnemyHealthBar>(), "m_SecondBar", Bar(healthBar, "SecondBar"));
        Set(data, "m_enemyHealthBarPrefab", healthBar);
        GameObject alert = Prefab(assets, "EnemyAlert");
        Part<Animation>(alert, "Exclamation");
        Set(data, "m_enemyAlertPrefab", alert);
        Set(data, "m_currentTargetPrefab", TargetMarker(assets));
        Set(data, "m_currentDestructibleTargetPrefab", TargetMarker(assets));
        Set(data, "m_baseProjectileEmitterPrefab", Prefab(assets, "ProjectileEmitter", typeof(ProjectileEmitter)));
        GameObject gameAudio = Prefab(assets, "GameAudio", typeof(GameAudio));
        Set(gameAudio.GetComponent<GameAudio>(), "m_soundPlayerSingle", SoundPlayerPrefab<SoundPlayerSingle>(assets));
        Set(gameAudio.GetComponent<GameAudio>(), "m_soundPlayerRandom", SoundPlayerPrefab<SoundPlayerRandom>(assets));
        Set(gameAudio.GetComponent<GameAudio>(), "m_BossMusic", Sound("BossMusic"));
        Set(gameAudio.GetComponent<GameAudio>(), "m_DungeonCompleteMusic", Sound("DungeonCompleteMusic"));
        foreach (string sound in new[] { "m_PlayerDeath", "m_DefaultDeath", "m_DefaultSpawn", "m_DefaultAlert", "m_TeleportEntrance", "m_TeleportExit", "m_RoomBlockerOpen", "m_RoomBlockerClose" })
            Set(gameAudio.GetComponent<GameAudio>(), sound, Sound(sound.Substring(2)));
        var equalizer = new GameAudioEqualizerComponent();
        Set(equalizer, "m_EqualizerPlayerLife", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        Set(gameAudio.GetComponent<GameAudio>(), "m_GameAudioEqualizerComponent", equalizer);
        Set(data, "m_gameAudioPrefab", gameAudio);
        root.SetActive(true);
    }

    /// <summary>A progress bar filling its image.</summary>
    static ProgressBar Bar(GameObject parent, string name)
    {
        var bar = Ui<ProgressBar>(parent, name);
        bar.m_Image = bar.gameObject.AddComponent<Image>();
        return bar;
    }

    /// <summary>The target marker: a sprite of a blank texture.</summary>
    static GameObject TargetMarker(GameObject assets)
    {
        GameObject marker = Child(assets, "TargetMarker");
        var sprite = (Sprite)Activator.CreateInstance(typeof(Sprite), true);
        Set(sprite, "m_Texture", new Texture2D(256, 256, TextureFormat.RGB24, false));
        marker.AddComponent<SpriteRenderer>().sprite = sprite;
        return marker;
    }

    /// <summary>The level: its floor and the containers of its spawners, event triggers and landmarks.</summary>
    static void Level(GameObject game)
    {
        GameObject levelObject = Child(game, "CurrentLevel");
        var level = levelObject.AddComponent<MightyLevel>();
        Child(levelObject, "Floor").AddComponent<MightyFloor>();
        Set(level, "m_spawnersContainer", Child(levelObject, "Spawners"));
        Set(level, "m_gameEventTriggersContainer", Child(levelObject, "GameEventTriggers"));
        Set(level, "m_landmarksContainer", Child(levelObject, "Landmarks"));
    }

    /// <summary>
    /// The player's hero: a character with an animated skeleton (its hand bone for the weapon) and a
    /// skinned mesh for each armour slot, as the menu's hero.
    /// </summary>
    static GameObject HeroPrefab(GameObject assets)
    {
        GameObject hero = Prefab(assets, "Player", typeof(CharacterController));
        GameObject model = Child(hero, "Model");
        model.AddComponent<Animator>().runtimeAnimatorController = HeroAnimator();
        Child(Child(model, "Bip001"), "Bip001 Prop1");
        foreach (GearSlot slot in new[] { GearSlot.Helmet, GearSlot.Shoulder, GearSlot.Chest, GearSlot.Gauntlets, GearSlot.Pants, GearSlot.Boots })
            Part<SkinnedMeshRenderer>(hero, slot.ToString());
        return hero;
    }

    /// <summary>
    /// The hero's animations: it spawns, acts, rolls, dies and revives, each state telling the hero when it
    /// has played (and an action or roll how far along it is).
    /// </summary>
    static RuntimeAnimatorController HeroAnimator()
    {
        var controller = new RuntimeAnimatorController();
        controller.states.Add(new RuntimeAnimatorController.State { name = "Idle" });
        foreach ((string state, string trigger) in new[] { ("Spawn", "Spawn"), ("Action", null), ("Roll", "Roll"), ("Death", "Die"), ("Revive", "Revive") })
        {
            var animation = new RuntimeAnimatorController.State { name = state };
            if (state == "Action" || state == "Roll")
                animation.behaviours.Add(StateBehaviour<SetNormalizedTime>(state));
            animation.behaviours.Add(StateBehaviour<StateCompleteNotifier>(state));
            controller.states.Add(animation);
            if (trigger != null)
                controller.transitions.Add(new RuntimeAnimatorController.Transition { to = state, trigger = trigger });
        }
        return controller;
    }

    static T StateBehaviour<T>(string state) where T : StateMachineBehaviour
    {
        var behaviour = ScriptableObject.CreateInstance<T>();
        Set(behaviour, "m_stateName", state);
        return behaviour;
    }

    /// <summary>A pool of the scene, named after its prefab.</summary>
    static Rendavio.MightyPoolData Pool(GameObject prefab)
    {
        var pool = new Rendavio.MightyPoolData();
        Set(pool, "m_prefab", prefab);
        Set(pool, "m_poolName", prefab.name);
        return pool;
    }

    /// <summary>The 3C: the entities (hero, pet, pools, behaviour trees) and the dungeon camera.</summary>
    static void ThreeC(GameObject game, GameObject assets)
    {
        GameObject threeC = Child(game, "3C");
        threeC.AddComponent<Mighty3CManager>();

        GameObject entitiesObject = Child(threeC, "Entities");
        entitiesObject.AddComponent<BehaviorManager>();
        var entities = entitiesObject.AddComponent<WelroLorEntitiesManager>();
        // The pools the scene sets up: the damage texts popping over the characters and the zones actions hit in.
        GameObject damageText = Prefab(assets, "PoppingText", typeof(RectTransform), typeof(Text), typeof(PopingText));
        foreach (string curve in new[] { "m_scaleCurve", "m_velocityCurve", "m_alphaCurve" })
            Set(damageText.GetComponent<PopingText>(), curve, AnimationCurve.Linear(0f, 1f, 1f, 0f));
        var pools = new WelroLorPoolManager();
        Set(pools, "m_poolsData", new List<Rendavio.MightyPoolData>
        {
            Pool(damageText), Pool(Prefab(assets, "ZoneEffectCone", typeof(ZoneEffectCone))), Pool(Prefab(assets, "ZoneEffectCircle", typeof(ZoneEffectCircle))),
        });
        Set(entities, "m_poolManager", pools);
        Set(entities, "m_playerPrefab", HeroPrefab(assets));
        Set(entities, "m_playerAnimator", HeroAnimator());
        entities.m_gamePlayerCommonAfflictionLiabilities = new AfflictionLiabilitiesComponent();

        GameObject cameraObject = Child(threeC, "DungeonCamera");
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        var camera = cameraObject.AddComponent<MightyCameraManager>();
        Set(camera, "m_basicIntroParameters", new BossIntroCamera.BasicBossIntroParam());
        var epicIntro = Prefab(assets, "EpicIntro", typeof(Animator), typeof(BossIntroEpicHolder));
        Child(epicIntro, BossIntroEpicCamera.c_cameraBoneName);
        Set(camera, "m_epicIntroPrefab", epicIntro);
        cameraObject.AddComponent<GameAudioReverbComponent>();
    }

    /// <summary>The HUD: the in-game UI with its screens, thumb and game canvas.</summary>
    static void Hud(GameObject game, GameObject assets)
    {
        GameObject uiObject = Child(game, "UI");
        uiObject.AddComponent<Canvas>();
        uiObject.AddComponent<Animator>().runtimeAnimatorController = Controller(new[] { "Default", "Game", "Pause", "Revive", "FloorIntro", "Victory", "Confirm" });
        var ui = uiObject.AddComponent<MightyUIManager>();
        ui.m_gamePauseButton = Ui<Button>(uiObject, "Pause");
        Set(ui, "m_screenSizeCanvas", Part<Canvas>(uiObject, "ScreenSizeCanvas"));
        Set(ui, "m_inWorldUICanvas", Part<Canvas>(uiObject, "InWorldCanvas"));

        GameObject inGame = Child(uiObject, "InGameUI");
        inGame.AddComponent<InGameUI>();
        GameObject thumb = Child(inGame, "Thumb");
        var thumbHandler = thumb.AddComponent<ThumbHandler>();
        Set(thumbHandler, "m_RetractCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        Set(thumbHandler, "m_bounceCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        GameObject indicator = Ui<RectTransform>(thumb, "ThumbIndicator").gameObject;
        Ui<Image>(indicator, "LeftThumb");
        Ui<Image>(indicator, "RightThumb");

        GameObject canvasObject = Child(inGame, "GameCanvas");
        var canvas = canvasObject.AddComponent<GameCanvas>();
        Set(canvas, "m_SkillButtonGroupPrefab", SkillButtons(assets));
        Set(canvas, "m_skillButtonGroupBaseTransform", Ui<RectTransform>(canvasObject, "Skills").transform);
        var health = Part<Animator>(canvasObject, "HealthBar").gameObject.AddComponent<HealthBar>();
        health.m_MainBar = Bar(health.gameObject, "MainBar");
        health.m_SecondaryBar = Bar(health.gameObject, "SecondaryBar");
        Set(canvas, "m_PlayerHealthBar", health);
        var coins = Part<Animator>(canvasObject, "Coins").gameObject.AddComponent<CurrencyCounter>();
        coins.m_Label = Ui<Text>(coins.gameObject, "Label");
        Set(canvas, "m_CurrencyCounter", coins);
        var dps = Part<DpsCounter>(canvasObject, "Dps");
        dps.m_Label = Ui<Text>(dps.gameObject, "Label");
        Set(canvas, "m_DpsCounter", dps);
        GameObject tracker = Prefab(assets, "AlterationTracker", typeof(RectTransform), typeof(Image), typeof(AlterationTracker));
        Set(tracker.GetComponent<AlterationTracker>(), "m_AlterationIconMask", Ui<Image>(tracker, "Mask"));
        Set(tracker.GetComponent<AlterationTracker>(), "m_AlterationStack", Ui<Text>(tracker, "Stack"));
        GameObject alterations = Child(canvasObject, "Alterations");
        alterations.SetActive(false);
        Set(alterations.AddComponent<AlterationCoordinator>(), "m_AlterationTrackerPrefab", tracker);
        alterations.SetActive(true);
        Set(canvas, "m_AfflictionCoordinator", alterations.GetComponent<AlterationCoordinator>());
        GameObject buffIcon = Prefab(assets, "BuffIcon", typeof(RectTransform), typeof(BuffIconUI));
        Set(buffIcon.GetComponent<BuffIconUI>(), "m_AlterationIcon", Ui<Image>(buffIcon, "Icon"));
        Set(buffIcon.GetComponent<BuffIconUI>(), "m_AlterationIconMask", Ui<Image>(buffIcon, "Mask"));
        var buffIcons = Part<BuffIconsManager>(canvasObject, "BuffIcons");
        Set(buffIcons, "m_buffIconPrefab", buffIcon);
        Set(buffIcons, "m_buffIconsLayout", Ui<RectTransform>(buffIcons.gameObject, "Layout"));
        Set(canvas, "m_buffIconsManager", buffIcons);
    }

    /// <summary>The skill buttons: one a skill slot, each a button emitting its commands, with its icons and highlight.</summary>
    static GameObject SkillButtons(GameObject assets)
    {
        GameObject button = Ui<Button>(assets, "SkillButton").gameObject;
        button.AddComponent<CommandsEmitter>();
        button.AddComponent<Animator>();
        var skillButton = button.AddComponent<SkillButton>();
        var icons = new Image[4];
        for (int i = 0; i < icons.Length; i++)
            icons[i] = Ui<Image>(button, "Icon" + i);
        Set(skillButton, "m_skillIconContainers", icons);
        Set(skillButton, "m_highlightImage", Ui<Image>(button, "Highlight"));
        skillButton.m_AnimatorAsset = Controller(new[] { "Ready", "OnCooldown", "OnReady", "OnQuickReady", "OnHide" });
        skillButton.m_MainBar = Bar(button, "MainBar");
        skillButton.m_SecondaryBar = Bar(button, "SecondaryBar");

        GameObject group = Prefab(assets, "SkillButtonGroup", typeof(RectTransform), typeof(SkillButtonGroup));
        var areas = new RectTransform[3];
        for (int i = 0; i < areas.Length; i++)
            areas[i] = Ui<RectTransform>(group, "Area" + i);
        Set(group.GetComponent<SkillButtonGroup>(), "m_skillButtonPrefab", button);
        Set(group.GetComponent<SkillButtonGroup>(), "m_skillButtonAreas", areas);
        return group;
    }

    /// <summary>A drop on the ground: its mesh that turns, the root its effects go under, and its fall.</summary>
    static GameObject CollectibleDrop(GameObject assets)
    {
        GameObject drop = Prefab(assets, "CollectibleDrop");
        var fall = drop.AddComponent<Animation>();
        fall.AddClip(new AnimationClip(), "CollectibleDroping");
        var collectible = drop.AddComponent<CollectibleDrop>();
        GameObject mesh = Child(drop, "Mesh");
        mesh.AddComponent<MeshFilter>();
        mesh.AddComponent<MeshRenderer>();
        mesh.AddComponent<Animation>();
        Set(collectible, "m_mesh", mesh);
        Set(collectible, "m_contentsRoot", Child(drop, "Contents").transform);
        return drop;
    }

    /// <summary>The game system: drops, objectives and the dungeon's reward source.</summary>
    static void GameSystem(GameObject game, GameObject assets)
    {
        var system = Part<MightyStoryGameSystem>(game, "GameSystem");
        Set(system, "m_objectivesManager", new StoryObjectiveManager());
        // The drops go out on the dungeon's one floor, at least a pile of coins to each enemy.
        var distributor = new DropDistributor();
        Set(distributor, "m_dropsWeightByFloor", new[] { 1f });
        var distribution = TestSetup.Get<DistributionData>(distributor, "m_distributionData");
        distribution.Enemy.CurrencyDrop.MinCoinsDrop = 1;
        Set(distributor, "m_distributionData", distribution);
        var drops = new StoryDropManager();
        Set(drops, "m_dropDistributor", distributor);
        // A drop waits on the ground a second, longer the farther it fell from the hero, before it flies to the pet.
        Set(drops, "m_autoCollectDurationPerDistance", AnimationCurve.Linear(0f, 1f, 20f, 3f));
        Set(system, "m_dropManager", drops);
        Set(system, "m_collectibleDropBasePrefab", CollectibleDrop(assets));
        // The drops' look: a blank mesh, idle and collect effects and sounds for each rarity.
        Type owner = typeof(MightyStoryGameSystem);
        object Rarities(string bundle, Func<string, object> each) =>
            Nested(owner, bundle, ("Common", each("Common")), ("Uncommon", each("Uncommon")), ("Rare", each("Rare")));
        object Meshes(string drop) => Rarities("DropRarityMeshBundle", rarity => new Mesh { name = drop + rarity });
        Set(system, "m_dropRepresentationSettings", Nested(owner, "DropRepresentationSettings",
            ("GearMeshList", Meshes("Gear")), ("MaterialMeshList", Meshes("Material")), ("CoinsMeshList", Meshes("Coins")),
            ("VFX", Rarities("DropRarityVFXListBundle", rarity => Nested(owner, "DropVFXList",
                ("m_idleVFX", Prefab(assets, "IdleVfx" + rarity)), ("m_collectVFX", Prefab(assets, "CollectVfx" + rarity))))),
            ("SFX", Rarities("DropRaritySFXListBundle", rarity => Nested(owner, "DropSFXList",
                ("m_idleSFX", Sound("Idle" + rarity)), ("m_collectSFX", Sound("Collect" + rarity))))),
            ("m_overloads", Array.CreateInstance(owner.GetNestedType("DropRepresentationOverload", System.Reflection.BindingFlags.NonPublic), 0))));
        Set(system, "m_rewardSource", MightyAssetDatabase.GetAsset("RewardSource_Dungeon", MightyAssetDatabase.c_objectResourcePath));
    }

    static void PostProcess(GameObject game)
    {
        var postProcess = Part<MightyPostProcessManager>(game, "PostProcess");
        var vignetting = Part<Vignetting>(postProcess.gameObject, "Vignetting");
        Set(vignetting, "m_vignettingMaterial", Material("Vignetting"));
        postProcess.m_vignetting = vignetting;
    }

    /// <summary>The scene's visual effects: the floor teleporters and the hero's teleport.</summary>
    static void Vfx(Scene scene, GameObject assets)
    {
        GameObject root = Root(scene, "InGameVFX");
        root.SetActive(false);
        var vfx = root.AddComponent<InGameVFX>();
        foreach (string effect in new[] { "m_teleporterIn", "m_teleporterOut", "m_heroTeleportIn", "m_heroTeleportOut" })
            Set(vfx, effect, Prefab(assets, effect.Substring(2), typeof(ComposedVfx)));
        root.SetActive(true);
    }

    static void Build(Scene scene)
    {
        GameObject assets = Root(scene, "(game assets)");
        assets.SetActive(false);

        DeviceParams(scene);
        DataManager(scene, assets);
        Vfx(scene, assets);

        GameObject root = Root(scene, "Game_Story");
        root.SetActive(false);
        Set(root.AddComponent<MightyBaseGame>(), "m_gameMode", GameModes.Story);
        Level(root);
        ThreeC(root, assets);
        Hud(root, assets);
        GameSystem(root, assets);
        PostProcess(root);
        root.SetActive(true);
    }
}
