using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;
using static Example.BootScene;

/// <summary>
/// The engine's part of loading the Menu scene: its root with the menu system and the parts it wakes
/// and starts with (card data, shop, pages and popups, audio), with the serialized references the
/// scene file sets. Placeholder prefabs stand for the scene's prefabs; the story castles are the
/// shipped castle assets.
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

    public static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static T Part<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    public static GameObject Prefab(GameObject assets, string name, params Type[] components)
    {
        GameObject go = Child(assets, name);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>A briefing's visual: its texts, buttons and objective stars.</summary>
    public static void Briefing(GameObject briefing)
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

    /// <summary>The shop's pack popup: its timer and buy buttons with their prices, its description and its card slots.</summary>
    static void PurchaseInfo(PurchaseInfoPopup popup)
    {
        GameObject popupObject = popup.gameObject;
        Set(popup, "m_title", Part<Text>(popupObject, "Title"));
        Set(popup, "m_mainIcon", Part<Image>(popupObject, "Icon"));
        Set(popup, "m_timerDisplay", Child(popupObject, "TimerDisplay"));
        GameObject capsule = Child(popupObject, "Description");
        Part<Text>(capsule, "Text");
        Part<Image>(capsule, "CurrencyIcon");
        Set(popup, "m_descriptionCapsule", capsule);
        GameObject gain = Child(popupObject, "Gain");
        Set(popup, "m_gainSection", gain);
        Set(popup, "m_gainTitle", Part<Text>(gain, "Title"));
        var slots = new Transform[3];
        for (int i = 0; i < slots.Length; i++)
            slots[i] = Part<RectTransform>(gain, "Slot" + i);
        Set(popup, "m_cardSlots", slots);
        foreach (string name in new[] { "m_buttonBuy1", "m_buttonBuy2", "m_buttonTimer" })
        {
            GameObject button = Child(popupObject, name.Substring(2));
            button.AddComponent<Image>();
            // The buy buttons buy once or many times; the timer button, once its wait is over, buys once.
            button.AddComponent<Button>().onClick.AddListener(name == "m_buttonBuy2" ? popup.MultipleBuyPressed : popup.SingleBuyPressed);
            var price = button.AddComponent<PriceComponent>();
            Set(price, "m_label", Part<Text>(button, "Label"));
            Set(price, "m_originalPriceText", Part<Text>(button, "OriginalPrice"));
            Set(price, "m_discountedPriceText", Part<Text>(button, "Price"));
            Set(price, "m_currencyIcon", Part<Image>(button, "Currency"));
            Set(popup, name, button);
        }
        Set(popup, "m_greyScaleMaterial", new Material((Shader)null) { name = "GreyscaleUI" });
    }

    /// <summary>
    /// The shop's list: its section title, pack row and small pack prefabs, its content, and its one
    /// section selling the shipped chest.
    /// </summary>
    static void ShopList(MenuShop shop, GameObject assets)
    {
        GameObject title = Prefab(assets, "SectionTitle", typeof(RectTransform));
        Ui<Text>(title, "Label");
        Set(shop, "m_SectionTitlePrefab", title);
        Set(shop, "m_sectionSmallPackRow", Prefab(assets, "SectionRow", typeof(RectTransform)));
        GameObject small = Prefab(assets, "SmallPack", typeof(RectTransform));
        var pack = small.AddComponent<GUISmallPack>();
        pack.BackgroundImage = small.AddComponent<Image>();
        pack.m_button = small.AddComponent<Button>();
        pack.m_labelText = Ui<Text>(small, "Label");
        pack.IconImage = Ui<Image>(small, "Icon");
        pack.m_subtitleText = Ui<Text>(small, "Subtitle");
        pack.m_subtitleIcon = Ui<Image>(small, "SubtitleIcon");
        pack.m_mainPrice = Ui<Text>(small, "Price");
        pack.m_mainPriceIcon = Ui<Image>(small, "PriceIcon");
        pack.m_slashedPrice = Ui<Text>(small, "SlashedPrice");
        Set(shop, "m_SmallPackPrefab", small);
        Set(shop, "m_ContentTransform", Ui<RectTransform>(shop.gameObject, "Content"));
        Set(shop, "m_sectionList", new System.Collections.Generic.List<MenuShopSection>
        {
            new MenuShopSection { SectionLabel = "Chests", PackList = { Resources.Load<GachaShopPack>("Data/Shop/GachaShopPacks/Gacha_Hard") } },
        });
    }

    /// <summary>
    /// The level-complete screen the end of a dungeon's drop opening shows, hidden until then: its
    /// objectives prefab (three objective buttons), reward lines (an icon, then a value), icons and
    /// next button; and the level-up popup it waits on, hidden, with its level text, reward lines,
    /// unlocked-feature lines, the footer it hides while open and its next button.
    /// </summary>
    static void LevelComplete(GameObject root, GameObject assets, MightyMenuSystem menu)
    {
        var levelComplete = Page<LevelCompleteUI>(root, "LevelComplete");
        GameObject page = levelComplete.gameObject;
        GameObject objectives = Prefab(assets, "QuestObjectives", typeof(RectTransform), typeof(CanvasGroup), typeof(MenuQuestObjectives));
        for (int i = 0; i < 3; i++)
            Ui<Button>(objectives, "Objective" + i);
        Set(levelComplete, "QuestObjectivesPrefab", objectives);
        Set(levelComplete, "ObjectivesTransform", Ui<RectTransform>(page, "Objectives"));
        Set(levelComplete, "RewardsLayout", Ui<RectTransform>(page, "Rewards"));
        GameObject reward = Prefab(assets, "Reward", typeof(RectTransform));
        Ui<Image>(reward, "Icon");
        Ui<Text>(reward, "Value");
        Set(levelComplete, "m_rewardPrefab", reward);
        foreach (string icon in new[] { "m_rewardIconExperience", "m_rewardIconSoftCurrency", "m_rewardIconHardCurrency" })
            Set(levelComplete, icon, new Sprite { name = icon.Substring(2) });
        Button next = Ui<Button>(page, "Next");
        Set(levelComplete, "m_nextButton", next);
        Set(menu, "m_levelCompleteUI", levelComplete);
        var levelUp = Page<LevelUpPopup>(root, "LevelUpPopup");
        GameObject popup = levelUp.gameObject;
        Set(levelUp, "m_levelText", Part<Text>(popup, "Level"));
        Set(levelUp, "m_rewardsLayout", Ui<RectTransform>(popup, "Rewards"));
        Set(levelUp, "m_rewardPrefab", reward);
        foreach (string icon in new[] { "m_rewardIconExperience", "m_rewardIconSoftCurrency", "m_rewardIconHardCurrency" })
            Set(levelUp, icon, new Sprite { name = icon.Substring(2) });
        Set(levelUp, "m_newFeaturesLayout", Ui<RectTransform>(popup, "Features"));
        Set(levelUp, "m_newFeatureTextPrefab", Prefab(assets, "FeatureText", typeof(RectTransform), typeof(Text)));
        Set(levelUp, "m_footer", Child(root, "Footer"));
        Set(levelUp, "m_popupRectTransform", popup.AddComponent<RectTransform>());
        foreach (string configuration in new[] { "m_configurationDefault", "m_configurationNewSkill", "m_configurationFeatures" })
            Set(levelUp, configuration, Nested(typeof(LevelUpPopup), "PopupConfiguration", ("PopupAnchorMaxY", 1f), ("DisabledObjects", new GameObject[0])));
        Button nextLevel = Ui<Button>(popup, "Next");
        nextLevel.onClick.AddListener(levelUp.OnNextTapped);
        Set(levelUp, "m_nextButton", nextLevel);
        Set(menu, "m_levelUpPopup", levelUp);
        Set(menu, "m_levelUpsData", Resources.Load<MightyLevelUpsData>("Data/LevelUps/LevelUpsData"));
    }

    /// <summary>A serialized struct of the card's own, with its fields as the prefab sets them.</summary>
    static object Struct(string type, params (string field, object value)[] fields)
    {
        return Nested(typeof(MightyCard), type, fields);
    }

    /// <summary>A serialized value of a type private to its owner, with its fields as the scene or prefab sets them.</summary>
    public static object Nested(Type owner, string type, params (string field, object value)[] fields)
    {
        object value = Activator.CreateInstance(owner.GetNestedType(type, BindingFlags.NonPublic), true);
        foreach ((string field, object fieldValue) in fields)
            value.GetType().GetField(field).SetValue(value, fieldValue);
        return value;
    }

    /// <summary>A UI part on its own rect; a button's graphic is its image.</summary>
    public static T Ui<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = Child(parent, name);
        go.AddComponent<RectTransform>();
        T component = go.AddComponent<T>();
        if (component is Button button)
            button.targetGraphic = go.AddComponent<Image>();
        return component;
    }

    /// <summary>The card prefab: its images and texts, its corners, stars and affix level patterns.</summary>
    public static GameObject CardPrefab(GameObject assets)
    {
        GameObject card = Ui<Button>(assets, "MightyCard").gameObject;
        // The card turns over on its reveal, and tells itself when it has.
        card.AddComponent<Animator>().runtimeAnimatorController = Controller(new[] { "Idle", "Reveal" }, ("Reveal", 0.5f, "OnCardRevealed", null));
        var mightyCard = card.AddComponent<MightyCard>();
        foreach (string image in new[] { "m_background", "m_shadow", "m_genericThumbnail", "m_genericShadow", "m_thumbnail", "m_thumbnailCurrency", "m_equipMarker", "m_betterMarker", "m_elementThumbnail" })
            Set(mightyCard, image, Ui<Image>(card, image.Substring(2)));
        Set(mightyCard, "m_level", Ui<Text>(card, "Level"));
        Set(mightyCard, "m_amountCurrency", Ui<Text>(card, "Amount"));
        Set(mightyCard, "m_genericGameObject", Child(card, "Generic"));
        GameObject stars = Child(card, "Stars");
        Set(mightyCard, "m_starsGameObject", stars);
        var starImages = new Image[10];
        for (int i = 0; i < starImages.Length; i++)
            starImages[i] = Ui<Image>(stars, "Star" + i);
        Set(mightyCard, "m_starImages", starImages);
        Set(mightyCard, "m_cardCorners", Struct("CardCorners",
            ("TopLeft", Struct("CardCorner", ("Corner", Ui<Image>(card, "TopLeft")))),
            ("BottomRight", Struct("CardCorner", ("Corner", Ui<Image>(card, "BottomRight"))))));
        Type patternType = typeof(MightyCard).GetNestedType("AffixLevelIconsPattern", BindingFlags.NonPublic);
        Array patterns = Array.CreateInstance(patternType, 3);
        for (int i = 0; i < 3; i++)
        {
            GameObject root = Child(card, "Affixes" + (i + 1));
            var icons = new Image[i + 1];
            for (int j = 0; j <= i; j++)
                icons[j] = Ui<Image>(root, "Affix" + j);
            patterns.SetValue(Struct("AffixLevelIconsPattern", ("PatternRoot", root), ("AffixIcons", icons)), i);
        }
        Set(mightyCard, "m_affixLevelIconsPatterns", patterns);
        return card;
    }

    /// <summary>
    /// An animator controller: its first state is the default, each other state is entered from any state by the
    /// trigger of its name and lasts a second; a clip event may be given as (state, time, function, argument).
    /// </summary>
    public static RuntimeAnimatorController Controller(string[] states, params (string state, float time, string function, string argument)[] events)
    {
        var controller = new RuntimeAnimatorController();
        foreach (string state in states)
        {
            var clip = new AnimationClip();
            Set(clip, "m_curves", new System.Collections.Generic.List<AnimationCurve> { AnimationCurve.Linear(0f, 0f, 1f, 1f) });
            clip.events = events.Where(e => e.state == state)
                .Select(e => new AnimationEvent { time = e.time, functionName = e.function, stringParameter = e.argument }).ToArray();
            controller.states.Add(new RuntimeAnimatorController.State { name = state, motion = clip });
            if (state != states[0])
                controller.transitions.Add(new RuntimeAnimatorController.Transition { to = state, trigger = state });
        }
        return controller;
    }

    /// <summary>A visual effect of the scene: a particle system under its effect, left playing nothing.</summary>
    static GameObject Vfx(GameObject parent, string name)
    {
        GameObject vfx = Child(parent, name);
        vfx.AddComponent<ParticleVfx>();
        Part<ParticleSystem>(vfx, "Particles");
        return vfx;
    }

    /// <summary>A hidden page or popup of the menu.</summary>
    static T Page<T>(GameObject root, string name) where T : Component
    {
        GameObject page = Child(root, name);
        page.SetActive(false);
        return page.AddComponent<T>();
    }

    /// <summary>A grid of card slots, as the card menus lay their cards out.</summary>
    static GridLayoutGroup Grid(GameObject page)
    {
        return Ui<GridLayoutGroup>(page, "Cards");
    }

    /// <summary>
    /// The menu's hidden pages and popups that its start sets up: the equipment list, the fusion and
    /// stash menus, the recycle confirmation, the gear filters, the daily quests and the error popup.
    /// Lists the scene leaves empty (element and slot buttons, popup modules) are empty, as the
    /// engine reads an unset serialized array.
    /// </summary>
    static void Pages(GameObject root, GameObject assets, MightyMenuSystem menu)
    {
        var equipment = Page<MenuEquipmentList>(root, "EquipmentList");
        GameObject page = equipment.gameObject;
        Set(equipment, "m_focusPlane", Child(root, "FocusPlane"));
        Set(equipment, "m_contentContainer", Grid(page).gameObject);
        Set(equipment, "m_contextualMenu", Child(page, "ContextualMenu"));
        Set(equipment, "m_contextualCardHolder", Ui<RectTransform>(page, "ContextualCard").gameObject);
        Set(equipment, "m_titleText", Part<Text>(page, "Title"));
        Set(equipment, "m_gearSlotButtons", new GearSlotButton[0]);
        Set(equipment, "m_noCardSelectedEquipCardSlot", Ui<RectTransform>(page, "EquippedCard"));
        Set(equipment, "m_comparisonEquipCardSlot", Ui<RectTransform>(page, "ComparedEquippedCard"));
        Set(equipment, "m_comparisonSelectedCardSlot", Ui<RectTransform>(Child(page, "Selected"), "SelectedCard"));
        Set(equipment, "m_metascoreText", Part<Text>(page, "Metascore"));
        Set(equipment, "m_metascoreComparisonResultText", Part<Text>(page, "MetascoreComparison"));
        Set(equipment, "m_statsLayout", Ui<RectTransform>(page, "Stats"));
        GameObject statistic = Ui<GearStatisticUI>(assets, "GearStatistic").gameObject;
        var statisticUi = statistic.GetComponent<GearStatisticUI>();
        statisticUi.StatsIcon = Ui<Image>(statistic, "Icon");
        statisticUi.ValueText = Ui<Text>(statistic, "Value");
        statisticUi.DiffText = Ui<Text>(statistic, "Diff");
        Set(equipment, "m_gearStatisticPrefab", statistic);
        Set(menu, "m_equipmentList", equipment);

        var fusion = Page<FusionMenu>(root, "Fusion");
        Set(fusion, "m_cardsLayoutGroup", Grid(fusion.gameObject));
        Set(fusion, "m_cardsLayout", fusion.GetComponentInChildren<GridLayoutGroup>(true).transform);
        Set(fusion, "m_fuseButton", Part<Button>(fusion.gameObject, "Fuse"));
        Set(fusion, "m_fuseReceiverCardslot", Ui<RectTransform>(fusion.gameObject, "Receiver"));
        Set(menu, "m_fusionMenu", fusion);

        var stash = Page<StashMenu>(root, "StashMenu");
        Set(stash, "m_cardsLayoutGroup", Grid(stash.gameObject));
        Set(stash, "m_cardsLayout", stash.GetComponentInChildren<GridLayoutGroup>(true).transform);
        foreach (string button in new[] { "m_clearAllButton", "m_selectAllButton", "m_stopRecycleButton" })
            Set(stash, button, Part<Button>(stash.gameObject, button.Substring(2)));
        Set(menu, "m_stashMenu", stash);

        var recycle = Page<ConfirmMassRecyclePopup>(root, "ConfirmMassRecycle");
        Set(recycle, "m_noButton", Part<Button>(recycle.gameObject, "No"));
        Set(recycle, "m_yesButton", Part<Button>(recycle.gameObject, "Yes"));
        Set(menu, "m_confirmMassRecyclePopup", recycle);

        var filters = Page<FilterGearsPopup>(root, "FilterGears");
        Set(filters, "m_selectStarsLeftArrow", Part<Button>(filters.gameObject, "StarsLeft"));
        Set(filters, "m_selectStarsRightArrow", Part<Button>(filters.gameObject, "StarsRight"));
        foreach (string all in new[] { "m_elementAllButton", "m_slotAllButton" })
        {
            Button button = Ui<Button>(filters.gameObject, all.Substring(2));
            GameObject icon = Ui<Image>(button.gameObject, "Icon").gameObject;
            icon.AddComponent<Shadow>();
            Set(filters, all, button);
        }
        foreach (string list in new[] { "m_elementButtons", "m_slotButtons" })
        {
            System.Reflection.FieldInfo field = typeof(FilterGearsPopup).GetField(list, BindingFlags.Instance | BindingFlags.NonPublic);
            Set(filters, list, Array.CreateInstance(field.FieldType.GetElementType(), 0));
        }
        Set(menu, "m_filterGearsPopup", filters);

        var dailyQuests = Page<MenuDailyQuest>(root, "DailyQuests");
        var entry = Ui<DailyQuestEntry>(assets, "DailyQuestEntry");
        foreach (string section in new[] { "m_dailySection", "m_guildQuestSection" })
        {
            var questSection = Part<DailyQuestSection>(dailyQuests.gameObject, section.Substring(2));
            questSection.Prefab = entry;
            questSection.Padding = Ui<RectTransform>(assets, "Padding").gameObject;
            Set(dailyQuests, section, questSection);
        }
        Set(menu, "m_DailyQuestMenu", dailyQuests);

        var error = Page<MightyErrorPopup>(root, "ErrorPopup");
        Set(error, "m_okButton", Part<Button>(error.gameObject, "Ok"));
        Set(menu, "m_errorPopup", error);
    }

    /// <summary>The device's parameters, which the scene keeps across scene loads (the next scene's copy removes itself).</summary>
    public static void DeviceParams(Scene scene)
    {
        var deviceParams = new GameObject("DeviceParams");
        deviceParams.SetActive(false);
        SceneManager.MoveGameObjectToScene(deviceParams, scene);
        Set(deviceParams.AddComponent<MightyDeviceParams>(), "m_DontDestroyOnLoad", true);
        deviceParams.SetActive(true);
    }

    public static MightyMenuSystem Build(Scene scene)
    {
        var assets = new GameObject("(menu assets)");
        assets.SetActive(false);
        SceneManager.MoveGameObjectToScene(assets, scene);

        // The device's parameters, which the scene's visual effects ask whether they play on this device.
        DeviceParams(scene);

        // The card data with the card prefab the menus instantiate their cards from.
        var cardDataObject = new GameObject("MightyCardData");
        cardDataObject.SetActive(false);
        SceneManager.MoveGameObjectToScene(cardDataObject, scene);
        var cardData = cardDataObject.AddComponent<MightyCardData>();
        cardData.m_mightyCardPrefab = CardPrefab(assets);
        cardData.m_smallCardPrefab = CardPrefab(assets);
        cardData.m_materialThumbnails = new System.Collections.Generic.List<MightyCardData.MaterialThumbnail>();
        cardDataObject.SetActive(true);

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
        GameObject betterMarker = Prefab(assets, "BetterMarker", typeof(RectTransform), typeof(Animator));
        Part<Text>(betterMarker, "Label");
        Set(menu, "m_betterMarkerPrefab", betterMarker);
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
        // The chest falls, then opens: its opening tells the drop opening when the chest is open.
        dropOpening.GatchaChest.GetComponent<Animator>().runtimeAnimatorController = Controller(
            new[] { "Idle", "StartFall", "StartOpen" }, ("StartOpen", 0.5f, "OnAnimationEvent", "ChestOpened"));
        dropOpening.GatchaChest.AddComponent<Rendavio.AnimationEventForwarder>().Listeners = new[] { opening };
        dropOpening.GatchaChest_VFX_Opening = Vfx(dropOpening.GatchaScene3D, "ChestOpeningVfx");
        dropOpening.GatchaChest_VFX_Felt = Vfx(dropOpening.GatchaScene3D, "ChestFeltVfx");
        dropOpening.Player_VFX_Fall = Vfx(dropOpening.GatchaScene3D, "PlayerFallVfx");
        dropOpening.PlayerSpawnPoint = Child(dropOpening.GatchaScene3D, "PlayerSpawnPoint").transform;
        dropOpening.PlayerChestOpenedSpot = Child(dropOpening.GatchaScene3D, "PlayerChestOpenedSpot").transform;
        dropOpening.PetChestOpenedSpot = Child(dropOpening.GatchaScene3D, "PetChestOpenedSpot").transform;
        dropOpening.LevelCompleteText = Child(opening, "LevelCompleteText");
        dropOpening.LevelCompleteRewardSources = new[] { (RewardSource)MightyAssetDatabase.GetAsset("RewardSource_Dungeon", MightyAssetDatabase.c_objectResourcePath) };
        dropOpening.m_mightyMetagame = metagame;
        dropOpening.MightyCardPrefab = cardData.m_mightyCardPrefab;
        dropOpening.CardsLayout = Child(opening, "Cards");
        dropOpening.CardSlots = new Transform[6];
        for (int i = 0; i < dropOpening.CardSlots.Length; i++)
            dropOpening.CardSlots[i] = Ui<RectTransform>(dropOpening.CardsLayout, "Slot" + i);
        dropOpening.EjectStart = Ui<RectTransform>(opening, "EjectStart");
        dropOpening.m_ejectCardAnimationParameters = new MightyDropOpening.EjectCardAnimationParameters
        {
            PositionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f),
            SizeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f),
            AlphaCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f),
            Duration = 0.3f,
        };
        dropOpening.FullScreenTapButton = Ui<Button>(opening, "Tap");
        dropOpening.SkipButton = Ui<Button>(opening, "Skip");
        dropOpening.RetryButton = Ui<Button>(opening, "Retry");
        dropOpening.NextButton = Ui<Button>(opening, "Next");
        Ui<Text>(dropOpening.NextButton.gameObject, "Label");
        Set(dropOpening, "m_disabledMaterial", new Material((Shader)null) { name = "Disabled" });

        // The header: currencies, level and experience, energy, the stash; the home and footer buttons.
        var camera = Part<Camera>(root, "Camera3D");
        camera.gameObject.tag = "MainCamera";
        // The menu's camera moves from Home to the shop, guild and hero sections and through the drop opening's shots, each telling the menu when it is done.
        string[] shots = { "DropOpening_Start", "DropOpening_ZoomOnChest", "DropOpening_PlaceForOpening", "DropOpening_UnzoomFromChest", "DropOpening_MoveToVictory", "DropOpening_Final" };
        RuntimeAnimatorController cameraMoves = Controller(new[] { "Home", "Shop", "Guild", "Hero" }.Concat(shots).ToArray());
        foreach (RuntimeAnimatorController.State shot in cameraMoves.states.Skip(1))
        {
            var notifier = ScriptableObject.CreateInstance<StateCompleteNotifier>();
            Set(notifier, "m_stateName", shot.name);
            shot.behaviours.Add(notifier);
        }
        camera.gameObject.AddComponent<Animator>().runtimeAnimatorController = cameraMoves;
        Set(menu, "m_menuAnimators", new System.Collections.Generic.List<Animator> { camera.GetComponent<Animator>() });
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
        Set(menu, "m_backButton", Part<Button>(root, "Back"));
        Set(menu, "m_questMenuEventButton", Part<Button>(root, "Event"));
        // A footer button tells the menu its name, which names the menu it opens.
        var shopButton = Part<Button>(root, "ShopButton");
        shopButton.onClick.AddListener(() => menu.OnFooterButtonReleased(shopButton));
        Set(menu, "m_footerButtonReferences", new MightyMenuSystem.FooterButtonReferencesContainer
        {
            HomeButton = Part<Button>(root, "Home"),
            QuestButton = Part<Button>(root, "Quest"),
            HeroButton = Part<Button>(root, "Hero"),
            ShopButton = shopButton,
            GuildButton = Part<Button>(root, "Guild"),
            MoreButton = Part<Button>(root, "More"),
        });
        Set(menu, "m_greyscaleUIMaterial", new Material((Shader)null) { name = "GreyscaleUI" });

        // The shop page, which registers itself with the menu; its sections hold no packs.
        GameObject shop = Child(root, "Shop");
        var purchaseInfo = Part<PurchaseInfoPopup>(shop, "PurchaseInfo");
        PurchaseInfo(purchaseInfo);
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
        ShopList(menuShop, assets);
        // The popup's buy buttons buy through the shop; the menu's gacha manager opens a bought chest.
        Set(purchaseInfo, "m_menuShopReference", menuShop);
        var gacha = Part<GachaManager>(root, "GachaManager");
        Set(gacha, "m_rewardSource", MightyAssetDatabase.GetAsset("RewardSource_Gacha", MightyAssetDatabase.c_objectResourcePath));
        Set(menu, "m_gachaManager", gacha);

        Pages(root, assets, menu);
        LevelComplete(root, assets, menu);

        Set(menu, "m_UICanvasGroup", root.AddComponent<CanvasGroup>());
        GameObject menuAudio = Child(root, "MenuAudio");
        menuAudio.SetActive(false);
        var audio = menuAudio.AddComponent<MenuAudio>();
        foreach (string soundPlayer in new[] { "m_soundPlayerSingle", "m_soundPlayerRandom" })
        {
            GameObject prefab = Prefab(assets, soundPlayer.Substring(2), typeof(AudioSource), soundPlayer == "m_soundPlayerSingle" ? typeof(SoundPlayerSingle) : typeof(SoundPlayerRandom));
            Set(prefab.GetComponent<SoundPlayer>(), "m_AudioSource", prefab.GetComponent<AudioSource>());
            Set(audio, soundPlayer, prefab);
        }
        // The menu music, intro then loop, on blank clips.
        foreach (string music in new[] { "m_menuMusicIntro", "m_menuMusicLoop" })
        {
            var sound = ScriptableObject.CreateInstance<SoundData>();
            sound.m_Sounds = new System.Collections.Generic.List<AudioClip> { AudioClip.Create(music.Substring(2), 44100, 1, 44100, false) };
            sound.m_SoundSourceData = ScriptableObject.CreateInstance<SoundSourceData>();
            sound.m_SoundPlayerData = ScriptableObject.CreateInstance<SoundPlayerSingleData>();
            Set(audio, music, sound);
        }
        menuAudio.SetActive(true);
        Set(menu, "m_menuAudio", audio);

        var variations = root.AddComponent<MenuVariationManager>();
        variations.CharacterMenuMaterial = new Material((Shader)null) { name = "CharacterMenu" };
        Set(menu, "m_menuVariationManager", variations);

        root.SetActive(true);
        MenuUI(scene, assets);
        return menu;
    }

    /// <summary>
    /// The menu's UI canvas and its guild section, its landing page first: the join page; the
    /// search page with its options and its result list holding the row template; the create page
    /// with its settings form (the guild types in the form's order); the guild's page with its list
    /// of profiles and its join and settings buttons; the chat page in the season layout; the
    /// settings page with its form. The buttons call their pages as the scene wires them.
    /// </summary>
    static void MenuUI(Scene scene, GameObject assets)
    {
        var ui = new GameObject("MenuUI");
        ui.SetActive(false);
        SceneManager.MoveGameObjectToScene(ui, scene);
        ui.AddComponent<Canvas>();
        GameObject guild = Child(ui, "Guild");
        guild.AddComponent<GuildMenu>();

        var join = Page<GuildJoinMenu>(guild, "Join");
        Ui<Button>(join.gameObject, "Search").onClick.AddListener(join.OnSearchButtonClicked);
        Ui<Button>(join.gameObject, "Create").onClick.AddListener(join.OnCreateButtonClicked);

        SearchPage(guild);

        var create = Page<GuildCreateMenu>(guild, "Create");
        Set(create, "m_guildSettings", SettingsForm(create.gameObject));
        Ui<Button>(create.gameObject, "Create").onClick.AddListener(create.OnCreateButtonClicked);
        Ui<Button>(create.gameObject, "Cancel").onClick.AddListener(create.OnCancelButtonClicked);

        var details = Page<GuildDetailsMenu>(guild, "Details");
        foreach (string text in new[] { "m_guildNameText", "m_descriptionText", "m_membersCountText", "m_listTitleText" })
            Set(details, text, Ui<Text>(details.gameObject, text.Substring(2)));
        Set(details, "m_scrollViewContent", Ui<RectTransform>(details.gameObject, "Content").gameObject);
        GameObject row = Ui<Button>(assets, "ProfileListItem").gameObject;
        Ui<Text>(row, "Label");
        Set(details, "m_profileListItem", row);
        Ui<Button>(details.gameObject, "Join").onClick.AddListener(details.OnJoinButtonClicked);
        Ui<Button>(details.gameObject, "Settings").onClick.AddListener(details.OnSettingsButtonClicked);

        var chat = Page<GuildChatMenu>(guild, "Chat");
        Set(chat.GetComponent<GuildDefaultPage>(), "m_guildSeasonHeader", SeasonHeader(chat.gameObject));
        Set(chat, "m_messageInputField", Ui<InputField>(chat.gameObject, "Message"));
        Set(chat, "m_scrollViewContent", Ui<RectTransform>(chat.gameObject, "Content").gameObject);
        GameObject line = Ui<RectTransform>(assets, "ChatLine").gameObject;
        Ui<Text>(line, "Text");
        Set(chat, "m_chatLineTemplate", line);
        Ui<Button>(chat.gameObject, "Send").onClick.AddListener(chat.OnSendButtonClicked);

        var settings = Page<GuildSettingsMenu>(guild, "Settings");
        Set(settings, "m_guildSettings", SettingsForm(settings.gameObject));
        Ui<Button>(settings.gameObject, "Ok").onClick.AddListener(settings.OnOkButtonClicked);
        Ui<Button>(settings.gameObject, "Cancel").onClick.AddListener(settings.OnCancelButtonClick);

        HeroPage(ui, assets);
        ui.SetActive(true);
    }

    /// <summary>A guild's settings form, hidden until its page shows it; the guild types in the form's order.</summary>
    static GuildSettings SettingsForm(GameObject page)
    {
        var settings = Page<GuildSettings>(page, "Settings");
        foreach (string field in new[] { "m_guildNameInputField", "m_descriptionInputField", "m_mightyRequiredInputField", "m_levelRequiredInputField", "m_locationInputField" })
            Set(settings, field, Ui<InputField>(settings.gameObject, field.Substring(2)));
        Set(settings, "m_bannerRawImage", Ui<RawImage>(settings.gameObject, "Banner"));
        var type = Ui<Dropdown>(settings.gameObject, "Type");
        Set(type, "m_Options", new[] { "Open", "Moderated", "Closed" }.Select(text => new Dropdown.OptionData { text = text }).ToList());
        Set(settings, "m_typeDropdown", type);
        return settings;
    }

    /// <summary>
    /// The search page: the name field and search button, the advanced options (type, location)
    /// above the recommendations, each panel laid out at its height, and the result list holding
    /// the guild row template (banner, name, members, country, points, rank, reward).
    /// </summary>
    static void SearchPage(GameObject guild)
    {
        var search = Page<GuildSearchMenu>(guild, "Search");
        GameObject page = search.gameObject;
        Set(search, "m_guildNameInputField", Ui<InputField>(page, "Name"));
        Ui<Button>(page, "Search").onClick.AddListener(search.OnSearchClicked);
        Button advanced = Ui<Button>(page, "Advanced");
        advanced.onClick.AddListener(search.OnAdvancedOptionClicked);
        Set(search, "m_advancedOptionButtonText", Ui<Text>(advanced.gameObject, "Label"));
        GameObject options = Ui<LayoutElement>(page, "AdvancedOptions").gameObject;
        options.GetComponent<LayoutElement>().preferredHeight = 120f;
        var type = Ui<Dropdown>(options, "Type");
        Set(type, "m_Options", new[] { "Any", "Open", "Moderated", "Closed" }.Select(text => new Dropdown.OptionData { text = text }).ToList());
        Set(search, "m_typeDropdown", type);
        Set(search, "m_locationInputField", Ui<InputField>(options, "Location"));
        Set(search, "m_advancedOptionsPanel", options);
        var recommendations = Ui<LayoutElement>(page, "Recommendations");
        recommendations.preferredHeight = 600f;
        Set(search, "m_recommandationsPanel", recommendations.gameObject);
        GameObject content = Ui<RectTransform>(recommendations.gameObject, "Content").gameObject;
        Set(search, "m_scrollViewContent", content);
        GameObject row = Ui<Button>(content, "GuildListItem").gameObject;
        var item = row.AddComponent<GuildListItem>();
        Set(item, "m_bannerRawImage", Ui<RawImage>(row, "Banner"));
        foreach (string text in new[] { "m_nameText", "m_membersText", "m_countryText", "m_pointsText", "m_indexText" })
            Set(item, text, Ui<Text>(row, text.Substring(2)));
        Set(item, "m_reward", Child(row, "Reward"));
        Set(search, "m_guildListItem", row);
        Ui<Button>(page, "Create").onClick.AddListener(search.OnCreateClicked);
    }

    /// <summary>The season header of a page in the season layout: its season texts and its tabs, each with its label.</summary>
    static GuildSeasonHeader SeasonHeader(GameObject page)
    {
        var header = Part<GuildSeasonHeader>(page, "SeasonHeader");
        foreach (string text in new[] { "m_seasonNameText", "m_endsInText", "m_hasBegunText" })
            Set(header, text, Ui<Text>(header.gameObject, text.Substring(2)));
        foreach (string tab in new[] { "m_chapterButton", "m_endlessButton", "m_rankingButton", "m_chatButton" })
        {
            Button button = Ui<Button>(header.gameObject, tab.Substring(2));
            Ui<Text>(button.gameObject, "Label");
            Set(header, tab, button);
        }
        return header;
    }

    /// <summary>
    /// The hero page: its intro and equipment screens with a card anchor for each gear slot, its skill
    /// and element icons, and the other player's info it shows for an online profile.
    /// </summary>
    static void HeroPage(GameObject ui, GameObject assets)
    {
        GameObject page = Child(ui, "Hero");
        var hero = page.AddComponent<MenuHero>();
        foreach (string screen in new[] { "m_introScreen", "m_equippedStuffScreen", "m_focusPlane", "m_skillButtonMarker" })
            Set(hero, screen, Child(page, screen.Substring(2)));
        foreach (string button in new[] { "m_equipButton", "m_skillButton", "m_optimizeButton" })
            Set(hero, button, Ui<Button>(page, button.Substring(2)));
        Set(hero, "m_equipmentPresetButtons", new Button[0]);
        Set(hero, "m_metascoreLabel", Ui<Text>(page, "Metascore"));
        Set(hero, "m_betterEquipIndicator", Part<Animator>(page, "BetterEquip").gameObject);
        Set(hero, "m_betterMarkerPrefab", Prefab(assets, "HeroBetterMarker", typeof(RectTransform), typeof(Animator)));
        foreach (string anchor in new[] { "m_anchorHelmet", "m_anchorChest", "m_anchorGauntlet", "m_anchorMainHand", "m_anchorShoulder", "m_anchorPants", "m_anchorBoot", "m_anchorOffHand" })
            Set(hero, anchor, Ui<RectTransform>(page, anchor.Substring(2)).gameObject);
        Set(hero, "m_skillsIcons", Enumerable.Range(0, 3).Select(i => Ui<Button>(page, "Skill" + i).image).ToArray());
        var elements = new Image[(int)GearElement.Count];
        for (int i = 0; i < elements.Length; i++)
        {
            elements[i] = Ui<Image>(page, "Element" + i);
            elements[i].gameObject.AddComponent<Shadow>();
        }
        Set(hero, "m_elementIcons", elements);
        GameObject target = Child(page, "TargetInfo");
        Set(hero, "m_targetInfo", target);
        GameObject stat = Child(target, "Stat");
        Ui<Text>(stat, "StatName");
        Ui<Text>(stat, "StatValue");
        Set(hero, "m_targetStatTemplate", stat);
        Set(hero, "m_targetStatsContainer", Child(target, "Stats"));
        Set(hero, "m_targetNameText", Ui<Text>(target, "Name"));
        Set(hero, "m_targetScoreText", Ui<Text>(target, "Score"));
        Button guild = Ui<Button>(target, "Guild");
        Ui<Text>(guild.gameObject, "Label");
        Set(hero, "m_targetGuildButton", guild);
    }
}
