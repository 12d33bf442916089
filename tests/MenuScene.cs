using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;
using static Example.BootScene;

/// <summary>
/// The engine's part of loading the Menu scene: its root with the menu system and the parts it wakes
/// and starts with, up to the hero's equipment (whose gear visuals are data of their own), with the
/// serialized references the scene file sets. Placeholder prefabs stand for the scene's prefabs; the
/// story castles are the shipped castle assets.
/// </summary>
static class MenuScene
{
    /// <summary>Builds the Menu scene's root each time the game loads that scene.</summary>
    public static void BuildWhenLoaded()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex == (int)ScenesIndex.Menu)
            Build(scene);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static T Part<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    static GameObject Prefab(GameObject assets, string name, params Type[] components)
    {
        GameObject go = Child(assets, name);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>A briefing's visual: its texts, buttons and objective stars.</summary>
    static void Briefing(GameObject briefing)
    {
        MenuQuestBriefingVisual visual = briefing.GetComponent<MenuQuestBriefingVisual>();
        Set(visual, "m_playButton", Part<Button>(briefing, "Play"));
        Set(visual, "m_prevDungeonButton", Part<Button>(briefing, "Previous"));
        Set(visual, "m_nextDungeonButton", Part<Button>(briefing, "Next"));
        Set(visual, "m_questName", Part<Text>(briefing, "Name"));
        Set(visual, "m_questDescription", Part<Text>(briefing, "Description"));
        Set(visual, "m_energyCost", Part<Text>(briefing, "EnergyCost"));
        GameObject objectives = Child(briefing, "Objectives");
        objectives.AddComponent<CanvasGroup>();
        for (int star = 0; star < 3; ++star)
        {
            GameObject button = Child(objectives, "Objective" + star);
            button.AddComponent<Image>();
            button.AddComponent<Button>();
        }
        Set(visual, "m_objectives", objectives.AddComponent<MenuStoryQuestObjectives>());
    }

    public static MightyMenuSystem Build(Scene scene)
    {
        var assets = new GameObject("(menu assets)");
        assets.SetActive(false);
        SceneManager.MoveGameObjectToScene(assets, scene);

        var root = new GameObject("MenuSystem");
        root.SetActive(false);
        SceneManager.MoveGameObjectToScene(root, scene);
        root.AddComponent<MenuTouchZone>();
        var menu = root.AddComponent<MightyMenuSystem>();

        // The hero's 3D model: an animated skeleton with the hand bone weapons hang from, and a
        // skinned mesh for each armour slot.
        GameObject player = Child(root, "Player");
        GameObject model = Child(player, "Model");
        model.AddComponent<Animator>();
        Child(Child(model, "Bip001"), "Bip001 Prop1");
        foreach (GearSlot slot in new[] { GearSlot.Helmet, GearSlot.Shoulder, GearSlot.Chest, GearSlot.Gauntlets, GearSlot.Pants, GearSlot.Boots })
            Part<SkinnedMeshRenderer>(player, slot.ToString());
        Set(menu, "m_playerGameObject", player);
        Set(menu, "m_playerBaseSpot", Child(root, "PlayerSpot").transform);
        Set(menu, "m_petBaseSpot", Child(root, "PetSpot").transform);
        Set(menu, "m_betterMarkerPrefab", Prefab(assets, "BetterMarker", typeof(RectTransform), typeof(Animator)));
        foreach (string marker in new[] { "m_questButtonBetterMarker", "m_heroButtonBetterMarker", "m_shopButtonBetterMarker", "m_dailyQuestButtonBetterMarker" })
            Set(menu, marker, Part<RectTransform>(root, marker.Substring(2)));

        // The story castles on the menu's map, bound to the castle assets.
        GameObject castles = Child(root, "Castles");
        var metagame = root.AddComponent<MightyMetagame>();
        metagame.m_storyCastles = new System.Collections.Generic.List<MightyMetagame.StoryCastleBinding>();
        foreach (string castle in new[] { "Castle_01", "Castle_02" })
        {
            GameObject castleObject = Child(castles, castle);
            Child(castleObject, "CastleCanvas");
            Child(castleObject, "QuestSelectionCanvas");
            castleObject.AddComponent<MeshRenderer>();
            metagame.m_storyCastles.Add(new MightyMetagame.StoryCastleBinding
            {
                castleData = Resources.Load<CastleData>("Data/Castles/" + castle),
                menuCastle = castleObject.AddComponent<MenuCastleStory>(),
            });
        }
        Set(menu, "m_castles", castles);
        Set(menu, "m_mightyMetagame", metagame);
        GameObject castleCanvas = Child(root, "CastleCanvas");
        castleCanvas.AddComponent<CanvasGroup>();
        Part<Text>(castleCanvas, "Progression");
        Set(menu, "m_castleCanvas", castleCanvas);
        Set(menu, "m_levelSelectionCanvas", Child(root, "LevelSelectionCanvas"));
        GameObject mail = Part<Button>(root, "Mail").gameObject;
        Part<Text>(mail, "Unread");
        Set(menu, "m_mailButton", mail);

        // The quest menus: the story quest's difficulty button, the quest selection canvas, and the
        // briefing (story and daily castle) with its visual.
        GameObject storyQuest = Child(root, "StoryQuest");
        var storyQuestMenu = storyQuest.AddComponent<MenuStoryQuest>();
        GameObject difficulty = Child(storyQuest, "Difficulty");
        Set(storyQuestMenu, "m_difficultyButton", difficulty.AddComponent<Button>());
        difficulty.AddComponent<CanvasGroup>();
        Part<Text>(difficulty, "Label");
        storyQuestMenu.m_FakeSummonsData = new SummonData[0];
        GameObject dailyBriefing = Child(root, "DailyCastleBriefing");
        dailyBriefing.AddComponent<MenuDailyLimitedCastleQuestBriefing>();
        Briefing(dailyBriefing);
        GameObject storyBriefing = Child(dailyBriefing, "StoryBriefing");
        storyBriefing.AddComponent<MenuStoryQuestBriefing>();
        Briefing(storyBriefing);
        Set(menu, "m_menuQuestBriefingInstance", Child(storyBriefing, "Instance"));

        var tooltip = Part<Animator>(root, "ObjectiveTooltip").gameObject;
        tooltip.AddComponent<RectTransform>();
        Part<Text>(tooltip, "Text");
        Set(menu, "m_tooltip", tooltip.AddComponent<StoryObjectiveTooltip>());

        // The daily castles' map: one anchor a castle, the castle button and the header prefabs.
        GameObject dailyCastles = Child(root, "DailyCastles");
        var dailyCastleMenu = dailyCastles.AddComponent<MenuDailyLimitedCastle>();
        GameObject anchors = Child(dailyCastles, "Anchors");
        Child(anchors, "Anchor0");
        Child(anchors, "Anchor1");
        Set(dailyCastleMenu, "m_menuCastleAnchorsRoot", anchors);
        GameObject castleButton = Prefab(assets, "DailyCastleButton", typeof(MeshRenderer), typeof(MenuDailyLimitedCastleButton));
        Child(castleButton, "CastleCanvas");
        Child(castleButton, "QuestSelectionCanvas");
        Set(dailyCastleMenu, "m_menuTimeLimitedEventCastlePrefab", castleButton);
        GameObject dailyCastleUI = Prefab(assets, "DailyCastleUI", typeof(MenuDailyLimitedCastleUI));
        GameObject header = Child(dailyCastleUI, "Header");
        Set(dailyCastleUI.GetComponent<MenuDailyLimitedCastleUI>(), "m_questBriefingHeader", header);
        Set(dailyCastleUI.GetComponent<MenuDailyLimitedCastleUI>(), "m_castleName", Part<Text>(header, "Name"));
        Set(dailyCastleUI.GetComponent<MenuDailyLimitedCastleUI>(), "m_remainingTime", Part<Text>(header, "RemainingTime"));
        Set(dailyCastleMenu, "m_menuDailyLimitedCastleUIPrefab", dailyCastleUI);
        Set(menu, "m_menuDailyLimitedCastle", dailyCastleMenu);

        // The chest-opening corner of the menu, hidden until a reward pack is queued.
        GameObject opening = Child(root, "DropOpening");
        var dropOpening = opening.AddComponent<MightyDropOpening>();
        dropOpening.GatchaScene3D = Child(opening, "GatchaScene3D");
        dropOpening.GatchaAltar = Part<Animator>(dropOpening.GatchaScene3D, "Altar").gameObject;
        dropOpening.GatchaChest = Part<Animator>(dropOpening.GatchaAltar, "Chest").gameObject;
        dropOpening.LevelCompleteText = Child(opening, "LevelCompleteText");
        dropOpening.LevelCompleteRewardSources = new RewardSource[0];
        dropOpening.m_mightyMetagame = metagame;

        // The header: currencies, level and experience, energy, the stash; the home and footer buttons.
        var camera = Part<Camera>(root, "Camera3D");
        camera.gameObject.tag = "MainCamera";
        Set(menu, "m_GoldText", Part<Text>(root, "Gold"));
        Set(menu, "m_GoldButton", Part<Button>(root, "BuyGold"));
        Set(menu, "m_GemsText", Part<Text>(root, "Gems"));
        Set(menu, "m_GemsButton", Part<Button>(root, "BuyGems"));
        Set(menu, "m_PlayerLevelText", Part<Text>(root, "PlayerLevel"));
        Set(menu, "m_XpBarFill", Part<Image>(root, "XpBarFill"));
        var energy = Part<EnergyWidgetHolder>(root, "Energy");
        energy.gameObject.AddComponent<Button>();
        Set(energy, "m_quantityDisplayed", Part<Text>(energy.gameObject, "Quantity"));
        Set(energy, "m_icone", Part<Image>(energy.gameObject, "Icon"));
        Set(energy, "m_timeLeft", Part<Text>(energy.gameObject, "TimeLeft"));
        Set(menu, "m_energyUI", energy);
        var stash = Part<Button>(root, "Stash");
        Set(stash.gameObject.AddComponent<StashButton>(), "m_betterMarkerSpot", Part<RectTransform>(stash.gameObject, "BetterMarker"));
        Set(menu, "m_stashButton", stash);
        Set(menu, "m_dailyQuestButton", Part<Button>(root, "DailyQuest"));
        Set(menu, "m_questMenuEventButton", Part<Button>(root, "Event"));
        Set(menu, "m_footerButtonReferences", new MightyMenuSystem.FooterButtonReferencesContainer
        {
            HomeButton = Part<Button>(root, "Home"),
            QuestButton = Part<Button>(root, "Quest"),
            HeroButton = Part<Button>(root, "Hero"),
            ShopButton = Part<Button>(root, "Shop"),
            GuildButton = Part<Button>(root, "Guild"),
            MoreButton = Part<Button>(root, "More"),
        });
        Set(menu, "m_greyscaleUIMaterial", new Material((Shader)null) { name = "GreyscaleUI" });

        // The shop page, which registers itself with the menu; its sections hold no packs.
        GameObject shop = Child(root, "Shop");
        var purchaseInfo = Part<PurchaseInfoPopup>(shop, "PurchaseInfo");
        var shopError = Part<ShopErrorPopup>(shop, "Error");
        Set(shopError, "m_title", Part<Text>(shopError.gameObject, "Title").gameObject);
        Set(shopError, "m_body", Part<Text>(shopError.gameObject, "Body").gameObject);
        GameObject close = Part<Button>(shopError.gameObject, "Close").gameObject;
        Part<Text>(close, "Label");
        Set(shopError, "m_closeButton", close);
        var menuShop = shop.AddComponent<MenuShop>();
        Set(menuShop, "m_purchaseInfoPopup", purchaseInfo);
        Set(menuShop, "m_errorPopup", shopError);
        Set(menu, "m_purchaseInfoPopup", purchaseInfo);

        Set(menu, "m_UICanvasGroup", root.AddComponent<CanvasGroup>());
        GameObject menuAudio = Child(root, "MenuAudio");
        menuAudio.SetActive(false);
        var audio = menuAudio.AddComponent<MenuAudio>();
        Set(audio, "m_soundPlayerSingle", Prefab(assets, "SoundPlayerSingle", typeof(AudioSource), typeof(SoundPlayerSingle)));
        Set(audio, "m_soundPlayerRandom", Prefab(assets, "SoundPlayerRandom", typeof(AudioSource), typeof(SoundPlayerRandom)));
        menuAudio.SetActive(true);
        Set(menu, "m_menuAudio", audio);

        var variations = root.AddComponent<MenuVariationManager>();
        variations.CharacterMenuMaterial = new Material((Shader)null) { name = "CharacterMenu" };
        Set(menu, "m_menuVariationManager", variations);

        root.SetActive(true);
        return menu;
    }
}
