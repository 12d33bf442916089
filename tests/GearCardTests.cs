/*
 * Builds enough of the Menu scene to show a gear card and the gear details popup for a generated
 * fire helmet, then presses Equip. The test then checks the stash, the hero's equipment and the
 * hero's visual. Boot scene 0 is built first. The card data and menu system are then created
 * inactive, wired field by field through TestSetup.Set, and activated last, so their activation
 * code finds every field filled. The popup is opened through the static
 * GearDetailsPopup.ShowGearPopup, and the test expects it to be the one the menu system holds.
 */
using System.Collections.Generic;
using System.Reflection;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;

/// <summary>
/// The gear cards and the gear details popup of the Menu scene, on the parts of the scene
/// they rest on, built as the scene sets them: the card data with its card prefab, the menu system with its
/// hero (a model with its armour slots and hand bones) and its gear details popup.
/// </summary>
public class GearCardTests
{
    /// <summary>
    /// Creates a named object. With a parent it is attached without keeping its world position, so
    /// it sits at the parent's local origin. With null it stays at the scene root.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>The menu's hero: a model with its armour slots (skinned meshes) and its hand bones.</summary>
    static GameObject MenuHero()
    {
        GameObject hero = Child(null, "Player");
        GameObject model = Child(hero, "Model");
        model.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        // The two prop bones hang at different depths: Prop1 under the model's Bip001, Prop2 under
        // a Bip001 placed directly on the hero.
        Child(Child(model, "Bip001"), "Bip001 Prop1");
        Child(Child(hero, "Bip001"), "Bip001 Prop2");
        foreach (GearSlot slot in new[] { GearSlot.Helmet, GearSlot.Shoulder, GearSlot.Chest, GearSlot.Gauntlets, GearSlot.Pants, GearSlot.Boots })
            Child(hero, slot.ToString()).AddComponent<SkinnedMeshRenderer>();
        return hero;
    }

    /// <summary>
    /// Builds the popup under parent with each serialized field set by name, and returns its Equip
    /// button through equip so the test can click it. The statistic prefab is created under a
    /// separate (prefabs) object rather than under the popup. The popup is deactivated before
    /// return, so it starts hidden.
    /// </summary>
    static GearDetailsPopup DetailsPopup(GameObject parent, out Button equip)
    {
        GameObject popupObject = Child(parent, "GearDetailsPopup");
        var popup = popupObject.AddComponent<GearDetailsPopup>();
        TestSetup.Set(popup, "m_background", global::MenuScene.Ui<Button>(popupObject, "Background"));
        TestSetup.Set(popup, "m_gearTypeText", global::MenuScene.Ui<Text>(popupObject, "Type"));
        TestSetup.Set(popup, "m_gearNameText", global::MenuScene.Ui<Text>(popupObject, "Name"));
        TestSetup.Set(popup, "m_gearElementRootUI", Child(popupObject, "Element"));
        TestSetup.Set(popup, "m_gearElementIcon", global::MenuScene.Ui<Image>(popupObject, "ElementIcon"));
        // Empty arrays, so there are no background graphics or extra detail modules to handle.
        TestSetup.Set(popup, "m_gearElementBackgroundGraphics", new Graphic[0]);
        TestSetup.Set(popup, "m_quitButton", global::MenuScene.Ui<Button>(popupObject, "Quit"));
        TestSetup.Set(popup, "m_sellButton", global::MenuScene.Ui<Button>(popupObject, "Sell"));
        equip = global::MenuScene.Ui<Button>(popupObject, "Equip");
        TestSetup.Set(popup, "m_equipButton", equip);
        TestSetup.Set(popup, "m_cardContainer", global::MenuScene.Ui<Image>(popupObject, "Card").transform);
        GameObject statistic = global::MenuScene.Ui<GearStatisticUI>(Child(parent, "(prefabs)"), "GearStatistic").gameObject;
        var statisticUi = statistic.GetComponent<GearStatisticUI>();
        statisticUi.StatsIcon = global::MenuScene.Ui<Image>(statistic, "Icon");
        statisticUi.ValueText = global::MenuScene.Ui<Text>(statistic, "Value");
        statisticUi.DiffText = global::MenuScene.Ui<Text>(statistic, "Diff");
        TestSetup.Set(popup, "m_gearStatisticPrefab", statistic);
        TestSetup.Set(popup, "m_metascoreText", global::MenuScene.Ui<Text>(popupObject, "Metascore"));
        TestSetup.Set(popup, "m_statsLayout", global::MenuScene.Ui<Image>(popupObject, "Stats").transform);
        TestSetup.Set(popup, "m_additionalModules", new GearDetailsModule[0]);
        popupObject.SetActive(false);
        return popup;
    }

    /// <summary>
    /// Boot scene 0 (the start's scene, with the global data and its saves), then the Menu scene's card data and
    /// menu system (with its hero and gear details popup), woken as the scene loads.
    /// </summary>
    static MightyMenuSystem MenuScene(out Button equip)
    {
        Example.BootScene.Build();
        // The button sound the buttons play, as the boot scene's shared audio and its sound player prefab hold it.
        GameObject soundPlayer = MainProcess.Instance.SharedAudio.SoundPlayerSinglePoolable;
        TestSetup.Set(soundPlayer.GetComponent<SoundPlayerSingle>(), "m_AudioSource", soundPlayer.GetComponent<AudioSource>());
        var click = ScriptableObject.CreateInstance<SoundData>();
        // One clip of 4410 samples, one channel, at 44100 Hz, which is a tenth of a second of
        // sound.
        click.m_Sounds = new List<AudioClip> { AudioClip.Create("click", 4410, 1, 44100, false) };
        click.m_SoundSourceData = ScriptableObject.CreateInstance<SoundSourceData>();
        click.m_SoundPlayerData = ScriptableObject.CreateInstance<SoundPlayerSingleData>();
        TestSetup.Set(MainProcess.Instance.SharedAudio, "m_buttonReleased", click);
        // Five frames run while only the boot scene exists, before any Menu scene object is
        // created.
        PlayerLoop.Run(5);
        // An inactive parent that keeps the card prefab and the better-marker prefab from running
        // in the scene.
        GameObject assets = Child(null, "(assets)");
        assets.SetActive(false);

        GameObject cardDataObject = Child(null, "MightyCardData");
        // Kept inactive until every field is set. Activating it at the end wakes it, as loading
        // the scene would.
        cardDataObject.SetActive(false);
        var cardData = cardDataObject.AddComponent<MightyCardData>();
        cardData.m_mightyCardPrefab = global::MenuScene.CardPrefab(assets);
        cardData.m_materialThumbnails = new List<MightyCardData.MaterialThumbnail>();

        GameObject menuObject = Child(null, "MenuSystem");
        menuObject.SetActive(false);
        var menu = menuObject.AddComponent<MightyMenuSystem>();
        GameObject hero = MenuHero();
        TestSetup.Set(hero.AddComponent<MenuCharacter>(), "m_characterMaterial", new Material((Shader)null));
        TestSetup.Set(menu, "m_playerGameObject", hero);
        TestSetup.Set(menu, "m_backButton", global::MenuScene.Ui<Button>(menuObject, "Back"));
        TestSetup.Set(menu, "m_mailButton", global::MenuScene.Ui<Button>(menuObject, "Mail").gameObject);
        TestSetup.Set(menu, "m_castles", Child(menuObject, "Castles"));
        TestSetup.Set(menu, "m_betterMarkerPrefab", global::MenuScene.Ui<Image>(assets, "BetterMarker").gameObject);
        // Each marker field gets an Image child named after the field without its m_ prefix. For
        // example, Substring(2) turns m_heroButtonBetterMarker into heroButtonBetterMarker.
        foreach (string marker in new[] { "m_heroButtonBetterMarker", "m_questButtonBetterMarker", "m_shopButtonBetterMarker", "m_dailyQuestButtonBetterMarker" })
            TestSetup.Set(menu, marker, global::MenuScene.Ui<Image>(menuObject, marker.Substring(2)).transform);
        // Level-up data is the resource at Data/LevelUps/LevelUpsData, loaded rather than built
        // here.
        TestSetup.Set(menu, "m_levelUpsData", Resources.Load<MightyLevelUpsData>("Data/LevelUps/LevelUpsData"));
        GearDetailsPopup popup = DetailsPopup(menuObject, out equip);
        TestSetup.Set(menu, "m_gearDetailsPopup", popup);
        // Uses reflection over ListGearStatsUiDescription to give every public field of the menu's
        // list a description named after that field.
        foreach (FieldInfo stat in typeof(ListGearStatsUiDescription).GetFields())
            stat.SetValue(menu.GearStatsUiDescriptionList, new GearStatUiDescription { name = stat.Name });

        cardDataObject.SetActive(true);
        menuObject.SetActive(true);
        return menu;
    }

    [Fact]
    public void AGearCardAndItsDetailsShowTheGearsVisualAndEquipPutsItOnTheMenuHero()
    {
        TestSetup.FreshPlayer();
        MightyMenuSystem menu = MenuScene(out Button equip);
        MightyPlayerProfile profile = MightyGlobalData.Instance.PlayerProfile;
        // A 3-star Fire helmet whose visual GUID is Stuff_Helmet_Fire. The popup is expected to
        // name it Fire Helmet.
        Gear helmet = GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.Helmet, "Stuff_Helmet_Fire", GearElement.Fire);
        // Stashed first, because the test later expects it to be the stash's equipped helmet.
        profile.Stash.AddStuffToStash(helmet);

        MightyCard card = MightyCardData.InstantiateMightyCard();
        card.SetCardData(helmet, MightyCard.AdditionalFlag.None, CardType.Full, DropRarity.Common);
        // Index 0, and only the Equip feature is offered.
        GearDetailsPopup.ShowGearPopup(helmet, 0, GearDetailsPopup.AvailableFeatures.Equip);

        Assert.True(TestSetup.Get<Image>(card, "m_thumbnail").gameObject.activeSelf);
        Assert.True(TestSetup.Get<GameObject>(card, "m_starsGameObject").activeSelf);

        Assert.True(menu.GearDetailsPopup.gameObject.activeSelf);
        Assert.Equal("Fire Helmet", TestSetup.Get<Text>(menu.GearDetailsPopup, "m_gearNameText").text);

        // Invoking onClick runs the button's listeners at once, with no input or frame needed.
        equip.onClick.Invoke();

        // Equip must close the popup and reach three places: the stash's equipped helmet slot, the
        // hero's equipment with the helmet's visual GUID, and the hero's visual object for that
        // slot.
        Assert.False(menu.GearDetailsPopup.gameObject.activeSelf);
        Assert.Same(helmet, profile.Stash.GetEquippedGear(GearSlot.Helmet));
        Assert.Equal("Stuff_Helmet_Fire", menu.Player.EquipmentComponent.GearEquipment[GearSlot.Helmet].VisualGUID);
        Assert.True(menu.Player.VisualComponent.VisualEquipment[GearSlot.Helmet].activeSelf);
    }
}
