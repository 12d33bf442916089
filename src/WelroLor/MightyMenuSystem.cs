/*
 * Runs the main menu scene as one singleton component. It wires the serialized UI, the 3D menu
 * character and pet, and the menu animators, and refreshes the header, castles, markers and
 * buttons from the player profile held by MightyGlobalData. Navigation runs through animator
 * triggers: ShowMenuFromFooterButton sets one trigger on every animator in m_menuAnimators and
 * records it in m_currentState, and the StateCompleteNotifier callbacks bound in Awake run a
 * page's setup only after every animator has reported that same state complete. A list of
 * HistoryCallback entries drives both the on-screen back button and the Android back key. Awake
 * builds the internal objects, but Start disables the component, so Update does nothing until
 * ManualStart has run. Starting a quest checks the equipment and the stash, blocks input and
 * requests a fade whose freeze callback loads the loading scene.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// The required MenuTouchZone is what Awake fetches into m_scrollZone, so that lookup can rely
    /// on the component being present.
    /// </summary>
    [RequireComponent(typeof(MenuTouchZone))]
    public sealed class MightyMenuSystem : SingletonMonoBehaviour<MightyMenuSystem>
    {
        #region Constructors

        /// <summary>
        /// Keeps other code from creating the component with new; the instance is the component
        /// placed on the scene object.
        /// </summary>
        private MightyMenuSystem() { }

        #endregion

        #region Errors

        /// <summary>
        /// Result of the quest start checks; None is the only value that lets StartQuest go ahead,
        /// and each other value selects a popup in CheckCanStartQuestOrRaiseErrorPopup.
        /// </summary>
        public enum CanStartStoryQuestError
        {
            None,
            NoWeaponEquipped,
            StashFull,
            MetascoreTooLow,
        }

        /// <summary>
        /// The order matters: the int value of each member indexes s_dungeonDifficultyTexts and
        /// matches the threshold indices used by ComputeDungeonMetascoreDifficulty, with Impossible
        /// last.
        /// </summary>
        public enum DungeonMetascoreDifficulty
        {
            Easy,
            Normal,
            Hard,
            Impossible
        }

        #endregion

        #region Fields

        [SerializeField, Header("Cameras")]
        private Camera m_menuCameraUI;

        [Header("Error Popup"), SerializeField]
        private MightyErrorPopup m_errorPopup;
        /// <summary>
        /// Taken from MightyGlobalData in ManualStart rather than serialized; ManualStart throws if
        /// the global data has none.
        /// </summary>
        private FadeOverlay m_fadeOverlay;
        /// <summary>
        /// Also taken from MightyGlobalData in ManualStart; StartQuest requests the quest start
        /// fade through it.
        /// </summary>
        private MightyFancyFadeOverlay m_fancyFade;

        [SerializeField, Header("Header refs")]
        private Text m_GoldText;
        [SerializeField]
        private Button m_GoldButton;
        [SerializeField]
        private Text m_GemsText;
        [SerializeField]
        private Button m_GemsButton;
        [SerializeField]
        private Text m_PlayerLevelText;
        [SerializeField]
        private Image m_XpBarFill;
        /// <summary>
        /// Refreshed at the end of UpdateFromPlayerProfile; UpdateHomeUI gates its Button on
        /// completion of the primary tutorial.
        /// </summary>
        [SerializeField]
        private EnergyWidgetHolder m_energyUI;
        [SerializeField]
        private Button m_stashButton;
        /// <summary>
        /// Fetched from m_stashButton and started in ManualStart.
        /// </summary>
        private StashButton m_stashButtonComp;

        [Header("Player 3D"), SerializeField]
        private GameObject m_playerGameObject;
        [SerializeField]
        private Transform m_playerBaseSpot;
        /// <summary>
        /// Taken from m_playerGameObject in Awake, and added to it there if it is missing, so the
        /// rest of the class can use it without null checks.
        /// </summary>
        private MenuCharacter m_player;
        /// <summary>
        /// Created on the first RefreshPet call and reused after that; later calls only switch its
        /// visual.
        /// </summary>
        private PetCharacter m_petCharacter;

        [Header("Pet"), SerializeField]
        private Transform m_petBaseSpot;

        [Header("Better Markers"), SerializeField]
        private GameObject m_betterMarkerPrefab;
        [SerializeField]
        private RectTransform m_questButtonBetterMarker;
        [SerializeField]
        private RectTransform m_heroButtonBetterMarker;
        [SerializeField]
        private RectTransform m_shopButtonBetterMarker;
        [SerializeField]
        private RectTransform m_dailyQuestButtonBetterMarker;
        /// <summary>
        /// Instances of m_betterMarkerPrefab made in Awake as stretched children of the
        /// RectTransforms above; they start hidden and the Update*BetterMarker and quest marker
        /// methods toggle them.
        /// </summary>
        private GameObject m_questBetterMarker;
        private GameObject m_heroBetterMarker;
        private GameObject m_shopBetterMarker;
        private GameObject m_dailyQuestBetterMarker;
        /// <summary>
        /// True when at least one skill slot is empty (CheckEmptySkill) or when a level-up in
        /// UnlockLevelUpRewards unlocked a skill; it drives the hero button marker.
        /// </summary>
        private bool m_hasEmptySkill;
        private MenuTouchZone m_scrollZone;

        [Header("Castles canvas"), SerializeField]
        private GameObject m_castles;
        /// <summary>
        /// Collected in Awake from every MenuCastleStory under m_castles; GetMenuCastle searches
        /// this array.
        /// </summary>
        private MenuCastleStory[] m_menuCastles;
        [SerializeField]
        private GameObject m_castleCanvas;
        [SerializeField]
        private GameObject m_levelSelectionCanvas;
        [SerializeField]
        private GameObject m_menuQuestBriefingInstance;

        [Header("Level ups"), SerializeField]
        private LevelUpPopup m_levelUpPopup;
        /// <summary>
        /// Built in Awake from the serialized m_levelUpsData; UnlockLevelUpRewards goes through it
        /// level by level.
        /// </summary>
        private MightyLevelUpManager m_levelUpManager;
        [SerializeField]
        private MightyLevelUpsData m_levelUpsData;

        [SerializeField, Header("Level complete UI")]
        private LevelCompleteUI m_levelCompleteUI;

        [Header("Audio"), SerializeField]
        private MenuAudio m_menuAudio;

        [SerializeField, Header("History")]
        private Button m_backButton;
        /// <summary>
        /// Bound to HistoryPop in Awake; HistoryPush installs it as the Android back key callback.
        /// </summary>
        private AndroidBackButtonCallback m_androidCallback;
        /// <summary>
        /// Cached delegate for SectionHistoryCallback, so each campaign or event history push
        /// reuses one instance.
        /// </summary>
        private HistoryCallback m_sectionHistoryCallback;
        /// <summary>
        /// Cached delegate for QuestSelectionHistoryCallback; ShowQuestSelection installs it on the
        /// touch zone and ReleaseStoryQuestSelectionAbortCallback compares against it.
        /// </summary>
        private InputMoveCallback m_questSelectionHistoryCallback;

        [Header("Mail"), SerializeField]
        private GameObject m_mailButton;

        [Header("Daily Quest"), SerializeField]
        private Button m_dailyQuestButton;

        [SerializeField, Header("Sell/Recycle")]
        private GearSellPopupUI m_gearSellPopupUI;
        [SerializeField]
        private GearRecycledPopupUI m_gearRecycledPopupUI;

        [SerializeField, Header("Currency sprites")]
        private Sprite m_softCurrencyTexture;
        [SerializeField]
        private Sprite m_hardCurrencyTexture;
        [SerializeField]
        private Sprite m_hardGachaKeyTexture;
        [SerializeField]
        private Sprite m_eventGachaKeyTexture;
        [SerializeField]
        private Sprite m_guildGachaKeyTexture;
        [SerializeField]
        private Sprite m_xpTexture;
        [SerializeField]
        private Sprite m_energyTexture;

        [SerializeField, Header("Shop")]
        private PurchaseInfoPopup m_purchaseInfoPopup;
        [SerializeField]
        private TipsMenu m_tipsMenu;

        [SerializeField, Header("GearDetailsPopup")]
        private GearDetailsPopup m_gearDetailsPopup;

        [Header("Time limited event"), SerializeField]
        private Button m_questMenuEventButton;
        [SerializeField]
        private MenuDailyLimitedCastle m_menuDailyLimitedCastle;
        /// <summary>
        /// Built in Awake around m_menuDailyLimitedCastle; the Event menu state shows and hides its
        /// castle menu.
        /// </summary>
        private MenuTimeLimitedEvent m_menuTimeLimitedEvent;

        [Header("Manager refs"), SerializeField]
        private MenuVariationManager m_menuVariationManager;
        [SerializeField]
        private GachaManager m_gachaManager;

        [Header("UI References"), SerializeField]
        private MenuEquipmentList m_equipmentList;

        [SerializeField, Header("Stash")]
        private StashMenu m_stashMenu;
        [SerializeField]
        private ConfirmMassRecyclePopup m_confirmMassRecyclePopup;
        [SerializeField]
        private MassRecycleResultPopup m_massRecycleResultPopup;

        /// <summary>
        /// Applied to every child Image of a footer-related button when UpdateHomeUI disables it,
        /// and removed again (set to null) when the button is enabled.
        /// </summary>
        [SerializeField, Header("Unclassified")]
        private Material m_greyscaleUIMaterial;
        /// <summary>
        /// EnableInputs and DisableInputs toggle its blocksRaycasts, so UI under this group stops
        /// getting clicks while a quest is starting.
        /// </summary>
        [SerializeField]
        private CanvasGroup m_UICanvasGroup;
        [SerializeField]
        private MenuDailyQuest m_DailyQuestMenu;
        [SerializeField]
        private StoryObjectiveTooltip m_tooltip;
        [SerializeField]
        private MightyMetagame m_mightyMetagame;
        [SerializeField]
        private FusionMenu m_fusionMenu;
        [SerializeField]
        private FilterGearsPopup m_filterGearsPopup;
        [SerializeField]
        private EnergyPopup m_energyPopup;
        [SerializeField]
        private WaitingPopup m_waitingPopup;

        private MenuHero m_menuHero;
        private GuildMenu m_guildMenu;
        private MenuShop m_menuShop;
        /// <summary>
        /// Sub-page type recorded by ShowMenuFromFooterButton and handed to the hero or guild page
        /// once their menu state completes; null means no specific sub-page.
        /// </summary>
        private Type m_pageSubState;

        private const string c_betterMarkerBumpAnimationTrigger = "GoodStat";

        [SerializeField]
        private GraphicRaycaster m_menuGraphicRaycaster;

        #endregion

        #region Properties

        public Camera MenuCameraUI { get { return m_menuCameraUI; } }
        public MightyErrorPopup ErrorPopup { get { return m_errorPopup; } }
        public FadeOverlay FadeOverlay { get { return m_fadeOverlay; } }
        /// <summary>
        /// Fade settings used by StartQuest; Awake points its startFreezeCallback at
        /// StartLoadingScene.
        /// </summary>
        public FancyFadeData FadeStartQuest { get { return m_fadeStartQuest; } }
        public MightyFancyFadeOverlay FancyFade { get { return m_fancyFade; } }
        public NumberFormatter.NumberFormat MetascoreTextFormat { get { return m_metascoreTextFormat; } }
        public MenuCharacter Player { get { return m_player; } }
        public PetCharacter Pet { get { return m_petCharacter; } }
        /// <summary>
        /// Returns m_hasEmptySkill, which is also true when a skill slot is merely empty, not only
        /// after an unlock.
        /// </summary>
        public bool HasUnlockedSkill { get { return m_hasEmptySkill; } }
        public MenuTouchZone MenuTouchZone { get { return m_scrollZone; } }
        public MenuCastleStory[] MenuCastles { get { return m_menuCastles; } }
        public GameObject CastleCanvas { get { return m_castleCanvas; } }
        public GameObject LevelSelectionCanvas { get { return m_levelSelectionCanvas; } }
        public StatsComponent PlayerStats { get { return m_playerStats; } }
        public LevelUpPopup LevelUpPopup { get { return m_levelUpPopup; } }

        /// <summary>
        /// Advances a local counter and shows the level-up popup with it, without changing the
        /// profile; starting from m_fakeLevel = 1, the first call shows level 2.
        /// </summary>
        public void TestLevelUp()
        {
            m_fakeLevel++;
            LevelUpPopup.ShowPopup(m_fakeLevel, () => { });
        }
        public MightyLevelUpManager LevelUpManager { get { return m_levelUpManager; } }
        public LevelCompleteUI LevelCompleteUI { get { return m_levelCompleteUI; } }
        public MenuAudio MenuAudio { get { return m_menuAudio; } }
        /// <summary>
        /// Read from MainProcess on each access rather than cached, so it needs MainProcess to
        /// exist.
        /// </summary>
        public SharedAudio SharedAudio { get { return MainProcess.Instance.SharedAudio; } }
        public MightyMenuPoolManager PoolManager { get { return m_poolManager; } }
        public GearSellPopupUI GearSellPopupUI { get { return m_gearSellPopupUI; } }
        public GearRecycledPopupUI GearRecycledPopupUI { get { return m_gearRecycledPopupUI; } }
        public RecycleDropManager RecycleDropManager { get { return m_recycleDropManager; } }
        public Sprite SoftCurrencyTexture { get { return m_softCurrencyTexture; } }
        public Sprite HardCurrencyTexture { get { return m_hardCurrencyTexture; } }
        public Sprite HardGachaKeyTexture { get { return m_hardGachaKeyTexture; } }
        public Sprite EventGachaKeyTexture { get { return m_eventGachaKeyTexture; } }
        public Sprite GuildGachaKeyTexture { get { return m_guildGachaKeyTexture; } }
        public Sprite XpTexture { get { return m_xpTexture; } }
        public Sprite EnergyTexture { get { return m_energyTexture; } }

        public void ShowTipsPage()
        {
            m_tipsMenu.ShowTips();
        }

        public GearDetailsPopup GearDetailsPopup { get { return m_gearDetailsPopup; } }
        public MenuTimeLimitedEvent MenuTimeLimitedEvent { get { return m_menuTimeLimitedEvent; } }
        public MenuVariationManager MenuVariationManager { get { return m_menuVariationManager; } }
        public GachaManager GachaManager { get { return m_gachaManager; } }
        public MenuEquipmentList EquipmentPage { get { return m_equipmentList; } }
        public StashMenu StashMenu { get { return m_stashMenu; } }
        public ConfirmMassRecyclePopup ConfirmMassRecyclePopup { get { return m_confirmMassRecyclePopup; } }
        public MassRecycleResultPopup MassRecycleResultPopup { get { return m_massRecycleResultPopup; } }
        public FusionMenu FusionMenu { get { return m_fusionMenu; } }
        public FilterGearsPopup FilterGearsPopup { get { return m_filterGearsPopup; } }
        public EnergyPopup EnergyPopup { get { return m_energyPopup; } }
        public WaitingPopup WaitingPopup { get { return m_waitingPopup; } }

        public MenuHero HeroPage { get { return m_menuHero; } }
        /// <summary>
        /// The hero page registers itself here; until it does HeroPage is null, which
        /// ShowMenuFromFooterButton checks before use.
        /// </summary>
        public void RegisterHeroPage(MenuHero page) { m_menuHero = page; }

        public GuildMenu GuildMenu { get { return m_guildMenu; } }
        /// <summary>
        /// The guild page registers itself here; ShowMenuFromFooterButton calls HideMenus on it
        /// without a null check whenever the target is not Guild.
        /// </summary>
        public void RegisterGuildPage(GuildMenu page) { m_guildMenu = page; }

        public MenuShop MenuShop { get { return m_menuShop; } }
        /// <summary>
        /// The shop registers itself here; UpdateShopButtonBetterMarker and the shop show/hide
        /// calls use it without a null check, and ManualStart reaches the marker update, so
        /// registration must come first.
        /// </summary>
        public void RegisterMenuShop(MenuShop shop) { m_menuShop = shop; }

        #endregion

        #region User Interface Updaters

        /// <summary>
        /// Full refresh of the menu from the saved profile. The order matters: UpdateHomeUI sets
        /// the shop button's interactable flag, which UpdateShopButtonBetterMarker then reads as
        /// its tutorial gate. The hero marker is not touched here; it follows equipment changes
        /// through UpdatePlayerEquipment.
        /// </summary>
        public void UpdateFromPlayerProfile()
        {
            UpdateCurrencyUI();
            UpdateExperienceUI();
            UpdateCastleUI();
            UpdateMailUI();
            UpdateHomeUI();

            CheckEmptySkill();
            RefreshQuestNotificationMarker();
            UpdateShopButtonBetterMarker();
            m_energyUI.Refresh();
        }

        /// <summary>
        /// Entry point for equipment changes, such as the preset switch in SetEquipmentPreset; it
        /// rebuilds the character and stats from the local stash.
        /// </summary>
        public void OnPlayerEquipmentChanged()
        {
            UpdatePlayerEquipment();
        }

        /// <summary>
        /// Copies the equipped gear from the local stash, re-equips the menu character, recomputes
        /// stats and then notifies PlayerEquipmentChangedListeners. The stats listeners therefore
        /// fire before the equipment listeners.
        /// </summary>
        public void UpdatePlayerEquipment()
        {
            Gear[] equipment;
            MightyGlobalData.Instance.PlayerProfile.Stash.CloneEquippedStuff(out equipment);
            UpdatePlayerEquipment(equipment, true);

            // HashSet enumeration throws InvalidOperationException if the set changes during the
            // loop, so a listener must not add or remove listeners while it is being notified.
            using (var enumerator = PlayerEquipmentChangedListeners.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var listener = enumerator.Current;
                    listener();
                }
            }
        }

        /// <summary>
        /// Shared by the local stash path and UpdateFromOnlineProfile: it dresses the menu
        /// character with the given gear, updates the hero marker and resets m_playerStats from the
        /// equipment's stats before broadcasting them.
        /// </summary>
        public void UpdatePlayerEquipment(Gear[] equipment, bool isLocalPlayer)
        {
            m_player.EquipStuff(equipment);

            UpdateHeroButtonBetterMarker();

            // Stats are rebuilt from the character's equipment component after EquipStuff, so they
            // describe the gear just applied.
            m_playerStats.Reset(m_player.EquipmentComponent.EquipmentStats);

            OnPlayerStatsUpdated();
        }

        /// <summary>
        /// Passes the shared m_playerStats instance to every registered listener.
        /// </summary>
        private void OnPlayerStatsUpdated()
        {
            using (var enumerator = PlayerStatsListeners.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var listener = enumerator.Current;
                    listener(m_playerStats);
                }
            }
        }

        /// <summary>
        /// Reads the current XP, the XP for the next level and the level from the profile, then
        /// updates the bar and the label.
        /// </summary>
        public void UpdateExperienceUI()
        {
            uint xp = MightyGlobalData.Instance.PlayerProfile.Experience.CurrentExperience;
            uint xpToNextLevel = MightyGlobalData.Instance.PlayerProfile.Experience.ExperienceToNextLevel;
            ushort playerLevel = MightyGlobalData.Instance.PlayerProfile.Experience.CurrentLevel;

            UpdateExperienceCounter(xp, xpToNextLevel);
            UpdatePlayerLevelText(playerLevel);
        }

        /// <summary>
        /// The level is formatted into m_playerLevelTextFormat as argument {0}, and the second
        /// placeholder {1} receives an empty string.
        /// </summary>
        public void UpdatePlayerLevelText(ushort playerLevel)
        {
            m_PlayerLevelText.text = string.Format(m_playerLevelTextFormat, playerLevel, string.Empty);
        }

        /// <summary>
        /// The bar fill is the ratio of current XP to XP needed; for example 250 of 1000 gives a
        /// fill of 0.25.
        /// </summary>
        public void UpdateExperienceCounter(uint xp, uint xpToNextLevel)
        {
            m_XpBarFill.fillAmount = (float)xp / (float)xpToNextLevel;
        }

        /// <summary>
        /// Shows soft and hard currency in the header using their serialized number formats, then
        /// gates the two buy buttons on the free gacha tutorial.
        /// </summary>
        public void UpdateCurrencyUI()
        {
            var resourcesPack = MightyGlobalData.Instance.PlayerProfile.Resources;

            uint goldCount = resourcesPack.SoftCurrency;
            uint gemsCount = resourcesPack.HardCurrency;

            UpdateGoldCounter(goldCount);
            UpdateGemsCounter(gemsCount);

            var tutoMgr = MightyTutorialManager.Instance;
            // Buying from the header opens only once the OpenGachaFree tutorial step is done or is
            // currently running.
            bool isBuyEnabled = tutoMgr.IsTutorialCompleted(TutorialPrimary.OpenGachaFree) || tutoMgr.IsPrimaryTutorialRunning(TutorialPrimary.OpenGachaFree);
            m_GoldButton.interactable = isBuyEnabled;
            m_GemsButton.interactable = isBuyEnabled;
        }

        /// <summary>
        /// Formats with m_gemsTextFormat through NumberFormatter.
        /// </summary>
        public void UpdateGemsCounter(uint gemsCount)
        {
            m_GemsText.text = NumberFormatter.Format(gemsCount, m_gemsTextFormat);
        }

        public void UpdateGoldCounter(uint goldCount)
        {
            string resultGolds = NumberFormatter.Format(goldCount, m_goldTextFormat);
            m_GoldText.text = resultGolds;
        }

        /// <summary>
        /// Without an online profile the mail button is only disabled, and its label keeps whatever
        /// text it had.
        /// </summary>
        public void UpdateMailUI()
        {
            MightyPlayerProfile profile = MightyGlobalData.Instance.PlayerProfile;
            MightyOnlineProfile onlineProfile = profile.OnlineProfile;

            if (onlineProfile == null)
            {
                m_mailButton.GetComponent<Button>().interactable = false;
                return;
            }

            int numberOfUnreadMails = onlineProfile.UnreadMessageCount;

            // The unread count is shown only when above zero; zero clears the label so no badge
            // number appears.
            m_mailButton.GetComponentInChildren<Text>().text = (numberOfUnreadMails > 0) ? Convert.ToString(numberOfUnreadMails) : string.Empty;
            m_mailButton.GetComponent<Button>().interactable = true;
        }

        /// <summary>
        /// Shows each story castle only if the profile has it unlocked, then turns the castle
        /// billboards toward the camera.
        /// </summary>
        public void UpdateCastleUI()
        {
            // Get castle info from profile
            MightyPlayerProfile profile = MightyGlobalData.Instance.PlayerProfile;
            // The castle list comes from the metagame's story data, which ManualStart initializes
            // through InitializeStoryData.
            var castles = m_mightyMetagame.m_storyCastles;
            for (int i = 0; i < castles.Count; i++)
            {
                castles[i].menuCastle.SetVisible(profile.IsStoryCastleUnlocked(castles[i].castleData.CastleId));
            }

            UpdateCastleUI_Billboards();
        }

        /// <summary>
        /// Uses Camera.main, so a camera tagged MainCamera must exist when this runs.
        /// </summary>
        public void UpdateCastleUI_Billboards()
        {
            var camPos = Camera.main.transform.position;
            var castles = m_mightyMetagame.m_storyCastles;
            for (int i = 0; i < castles.Count; i++)
            {
                castles[i].menuCastle.UpdateBillboards(camPos);
            }
        }

        /// <summary>
        /// Applies the tutorial gates to the home buttons. The daily quest button opens once that
        /// tutorial is done or running, while the event and shop buttons wait for it to be
        /// completed. The energy widget and the stash wait for the whole primary tutorial.
        /// </summary>
        public void UpdateHomeUI()
        {
            var tutoMgr = MightyTutorialManager.Instance;
            bool isTutoCompleted = tutoMgr.IsPrimaryTutorialCompleted();

            bool isDailyQuestTutoCompleted = tutoMgr.IsTutorialCompleted(TutorialPrimary.DailyQuest);
            bool isDailyQuestTutoRunning = tutoMgr.IsPrimaryTutorialRunning(TutorialPrimary.DailyQuest);
            // The previous interactable states are kept so the greyscale material below is swapped
            // only when a state actually changes, instead of walking the child images on every
            // refresh.
            bool dailyQuestEnabledBefore = m_dailyQuestButton.interactable;
            m_dailyQuestButton.interactable = isDailyQuestTutoCompleted || isDailyQuestTutoRunning;
           
            bool eventEnabledBefore = m_questMenuEventButton.interactable;
            m_questMenuEventButton.interactable = isDailyQuestTutoCompleted;
           
            Material consideredMaterial = null;
            Image[] images = null;
            if (dailyQuestEnabledBefore != m_dailyQuestButton.interactable)
            {
                // A null material brings the Image back to its default look; the greyscale one
                // marks the button as locked.
                consideredMaterial = (m_dailyQuestButton.interactable ? null : m_greyscaleUIMaterial);
                images = m_dailyQuestButton.GetComponentsInChildren<Image>();
                foreach (var image in images)
                {
                    image.material = consideredMaterial;
                }
            }
            if (eventEnabledBefore != m_questMenuEventButton.interactable)
            {
                consideredMaterial = (m_questMenuEventButton.interactable ? null : m_greyscaleUIMaterial);
                images = m_questMenuEventButton.GetComponentsInChildren<Image>();
                foreach (var image in images)
                {
                    image.material = consideredMaterial;
                }
            }

            // This flag is read back by UpdateShopButtonBetterMarker as its tutorial gate.
            m_footerButtonReferences.ShopButton.interactable = isDailyQuestTutoCompleted;
            Button playerEnergyWidgetButton = m_energyUI.GetComponent<Button>();
            playerEnergyWidgetButton.interactable = isTutoCompleted;
            m_stashButton.interactable = isTutoCompleted;
        }

        #endregion

        #region Quest Selection

        /// <summary>
        /// Every animator here receives each menu trigger, and their count is the number of
        /// completion reports CheckStateCalledCounter waits for.
        /// </summary>
        [SerializeField, Header("Menu animation")]
        private List<Animator> m_menuAnimators = new List<Animator>();

        /// <summary>
        /// Name of the last trigger sent by SetTriggerOnAnimators; completion callbacks for any
        /// other state are ignored. The menu starts on Home.
        /// </summary>
        private string m_currentState = "Home";
        /// <summary>
        /// Completion reports received for m_currentState; SetTriggerOnAnimators resets it to zero
        /// for each new trigger.
        /// </summary>
        private int m_stateCompleteCalled;

        private FancyFadeData m_fadeStartQuest = new FancyFadeData(1.0f, 0.0f, 1.0f);

        /// <summary>
        /// Quest to preselect when the Quest or Event menu state completes; ShowStoryQuestBriefing
        /// and ShowDailyLimitedCastleQuestBriefing set it, and the completion handlers reset it to
        /// a default value after use.
        /// </summary>
        private LevelDescriptionData m_nextStoryLevel;

        #endregion

        #region Player stats

        /// <summary>
        /// Receives the player as its target on the Home, Hero and Equip states and null on the
        /// others; Update ticks it, and DisableInputs removes it from ControlManager.
        /// </summary>
        [SerializeField]
        private MightyRotationController m_rotationController = new MightyRotationController();
        [SerializeField]
        private NumberFormatter.NumberFormat m_goldTextFormat = NumberFormatter.NumberFormat.BigNumber;
        [SerializeField]
        private NumberFormatter.NumberFormat m_gemsTextFormat = NumberFormatter.NumberFormat.BigNumber;

        /// <summary>
        /// Two placeholders: {0} takes the level with the D format and {1} is filled with an empty
        /// string by UpdatePlayerLevelText.
        /// </summary>
        [SerializeField]
        private string m_playerLevelTextFormat = "<color=#05DA8B>Lv.{0:D}{1}</color>";
        [SerializeField]
        private NumberFormatter.NumberFormat m_metascoreTextFormat = NumberFormatter.NumberFormat.Separators;
        [Header("Player stats")]
        public ListGearStatsUiDescription GearStatsUiDescriptionList = new ListGearStatsUiDescription();
        /// <summary>
        /// Called with m_playerStats each time the equipment stats are rebuilt; a HashSet keeps one
        /// entry per delegate.
        /// </summary>
        public HashSet<Action<StatsComponent>> PlayerStatsListeners = new HashSet<Action<StatsComponent>>();
        /// <summary>
        /// Called after the local stash equipment is reapplied in UpdatePlayerEquipment(), but not
        /// when UpdateFromOnlineProfile shows another profile's gear.
        /// </summary>
        public HashSet<Action> PlayerEquipmentChangedListeners = new HashSet<Action>();

        /// <summary>
        /// One instance reused for the whole menu; UpdatePlayerEquipment resets it in place rather
        /// than replacing it, so listeners can keep the reference.
        /// </summary>
        private StatsComponent m_playerStats = new StatsComponent();

        #endregion

        #region History Management

        /// <summary>
        /// Counter used only by TestLevelUp.
        /// </summary>
        private uint m_fakeLevel = 1;

        /// <summary>
        /// Trigger names passed to ShowMenuFromFooterButton; each value equals the MenuStateNames
        /// entry of the same name, which is how CheckStateCalledCounter matches the trigger to the
        /// completed state.
        /// </summary>
        public static class FooterButtons
        {
            public const string Home = "Home";
            public const string Quest = "Quest";
            public const string Event = "Event";
            public const string Hero = "Hero";
            public const string Shop = "Shop";
            public const string Guild = "Guild";
            public const string More = "More";
        }

        /// <summary>
        /// Serialized footer buttons; ShopButton's interactable flag doubles as the shop tutorial
        /// gate.
        /// </summary>
        [Serializable]
        public struct FooterButtonReferencesContainer
        {
            public Button HomeButton;
            public Button QuestButton;
            public Button HeroButton;
            public Button ShopButton;
            public Button GuildButton;
            public Button MoreButton;
        }

        /// <summary>
        /// Must match the animator state names and the StateName set on their notifier behaviours;
        /// SetStateCompleteNotifiers and SetStateExitNotifiers bind handlers by these strings.
        /// </summary>
        public static class MenuStateNames
        {
            public const string Home = "Home";
            public const string Quest = "Quest";
            public const string Event = "Event";
            public const string Hero = "Hero";
            public const string Equip = "Equip";
            public const string Shop = "Shop";
            public const string Guild = "Guild";
            public const string More = "More";
            public const string FromEquipToHero = "BackToHero";
            public const string DropOpening_Start = "DropOpening_Start";
            public const string DropOpening_ZoomOnChest = "DropOpening_ZoomOnChest";
            public const string DropOpening_PlaceForOpening = "DropOpening_PlaceForOpening";
            public const string DropOpening_UnzoomFromChest = "DropOpening_UnzoomFromChest";
            public const string DropOpening_MoveToVictory = "DropOpening_MoveToVictory";
            public const string DropOpening_Final = "DropOpening_Final";
        }

        /// <summary>
        /// Indices into the single m_historyCallbacks list, passed to HistoryPush. Values restart
        /// at zero per menu because each menu starts its own history from the bottom of the list,
        /// so pushing level 0 replaces the whole history.
        /// </summary>
        public static class HistoryLevel
        {
            // Campaign menu
            public const int Campaign = 0;
            public const int QuestBriefing = 1;
            // Equipment menu
            public const int MenuEquipment = 0;
            public const int EquipmentList = 1;
            public const int GearDetailsPopup = 2;
            public const int FusionMenu = 3;
            // Stash menu
            public const int StashMenu = 0;
            // Shop
            public const int MenuShopPackDescription = 0;
            public const int MenuShopErrorPopup = 1;
            // Daily quest
            public const int MenuDailyQuest = 0;

            public const int DropOpeningGearPopup = 0;
        }

        /// <summary>
        /// Back-navigation stack; the last entry is the one HistoryPop runs.
        /// </summary>
        private List<HistoryCallback> m_historyCallbacks = new List<HistoryCallback>(5);
        #endregion

        #region Drop popup tracker

        [SerializeField]
        private RecycleDropManager m_recycleDropManager = new RecycleDropManager();

        #endregion

        #region Listeners

        /// <summary>
        /// Reused buffer for UpdateShopButtonBetterMarker, which clears it after each count.
        /// </summary>
        private List<GachaShopPack> m_gachaShopPacksTemp = new List<GachaShopPack>();

        #endregion

        #region Manual updators

        /// <summary>
        /// Ticked from Update in reverse order; RegisterUpdatable ignores duplicates.
        /// </summary>
        private List<IManualUpdatable> m_manualUpdatables = new List<IManualUpdatable>();

        #endregion

        #region Tutorial
        [NonSerialized]
        private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();

        [SerializeField, Header("Tutorial requirements:")]
        private Button m_campaignButton;
        [SerializeField]
        private FooterButtonReferencesContainer m_footerButtonReferences;
        [SerializeField]
        private MenuSkills m_menuSkills;

        #endregion

#region Methods

        #region MonoBehaviour API

        /// <summary>
        /// Builds the objects the rest of the class relies on before any Start runs. ControlManager
        /// is initialized before controllables are added to it, and the animator notifiers are
        /// bound here so that state completions reach the handlers from the first trigger.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // --- Create common objects ---
            m_scrollZone = GetComponent<MenuTouchZone>();
            // Reuses a MenuCharacter already on the player object and adds one only when none is
            // present.
            m_player = m_playerGameObject.GetComponent<MenuCharacter>();
            if (m_player == null)
            {
                m_player = m_playerGameObject.AddComponent<MenuCharacter>();
            }

            ControlManager.Instance.Initialize();
            ControlManager.Instance.AddControllable(m_scrollZone);
            ControlManager.Instance.AddControllable(m_rotationController);
            // The tracking activity is registered only when tracking has already been initialized
            // at this point.
            if (MightyTrackingManager.Initialized)
            {
                ControlManager.Instance.AddControllable(MightyTrackingManager.TrackingActivity);
            }
            SetStateCompleteNotifiers();
            SetStateExitNotifiers();

            // When the quest start fade reaches its freeze point, the loading scene is requested
            // through StartLoadingScene.
            m_fadeStartQuest.startFreezeCallback = StartLoadingScene;

            CreateBetterMaker(m_heroButtonBetterMarker, out m_heroBetterMarker);
            CreateBetterMaker(m_questButtonBetterMarker, out m_questBetterMarker);
            CreateBetterMaker(m_shopButtonBetterMarker, out m_shopBetterMarker);
            CreateBetterMaker(m_dailyQuestButtonBetterMarker, out m_dailyQuestBetterMarker);

            // Castles are collected once here; castles added under m_castles later are not in the
            // array.
            m_menuCastles = m_castles.GetComponentsInChildren<MenuCastleStory>();

            m_sectionHistoryCallback = SectionHistoryCallback;
            m_questSelectionHistoryCallback = QuestSelectionHistoryCallback;

            m_levelUpManager = new MightyLevelUpManager(m_levelUpsData);

            // Starts disabled; UpdateMailUI enables it once an online profile exists.
            m_mailButton.GetComponent<Button>().interactable = false;
            m_androidCallback = HistoryPop;

            m_menuTimeLimitedEvent = new MenuTimeLimitedEvent(m_menuDailyLimitedCastle);
            
            // A child object named _Pools under this menu object becomes the parent for the pool
            // manager's objects.
            GameObject pools = new GameObject("_Pools");
            pools.transform.SetParent(transform);
            m_poolManager = new MightyMenuPoolManager();
            m_poolManager.Initialize(pools.transform);
        }

        /// <summary>
        /// Used as a quick exit for playmode gamedesign
        /// </summary>
        private void Start()
        {
            // Disabled until ManualStart, so Update does not tick the menu before it is set up;
            // outside the normal flow it stays off.
            enabled = false;
            if (MainProcess.IsCreated() && MainProcess.Instance.IsNormalFlow)
            {
                ManualStart();
            }
        }

        /// <summary>
        /// Second-stage setup, after Awake, that depends on global data, the profile and the
        /// registered pages. It enables the component and resets the Android back key, unlocks the
        /// first castle if needed, fetches the fade overlays, then refreshes pet, profile UI and
        /// equipment before starting the sub-menus. It throws if the global data has no
        /// FadeOverlay.
        /// </summary>
        public void ManualStart()
        {
            enabled = true;

            // Clears any callback left from earlier; HistoryPush installs HistoryPop when the
            // first history entry is added.
            MainProcess.Instance.AndroidBackButton.enabled = true;
            MainProcess.Instance.AndroidBackButton.Callback = null;

            // Story data must be ready before UpdateCastleUI reads the metagame's castle list
            // further down.
            m_mightyMetagame.InitializeStoryData();

            // Check if primary tutorial is launched
            var tutoMgr = MightyTutorialManager.Instance;
            bool isTutoCompleted = tutoMgr.IsPrimaryTutorialCompleted();
            if (!isTutoCompleted)
            {
                // A profile that has not finished the primary tutorial restarts it on every menu
                // start.
                tutoMgr.StartPrimaryTutorial();
            }

            // Unlock campaign
            MightyGlobalData data = MightyGlobalData.Instance;
            MightyPlayerProfile profile = data.PlayerProfile;
            // Castle index 0 is the entry point of the campaign; if it is locked, it and its first
            // quest (index 0, NORMAL difficulty) are unlocked and the profile is saved at once.
            CastleData firstCastle = data.StoryData.GetCastle(0);
            if (!profile.IsStoryCastleUnlocked(firstCastle.CastleId))
            {
                profile.UnlockStoryCastle(firstCastle);
                profile.UnlockStoryQuest(firstCastle.CastleId, StoryCastleDifficulty.NORMAL, 0);
                // Marked dirty before the save so the change is written.
                profile.IsDirty = true;
                SaveManager.Instance.Save(profile);
            }
            
            m_fadeOverlay = data.FadeOverlay;
            if (null == m_fadeOverlay)
            {
                throw new Exception("No FadeOverlay on globalData!");
            }

            m_fancyFade = data.FancyFade;
            
            // Builds or refreshes the pet model from the stash's equipped pet before the rest of
            // the UI.
            RefreshPet();
            
            // Both briefing views are found from the same instance through GetComponentInParent,
            // each by its own component type.
            MenuStoryQuest.Instance.SetMenuQuestBriefing(m_menuQuestBriefingInstance.GetComponentInParent<MenuStoryQuestBriefing>());
            MenuTimeLimitedEvent.MenuDailyLimitedCastle.SetMenuQuestBriefing(m_menuQuestBriefingInstance.GetComponentInParent<MenuDailyLimitedCastleQuestBriefing>());
            TimeLimitedEventManager.Instance.InitializeUI();

            MightyDropOpening.Instance.ManualStart();

            // The profile refresh comes before UpdatePlayerEquipment, so m_hasEmptySkill is fresh
            // when the hero marker is set.
            UpdateFromPlayerProfile();

            UpdatePlayerEquipment();
            m_purchaseInfoPopup.ManualStart();

            m_equipmentList.ManualStart();
            m_fusionMenu.ManualStart();
            m_stashMenu.ManualStart();
            m_confirmMassRecyclePopup.ManualStart();
            m_filterGearsPopup.ManualStart();
            m_DailyQuestMenu.ManualStart();
            MenuAudio.ManualStart();
            // Both audio objects are ticked from Update from here on.
            RegisterUpdatable(MenuAudio);
            RegisterUpdatable(SharedAudio);
            
            m_errorPopup.ManualStart();

            m_stashButtonComp = m_stashButton.GetComponent<StashButton>();
            m_stashButtonComp.ManualStart();

            // Reported after all sub-menus are started, so tutorial steps can reference them.
            TutorialWatcherComponent.OnTutorialMilestoneReached();

            m_menuVariationManager.ApplyMenuVariation();
        }

        /// <summary>
        /// Adds an object for Update to tick each frame; null throws ArgumentNullException, and
        /// adding one already present does nothing.
        /// </summary>
        public void RegisterUpdatable(IManualUpdatable manualUpdatable)
        {
            if (manualUpdatable == null)
                throw new ArgumentNullException("manualUpdatable");

            if (m_manualUpdatables.Contains(manualUpdatable))
                return;

            m_manualUpdatables.Add(manualUpdatable);
        }

        /// <summary>
        /// Null throws ArgumentNullException; an object that is not registered is ignored.
        /// </summary>
        public void UnregisterUpdatable(IManualUpdatable manualUpdatable)
        {
            if (manualUpdatable == null)
                throw new ArgumentNullException("manualUpdatable");

            if (!m_manualUpdatables.Contains(manualUpdatable))
                return;

            m_manualUpdatables.Remove(manualUpdatable);
        }

        /// <summary>
        /// Per-frame tick: registered updatables first, then input, touch zone, rotation, character
        /// and tracking, in that order.
        /// </summary>
        private void Update()
        {
            // Walking backwards means an updatable can unregister itself during its own
            // ManualUpdate without the loop skipping the next one.
            for (int i = m_manualUpdatables.Count - 1; i >= 0; --i)
                m_manualUpdatables[i].ManualUpdate();

            ControlManager.Instance.ManualUpdate();
            m_scrollZone.ManualUpdate();
            m_rotationController.ManualUpdate();
            m_player.ManualUpdate();
            MightyTrackingManager.ManualUpdate();
        }

        #endregion

        /// <summary>
        /// Null detaches the rotation controller; the state handlers pass the player on character
        /// screens and null on map and shop screens.
        /// </summary>
        public void SetRotationControllerTarget(MightyRotationController.IMRCTarget target)
        {
            m_rotationController.ControlledTarget = target;
        }

        /// <summary>
        /// Stores the level, then opens the Quest menu; OnQuestStateComplete consumes the stored
        /// level once the animators finish.
        /// </summary>
        public void ShowStoryQuestBriefing(LevelDescriptionData nextLevel)
        {
            m_nextStoryLevel = nextLevel;

            ShowMenuFromFooterButton(FooterButtons.Quest);
        }

        /// <summary>
        /// Same flow for the Event menu; OnEventStateComplete selects the daily limited castle and
        /// quest.
        /// </summary>
        public void ShowDailyLimitedCastleQuestBriefing(LevelDescriptionData nextLevel)
        {
            m_nextStoryLevel = nextLevel;
            
            ShowMenuFromFooterButton(FooterButtons.Event);
        }

        /// <summary>
        /// Installs the quest selection abort as the touch zone's InputMoveCallback before opening
        /// the selection, so touch zone input can close the selection through
        /// QuestSelectionHistoryCallback.
        /// </summary>
        public void ShowQuestSelection(CastleData castleData)
        {
            var castle = GetMenuCastle(castleData);
            MenuTouchZone.InputMoveCallback = m_questSelectionHistoryCallback;
            MenuStoryQuest.Instance.ShowStoryQuestSelection(castle, castleData);
        }

        public void ReleaseStoryQuestSelectionAbortCallback()
        {
            ReleaseQuestSelectionAbortCallback(m_questSelectionHistoryCallback);
        }

        /// <summary>
        /// Without an argument the touch zone callback is always cleared. With one, it is cleared
        /// only if that same callback is still installed, so a caller cannot drop a callback
        /// installed by someone else.
        /// </summary>
        public void ReleaseQuestSelectionAbortCallback(InputMoveCallback questSelectionAbortCallback = null)
        {
            if (questSelectionAbortCallback != null && MenuTouchZone.InputMoveCallback != questSelectionAbortCallback)
            {
                return;
            }
            MenuTouchZone.InputMoveCallback = null;
        }

        /// <summary>
        /// Linear search by reference equality of the castle data; returns null when no menu castle
        /// matches.
        /// </summary>
        private MenuCastle GetMenuCastle(CastleData data)
        {
            foreach (MenuCastle castle in m_menuCastles)
            {
                if (castle.Castle == data)
                {
                    return castle;
                }
            }
            return null;
        }

        private void EnableStoryMenuCastles()
        {
            m_castles.SetActive(true);
        }

        private void DisableStoryMenuCastles()
        {
            m_castles.SetActive(false);
        }

        private void EnableTimeLimitedEventMenu()
        {
            m_menuTimeLimitedEvent.MenuDailyLimitedCastle.ShowMenu();
        }

        private void DisableTimeLimitedEventMenu()
        {
            m_menuTimeLimitedEvent.MenuDailyLimitedCastle.HideMenu();
        }

        /// <summary>
        /// Binds a completion handler to every StateCompleteNotifier on every menu animator by
        /// state name; notifiers with other names are left unbound. Several animators can carry a
        /// notifier for the same state, each calling the same handler, which is why the handlers
        /// count calls.
        /// </summary>
        private void SetStateCompleteNotifiers()
        {
            for (int i = 0; i < m_menuAnimators.Count; ++i)
            {
                var notifiers = m_menuAnimators[i].GetBehaviours<StateCompleteNotifier>();
                foreach (var notifier in notifiers)
                {
                    // The names come from MenuStateNames, so renaming an animator state without
                    // updating those constants leaves its notifier unbound.
                    switch (notifier.StateName)
                    {
                        case MenuStateNames.Home:
                            notifier.StateCompleteFct = OnHomeStateComplete;
                            break;
                        case MenuStateNames.Quest:
                            notifier.StateCompleteFct = OnQuestStateComplete;
                            break;
                        case MenuStateNames.Event:
                            notifier.StateCompleteFct = OnEventStateComplete;
                            break;
                        case MenuStateNames.Hero:
                            notifier.StateCompleteFct = OnHeroStateComplete;
                            break;
                        case MenuStateNames.Equip:
                            notifier.StateCompleteFct = OnEquipStateComplete;
                            break;
                        case MenuStateNames.Shop:
                            notifier.StateCompleteFct = OnShopStateComplete;
                            break;
                        case MenuStateNames.Guild:
                            notifier.StateCompleteFct = OnGuildStateComplete;
                            break;
                        case MenuStateNames.More:
                            notifier.StateCompleteFct = OnMoreStateComplete;
                            break;
                        case MenuStateNames.DropOpening_Start:
                            notifier.StateCompleteFct = OnMightyDropOpeningStateComplete_Start;
                            break;
                        case MenuStateNames.DropOpening_ZoomOnChest:
                            notifier.StateCompleteFct = OnMightyDropOpeningStateComplete_ZoomOnChest;
                            break;
                        case MenuStateNames.DropOpening_PlaceForOpening:
                            notifier.StateCompleteFct = OnMightyDropOpeningStateComplete_PlaceForOpening;
                            break;
                        case MenuStateNames.DropOpening_UnzoomFromChest:
                            notifier.StateCompleteFct = OnMightyDropOpeningStateComplete_UnzoomFromChest;
                            break;
                        case MenuStateNames.DropOpening_MoveToVictory:
                            notifier.StateCompleteFct = OnMightyDropOpeningStateComplete_MoveToVictory;
                            break;
                        case MenuStateNames.DropOpening_Final:
                            notifier.StateCompleteFct = OnMightyDropOpeningStateComplete_Final;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each drop opening step forwards to MightyDropOpening once, after all animators have
        /// completed that step.
        /// </summary>
        void OnMightyDropOpeningStateComplete_Start()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_Start))
            {
                MightyDropOpening.Instance.OnCameraAnimatorStateComplete();
            }
        }

        /// <summary>
        /// After the last step the profile UI is refreshed, because the opening may have changed
        /// gear and currencies.
        /// </summary>
        void OnMightyDropOpeningStateComplete_Final()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_Final))
            {
                MightyDropOpening.Instance.OnCameraAnimatorStateComplete();

                UpdateFromPlayerProfile();

                // This may start the reward tutorial
                var tutoMgr = MightyTutorialManager.Instance;
                // The reward tutorial starts only when the primary tutorial is neither completed
                // nor already running.
                if (!tutoMgr.IsPrimaryTutorialCompleted() && !tutoMgr.IsPrimaryTutorialRunning())
                {
                    tutoMgr.StartPrimaryTutorial(true);
                }
            }
        }

        void OnMightyDropOpeningStateComplete_MoveToVictory()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_MoveToVictory))
            {
                MightyDropOpening.Instance.OnCameraAnimatorStateComplete();
            }
        }

        void OnMightyDropOpeningStateComplete_UnzoomFromChest()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_UnzoomFromChest))
            {
                MightyDropOpening.Instance.OnCameraAnimatorStateComplete();
            }
        }

        void OnMightyDropOpeningStateComplete_PlaceForOpening()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_PlaceForOpening))
            {
                MightyDropOpening.Instance.OnCameraAnimatorStateComplete();
            }
        }

        void OnMightyDropOpeningStateComplete_ZoomOnChest()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_ZoomOnChest))
            {
                MightyDropOpening.Instance.OnCameraAnimatorStateComplete();
            }
        }

        /// <summary>
        /// The character may be reparented during some screens; StartFooterMenu puts it back under
        /// its base spot.
        /// </summary>
        void ResetPlayerParentIfNecessary()
        {
            if (m_player.transform.parent != m_playerBaseSpot)
            {
                // With worldPositionStays false the character keeps its local position, rotation
                // and scale, placing it relative to the base spot.
                m_player.transform.SetParent(m_playerBaseSpot, false);
            }
        }

        /// <summary>
        /// Runs once all animators finish the Home state: refreshes the UI, lets the player rotate
        /// the character and tries the next secondary tutorial.
        /// </summary>
        public void OnHomeStateComplete()
        {
            if (CheckStateCalledCounter(MenuStateNames.Home))
            {
                UpdateFromPlayerProfile();
                SetRotationControllerTarget(m_player);
                MightyTutorialManager.Instance.TryStartSecondaryTutorial();
            }
        }

        /// <summary>
        /// Runs once all animators finish the Quest state; if a level was queued through
        /// ShowStoryQuestBriefing, it opens its castle, sets its difficulty, scrolls to the castle
        /// and selects the quest, then clears the queued level.
        /// </summary>
        public void OnQuestStateComplete()
        {
            if (CheckStateCalledCounter(MenuStateNames.Quest))
            {
                // Scroll to current castle
                if (m_nextStoryLevel.Initialized)
                {
                    var castle = m_nextStoryLevel.GetCastleData();
                    ShowQuestSelection(castle);
                    // The difficulty button follows the queued level; without one it falls back to
                    // NORMAL below.
                    MenuStoryQuest.Instance.ShowStoryQuestDifficultyButton(m_nextStoryLevel.CastleDifficulty);

                    var castleButton = GetMenuCastle(castle);
                    m_scrollZone.Focus(castleButton.transform);

                    MenuStoryQuestSelection selection = LevelSelectionCanvas.GetComponent<MenuStoryQuestSelection>();
                    // The quest index selects the matching button in the selection canvas, so it
                    // has to be within that castle's button list.
                    selection.QuestButtons[(int)m_nextStoryLevel.QuestIndex].SelectQuest();
                    // Resetting to a default value keeps the next Quest entry from reopening the
                    // same quest.
                    m_nextStoryLevel = new LevelDescriptionData();
                }
                else
                {
                    MenuStoryQuest.Instance.ShowStoryQuestDifficultyButton(StoryCastleDifficulty.NORMAL);
                }

                m_scrollZone.enabled = true;
                SetRotationControllerTarget(null);
                UpdateFromPlayerProfile();
                MightyTutorialManager.Instance.TryStartSecondaryTutorial();
                TutorialWatcherComponent.OnTutorialMilestoneReached();
            }
        }

        /// <summary>
        /// Runs once all animators finish the Event state; a queued level selects its daily limited
        /// castle and quest and opens the briefing, then the queued level is cleared.
        /// </summary>
        public void OnEventStateComplete()
        {
            if (CheckStateCalledCounter(MenuStateNames.Event))
            {
                // Comparing with a default-constructed value tells whether a level was queued.
                if (m_nextStoryLevel != new LevelDescriptionData())
                {
                    var menuDailyLimitedCastle = m_menuTimeLimitedEvent.MenuDailyLimitedCastle;
                    var castle = menuDailyLimitedCastle.FindDailyLimitedCastle(m_nextStoryLevel.CastleID);
                    menuDailyLimitedCastle.SelectDailyLimitedCastle(castle);
                    m_scrollZone.Focus(menuDailyLimitedCastle.GetSelectedDailyLimitedCastleTransform());
                    
                    menuDailyLimitedCastle.SelectDailyLimitedCastleQuest(m_nextStoryLevel.QuestIndex);
                    menuDailyLimitedCastle.ShowQuestBriefing();

                    m_nextStoryLevel = new LevelDescriptionData();
                }

                m_scrollZone.enabled = true;
                SetRotationControllerTarget(null);
                UpdateFromPlayerProfile();
            }
        }

        /// <summary>
        /// The hero page is shown only here, once the animation is done, using the sub-page type
        /// saved by ShowMenuFromFooterButton.
        /// </summary>
        public void OnHeroStateComplete()
        {
            if (CheckStateCalledCounter(MenuStateNames.Hero))
            {
                SetRotationControllerTarget(m_player);
                // The false argument differs from GoFromEquipToHero, which passes true when
                // returning from the equipment screen.
                m_menuHero.ShowMenu(false, m_pageSubState);
                MightyTutorialManager.Instance.TryStartSecondaryTutorial();
            }
        }

        /// <summary>
        /// Runs when the Equip state set by GoToEquipmentScreen completes on all animators.
        /// </summary>
        public void OnEquipStateComplete()
        {
            if (CheckStateCalledCounter(MenuStateNames.Equip))
            {
                UpdateFromPlayerProfile();
                SetRotationControllerTarget(m_player);
                MightyTutorialManager.Instance.TryStartSecondaryTutorial();
                TutorialWatcherComponent.OnTutorialMilestoneReached();
            }
        }

        /// <summary>
        /// Opens the shop page before refreshing the profile UI, since ShowMenuFromFooterButton
        /// left it unhidden for this moment.
        /// </summary>
        public void OnShopStateComplete()
        {
            if (CheckStateCalledCounter(MenuStateNames.Shop))
            {
                ShowShopUI();
                UpdateFromPlayerProfile();
                SetRotationControllerTarget(null);
                MightyTutorialManager.Instance.TryStartSecondaryTutorial();
                TutorialWatcherComponent.OnTutorialMilestoneReached();
            }
        }

        /// <summary>
        /// Shows the guild page with the saved sub-page type once all animators finish the Guild
        /// state.
        /// </summary>
        public void OnGuildStateComplete()
        {
            if (CheckStateCalledCounter(MenuStateNames.Guild))
            {
                SetRotationControllerTarget(null);
                m_guildMenu.ShowMenu(m_pageSubState);
            }
        }

        public void OnMoreStateComplete()
        {
            if (CheckStateCalledCounter(MenuStateNames.More))
            {
                UpdateFromPlayerProfile();
                SetRotationControllerTarget(null);
                MightyTutorialManager.Instance.TryStartSecondaryTutorial();
            }
        }

        /// <summary>
        /// Counts completion reports for the current state and returns true only on the report that
        /// brings the count to the number of animators. With 3 animators and state Shop, the
        /// reports give 1, 2 and 3, so only the third returns true; a fourth would give 4 and
        /// return false, and a report for a different state returns false without counting.
        /// </summary>
        private bool CheckStateCalledCounter(string stateName)
        {
            if (m_currentState != stateName)
            {
                return false;
            }
            ++m_stateCompleteCalled;
            return (m_stateCompleteCalled == m_menuAnimators.Count);
        }

        /// <summary>
        /// True when the last trigger sent matches the name, even while its animation is still
        /// running.
        /// </summary>
        public bool IsCurrentMenu(string menuStateName)
        {
            return (m_currentState == menuStateName);
        }

        /// <summary>
        /// Only the Event state has an exit handler, which hides the daily limited castle menu when
        /// the animators leave that state.
        /// </summary>
        private void SetStateExitNotifiers()
        {
            for (int i = 0; i < m_menuAnimators.Count; ++i)
            {
                var notifiers = m_menuAnimators[i].GetBehaviours<StateExitNotifier>();
                foreach (var notifier in notifiers)
                {
                    switch (notifier.StateName)
                    {
                        case MenuStateNames.Event:
                            notifier.StateFct = OnEventStateExit;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void OnEventStateExit()
        {
            DisableTimeLimitedEventMenu();
        }

        /// <summary>
        /// The {0} placeholder receives the online profile id.
        /// </summary>
        private const string c_surveyFormat = "https://survey.example/to/feedback?uid={0}";

        /// <summary>
        /// Opens the feedback page in the system browser with the player's online profile id filled
        /// in.
        /// </summary>
        public void OnFeedbackButtonReleased()
        {
            Application.OpenURL(string.Format(c_surveyFormat, OnlineMainProcess.Instance.PlayerProfile.ProfileId));
        }

        #region Footer Buttons

        /// <summary>
        /// The button's GameObject name is the lookup key, so it must match a key in
        /// s_mapBtonNameToMenu or StartFooterMenu throws.
        /// </summary>
        public void OnFooterButtonReleased(Button bton)
        {
            StartFooterMenu(bton.name);
        }

        /// <summary>
        /// Ignores the press while any menu animator is transitioning on layer 0 or 1, so a second
        /// press during an animation is dropped. Otherwise it clears the history, puts the
        /// character back on its spot, plays the click and opens the mapped menu.
        /// </summary>
        public void StartFooterMenu(string menuName)
        {
            foreach (Animator animator in m_menuAnimators)
            {
                if (animator.IsInTransition(0) || animator.IsInTransition(1))
                {
                    return;
                }
            }

            ClearHistory();

            ResetPlayerParentIfNecessary();
            SharedAudio.PlayButtonReleased(false);

            // Convert the UI button name into its associated animator state name
            if (!s_mapBtonNameToMenu.ContainsKey(menuName))
            {
                throw new Exception("Unknown FooterButton : " + menuName);
            }
            string state = s_mapBtonNameToMenu[menuName];
            ShowMenuFromFooterButton(state);
        }

        /// <summary>
        /// Sends the trigger to the animators, detaches rotation, deactivates the scroll zone, and
        /// prepares or hides each page. Hero, Shop and Guild pages are not hidden when they are the
        /// target, because their completion handlers show them once the animation ends. Quest and
        /// Event push one history entry and reactivate the scroll zone.
        /// </summary>
        public void ShowMenuFromFooterButton(string trigger, Type substate = null)
        {
            // Kept for the completion handlers; calls without a substate reset it to null.
            m_pageSubState = substate;

            SetTriggerOnAnimators(trigger);
            SetRotationControllerTarget(null);
            m_scrollZone.SetActive(false);

            // Pages default to being hidden; the switch clears the flag only for the page being
            // opened.
            bool bDoHideHero = true;
            bool bDoHideGuild = true;
            bool bDoHideShop = true;

            switch (trigger)
            {
                case FooterButtons.Home:
                    // Going home drops all back navigation, since Home is the root.
                    ClearHistory();
                    break;
                case FooterButtons.Quest:
                    DisableTimeLimitedEventMenu();
                    EnableStoryMenuCastles();
                    // Level Campaign (0) replaces the whole history, so back from the campaign
                    // goes to Home through SectionHistoryCallback.
                    HistoryPush(HistoryLevel.Campaign, m_sectionHistoryCallback);
                    m_scrollZone.SetActive(true);
                    MightyTutorialTracking.TryTrackCampaignMenu();
                    break;
                case FooterButtons.Event:
                    // Event reuses the campaign history level and swaps story castles for the
                    // event menu; Quest does the opposite.
                    DisableStoryMenuCastles();
                    EnableTimeLimitedEventMenu();
                    HistoryPush(HistoryLevel.Campaign, m_sectionHistoryCallback);
                    m_scrollZone.SetActive(true);
                    break;
                case FooterButtons.Hero:
                    bDoHideHero = false; // Wait until the menu is showing before showing/hiding sub pages

                    if (HeroPage != null)
                    {
                        // PreShowMenu gets the substate before the animation starts, while
                        // ShowMenu waits for OnHeroStateComplete.
                        HeroPage.PreShowMenu(substate);
                    }

                    break;
                case FooterButtons.Shop:
                    bDoHideShop = false; // Wait until the menu is showing before showing/hiding sub pages
                    break;
                case FooterButtons.Guild:
                    bDoHideGuild = false; // Wait until the menu is showing before showing/hiding sub pages

                    // SetTriggerOnAnimators above has already stored the new trigger, so this
                    // reads the state just set.
                    if (IsCurrentMenu(MenuStateNames.Guild))
                    {
                        if (m_guildMenu != null)
                            m_guildMenu.ShowMenu(substate);
                    }

                    break;
                case FooterButtons.More:
                    break;
            }

            // Start hiding this footers worth of items
            if (bDoHideHero && HeroPage != null)
                HeroPage.HideMenu();

            if (bDoHideGuild)
                m_guildMenu.HideMenus();

            if (bDoHideShop)
                HideShopUI();

            // Fusion and stash menus are hidden only when their objects are active.
            if (m_fusionMenu.gameObject.activeSelf)
            {
                m_fusionMenu.HideMenu();
            }
            if (m_stashMenu.gameObject.activeSelf)
            {
                m_stashMenu.HideMenu();
            }

            EquipmentPage.HideMenu();
            MenuStoryQuest.Instance.HideStoryQuestMenu();
            MightyDropOpening.HideMenu();
            m_DailyQuestMenu.CloseMenu();

            // Markers are refreshed after the state changes, because the quest marker depends on
            // whether the menu is Home.
            RefreshQuestNotificationMarker();
            UpdateShopButtonBetterMarker();
        }

        /// <summary>
        /// Starts a new menu state: resets the completion count, records the state name, resets and
        /// disables the touch zone, and sets the trigger on each animator that is not already in a
        /// state with that name on the given layer.
        /// </summary>
        public void SetTriggerOnAnimators(string trigger, int layer = 0)
        {
            m_stateCompleteCalled = 0;
            m_currentState = trigger;
            m_scrollZone.Reset();
            m_scrollZone.enabled = false;
            for (int i = 0; i < m_menuAnimators.Count; ++i)
            {
                // An animator trigger stays set until a transition consumes it, so skipping
                // animators already in the target state keeps a pending trigger from firing later.
                if (!m_menuAnimators[i].GetCurrentAnimatorStateInfo(layer).IsName(trigger))
                {
                    m_menuAnimators[i].SetTrigger(trigger);
                }
            }
        }

        #endregion

        #region Equipment screen

        /// <summary>
        /// Same string as MenuStateNames.Equip, so the Equip completion handler runs after this
        /// trigger.
        /// </summary>
        public const string c_equipmentTrigger = "Equip";

        /// <summary>
        /// Hides the hero page, switches the animators to Equip and opens the equipment list on the
        /// given slot.
        /// </summary>
        public void GoToEquipmentScreen(GearSlot slot)
        {
            HeroPage.HideMenu();
            SetTriggerOnAnimators(c_equipmentTrigger);
            EquipmentPage.ShowMenu(slot);
        }

        /// <summary>
        /// MenuStateNames.FromEquipToHero has no completion handler in SetStateCompleteNotifiers,
        /// so the hero page is shown here directly, with the saved sub-page type.
        /// </summary>
        public void GoFromEquipToHero()
        {
            HeroPage.ShowMenu(true, m_pageSubState);
            SetTriggerOnAnimators(MenuStateNames.FromEquipToHero);
            EquipmentPage.HideMenu();
        }

        #endregion

        #region StoryObjectiveTooltip

        public void ShowTooltip(string message, Vector3 position)
        {
            m_tooltip.ShowTooltip(message, position);
        }

        public void HideToolTip()
        {
            m_tooltip.HideTooltip();
        }

        #endregion

        #region DailyQuest

        public void ShowDailyQuestMenu()
        {
            m_DailyQuestMenu.OpenMenu();
        }

        #endregion

        #region Shop

        /// <summary>
        /// Relies on a registered MenuShop.
        /// </summary>
        public void ShowShopUI()
        {
            MenuShop.ShowShop();
        }

        public void HideShopUI()
        {
            MenuShop.HideShop();
        }

        #endregion

        #region Pets

        /// <summary>
        /// Loads the equipped pet's data, creates the pet model on the first call or swaps its
        /// visual afterwards, refreshes it with the menu material, then unloads the pet data.
        /// </summary>
        public void RefreshPet()
        {
            Pet pet = MightyGlobalData.Instance.PlayerProfile.Stash.EquippedPet;
            pet.Load();
            
            Material petMaterial = m_menuVariationManager.CharacterMenuMaterial;
            if (m_petCharacter == null)
            {
                m_petCharacter = PetCharacter.CreatePetCharacter(pet.Data, petMaterial, m_petBaseSpot, pet.Data.VfxScaleInMenu);
            }
            else
            {
                m_petCharacter.SwitchVisual(pet.Data, petMaterial, pet.Data.VfxScaleInMenu);
            }

            m_petCharacter.OnRefreshPetMenu(pet.Data);

            // Unload comes after every use of pet.Data above.
            pet.Unload();

        }

        #endregion

        #region Camera control handlers

        /// <summary>
        /// History entry for the campaign and event sections; going back returns to Home, which
        /// also clears the history.
        /// </summary>
        private void SectionHistoryCallback()
        {
            ShowMenuFromFooterButton(FooterButtons.Home);
        }

        /// <summary>
        /// Closes the open quest selection and returns to the castle map: the quest menu is hidden,
        /// the difficulty button restored for the current difficulty, the selected castle cleared
        /// and the scroll zone reactivated. Clearing InputMoveCallback makes this a one-shot abort.
        /// </summary>
        private void QuestSelectionHistoryCallback()
        {
            var storyQuest = MenuStoryQuest.Instance;
            storyQuest.HideStoryQuestMenu();
            storyQuest.ShowStoryQuestDifficultyButton(storyQuest.m_castleDifficulty);
            storyQuest.m_castleData = null;
            m_scrollZone.SetActive(true);

            m_scrollZone.InputMoveCallback = null;
        }

        #endregion

        #region History

        /// <summary>
        /// Plays the back sound and pops one history entry; with no history the pop does nothing.
        /// </summary>
        public void OnBackButtonReleased()
        {
            SharedAudio.PlayBackButtonReleased();
            HistoryPop();
        }

        /// <summary>
        /// Online, it switches to the guild menu and opens the profile context menu for the
        /// player's own profile id; offline, it opens the context menu without an id.
        /// </summary>
        public void OnMailboxButtonReleased()
        {
            if (OnlineMainProcess.Instance.IsOnline)
            {
                ShowMenuFromFooterButton(FooterButtons.Guild);
                // GameObject.Find with a leading slash only matches a root object named MenuUI.
                GuildProfileContextMenu.Show(GameObject.Find("/MenuUI"), OnlineMainProcess.Instance.PlayerProfile.ProfileId);
            }
            else
            {
                GuildProfileContextMenu.Show(GameObject.Find("/MenuUI"));
            }
        }

        /// <summary>
        /// The type argument becomes the guild page's sub-page, applied when the Guild state
        /// completes.
        /// </summary>
        public void ShowGuildMenu<T>()
        {
            ShowMenuFromFooterButton(FooterButtons.Guild, typeof(T));
        }

        public void ShowGuildMenu()
        {
            ShowMenuFromFooterButton(FooterButtons.Guild);
        }

        /// <summary>
        /// Removes the last history entry before invoking it, so a callback that pushes or clears
        /// history works on the reduced list. When the removed entry was the only one, the back
        /// button is hidden and the Android back key callback removed; an empty history returns
        /// without doing anything.
        /// </summary>
        public void HistoryPop()
        {
            int levelCount = m_historyCallbacks.Count - 1;
            if (levelCount < 0)
            {
                return;
            }
            HistoryCallback call = m_historyCallbacks[levelCount];
            m_historyCallbacks.RemoveAt(levelCount);
            call();

            if (levelCount == 0)
            {
                m_backButton.gameObject.SetActive(false);
                MainProcess.Instance.AndroidBackButton.Callback = null;
            }
        }

        /// <summary>
        /// Cuts the history down to level entries, then appends the callback. With 3 entries,
        /// pushing at level 1 removes 2 and leaves 2 in total; with 1 entry, pushing at level 3
        /// just appends, giving 2. It also shows the back button and installs HistoryPop on the
        /// Android back key if no callback is set there.
        /// </summary>
        public void HistoryPush(int level, HistoryCallback callback)
        {
            int count = m_historyCallbacks.Count;
            if (level < count)
            {
                m_historyCallbacks.RemoveRange(level, count - level);
            }
            m_historyCallbacks.Add(callback);
            if (!m_backButton.gameObject.activeSelf)
            {
                m_backButton.gameObject.SetActive(true);
            }
            // An existing Android callback is left alone rather than overwritten.
            if (MainProcess.Instance.AndroidBackButton.Callback == null)
            {
                MainProcess.Instance.AndroidBackButton.Callback = m_androidCallback;
            }
        }

        /// <summary>
        /// Hides the back button but leaves the Android back callback in place; a HistoryPop on the
        /// empty list then returns at once.
        /// </summary>
        public void ClearHistory()
        {
            m_historyCallbacks.Clear();
            m_backButton.gameObject.SetActive(false);
        }

        #endregion

        #region Scene management
        private MightyMenuPoolManager m_poolManager;

        /// <summary>
        /// Runs the checks, which raise their own error popup on failure, and returns the result.
        /// On success it stores the level to load, turns off the Android back key, blocks menu
        /// input and starts the quest fade showing the quest's name and description; the scene
        /// loads from the fade's freeze callback.
        /// </summary>
        public MightyMenuSystem.CanStartStoryQuestError StartQuest(LevelDescriptionData level)
        {
            CanStartStoryQuestError error = CheckCanStartQuestOrRaiseErrorPopup();
            if (error == CanStartStoryQuestError.None)
            {
                MightyGlobalData.Instance.SetLevelToLoad(level);
                // The back key is disabled and its callback cleared so it cannot navigate the menu
                // while the fade runs.
                MainProcess.Instance.AndroidBackButton.enabled = false;
                MainProcess.Instance.AndroidBackButton.Callback = null;
                DisableInputs();
                QuestData questData = level.GetQuestData();
                m_fancyFade.RequestFadeIn(m_fadeStartQuest, questData.NameLocalizationId, questData.DescriptionLocalizationId);
            }
            return error;
        }

        /// <summary>
        /// Maps each error from CanStartStoryQuest to its popup; the stash error uses a popup that
        /// can redirect to the stash. None shows nothing.
        /// </summary>
        public MightyMenuSystem.CanStartStoryQuestError CheckCanStartQuestOrRaiseErrorPopup()
        {
            CanStartStoryQuestError error = CanStartStoryQuest();
            switch (error)
            {
                case CanStartStoryQuestError.None:
                    //No problem
                    break;
                case CanStartStoryQuestError.NoWeaponEquipped:
                    m_errorPopup.Show(c_noWeaponEquippedErrorMessage);
                    break;
                case CanStartStoryQuestError.StashFull:
                    ShowStashFullError();
                    break;
                case CanStartStoryQuestError.MetascoreTooLow:
                    m_errorPopup.Show(c_metascoreTooLow);
                    break;
                default:
                    break;
            }

            return error;
        }

        private const string c_noWeaponEquippedErrorMessage = "No weapon equipped!";
        private const string c_stashFullErrorMessage = "Your stash is full, you need to make some room in order to proceed.";
        private const string c_stashFullErrorTitle = "Stash full!";
        private const string c_metascoreTooLow = "Your metascore is too low for this dungeon. Come back later!";

        #region User interface utils

        /// <summary>
        /// One text per DungeonMetascoreDifficulty value, in enum order.
        /// </summary>
        private static string[] s_dungeonDifficultyTexts = { "Piece of cake", "Doable", "Challenging", "Impossible!" };
        /// <summary>
        /// One entry per difficulty except Impossible, in ascending order. Its length must stay one
        /// less than the enum count, because ComputeDungeonMetascoreDifficulty indexes it with Impossible - 1.
        /// </summary>
        private static float[] s_dungeonMetascoreDifficultyThresholds = { 0.9f, 1.3f, 1.6f };

        /// <summary>
        /// Shows the stash-full message with its title and the StashRedirection module.
        /// </summary>
        public void ShowStashFullError()
        {
            m_errorPopup.Show(c_stashFullErrorMessage, c_stashFullErrorTitle, MightyErrorPopup.AdditionalModulesMask.StashRedirection);
        }

        /// <summary>
        /// Indexes the text array by the enum's int value, so the array order must follow the enum.
        /// </summary>
        public static string GetDungeonDifficultyText(DungeonMetascoreDifficulty difficulty)
        {
            return s_dungeonDifficultyTexts[(int)difficulty];
        }

        /// <summary>
        /// Returns a band from the ratio of dungeon to player metascore, and outputs the player
        /// metascore needed to be under the highest threshold. For dungeon 1200 and player 1000,
        /// required = ceil(1200 / 1.6) = 750, which is not above 1000, and the ratio 1.2 fails 0.9
        /// but passes 1.3, giving Normal. For player 500, 750 exceeds 500, so the result is
        /// Impossible.
        /// </summary>
        public static DungeonMetascoreDifficulty ComputeDungeonMetascoreDifficulty(uint dungeonMetascore, uint playerMetascore, out uint requiredMetascore)
        {
            float fPlayerMetascore = playerMetascore;
            float fDungeonMetascore = dungeonMetascore;
            float difficulty = fDungeonMetascore / fPlayerMetascore;

            // The highest threshold (index Impossible - 1) sets the minimum metascore; a player
            // below it is Impossible whatever the ratio.
            requiredMetascore = (uint)Mathf.CeilToInt(dungeonMetascore / s_dungeonMetascoreDifficultyThresholds[(int)DungeonMetascoreDifficulty.Impossible - 1]);
            if (requiredMetascore > playerMetascore)
                return DungeonMetascoreDifficulty.Impossible;

            // Thresholds are checked from lowest to highest, so the first band whose limit is not
            // exceeded wins; a ratio above all of them falls through to Impossible.
            for (int i = 0; i < s_dungeonMetascoreDifficultyThresholds.Length; ++i)
            {
                if (difficulty <= s_dungeonMetascoreDifficultyThresholds[i])
                {
                    return (DungeonMetascoreDifficulty)i;
                }
            }
            return DungeonMetascoreDifficulty.Impossible;
        }

        /// <summary>
        /// Convert.ToUInt32 throws OverflowException when the profile value is negative or larger
        /// than a uint.
        /// </summary>
        public static uint GetPlayerMetascore()
        {
            return Convert.ToUInt32(MightyGlobalData.Instance.PlayerProfile.Metascore);
        }

        #endregion

        /// <summary>
        /// Checks in order and reports only the first failure: a main-hand weapon must be equipped,
        /// then the stash must have room.
        /// </summary>
        private MightyMenuSystem.CanStartStoryQuestError CanStartStoryQuest()
        {
            if (MightyGlobalData.Instance.PlayerProfile.Stash.GetEquippedGear(GearSlot.MainHand) == null)
            {
                return CanStartStoryQuestError.NoWeaponEquipped;
            }
            if (MightyGlobalData.Instance.PlayerProfile.Stash.IsFull)
            {
                return CanStartStoryQuestError.StashFull;
            }
            return CanStartStoryQuestError.None;
        }

        /// <summary>
        /// Freeze callback of the quest start fade: stops the menu music, releases tutorial
        /// elements if a tutorial manager exists, requests the loading scene, removes the menu
        /// controllables and unloads the event castle menu.
        /// </summary>
        private void StartLoadingScene()
        {
            MenuAudio.StopMainMusic();

            if (MightyTutorialManager.IsCreated())
            {
                MightyTutorialManager.Instance.ReleaseTutorialElements();
            }

            MainProcess.Instance.LoadScene(ScenesIndex.Loading, null);
            ControlManager.Instance.RemoveControllable(m_scrollZone);
            ControlManager.Instance.RemoveControllable(m_rotationController);

            MenuTimeLimitedEvent.MenuDailyLimitedCastle.Unload();
        }

        #endregion

        #region Inputs

        /// <summary>
        /// Reverses DisableInputs: UI raycasts work again, the touch zone's input is reset so input
        /// from the blocked period is not acted on, and both controllables rejoin ControlManager.
        /// </summary>
        public void EnableInputs()
        {
            m_UICanvasGroup.blocksRaycasts = true;
            m_scrollZone.ResetInputs();
            ControlManager.Instance.AddControllable(m_scrollZone);
            ControlManager.Instance.AddControllable(m_rotationController);
        }

        /// <summary>
        /// Blocks UI clicks through the canvas group and removes the touch zone and rotation
        /// controller from ControlManager, so both the UI and the 3D view stop reacting.
        /// </summary>
        public void DisableInputs()
        {
            m_UICanvasGroup.blocksRaycasts = false;
            ControlManager.Instance.RemoveControllable(m_scrollZone);
            ControlManager.Instance.RemoveControllable(m_rotationController);
        }

        #endregion

        #region Skills

        /// <summary>
        /// The flag is true when the profile reports that not all skill slots are filled.
        /// </summary>
        private void CheckEmptySkill()
        {
            m_hasEmptySkill = !MightyGlobalData.Instance.PlayerProfile.HasAllSkillsEquipped();
        }

        /// <summary>
        /// Applies the rewards of every level gained, one by one, then raises the skill flag if any
        /// of those levels unlocked a skill. Going from level 3 to 5 applies levels 4 and 5; when
        /// the current level is not above the previous one, nothing happens.
        /// </summary>
        public void UnlockLevelUpRewards(int levelPrevious, int levelCurrent)
        {
            for (int i = levelPrevious + 1; i <= levelCurrent; ++i)
            {
                LevelUpManager.ApplyLevelUpRewards(i);
            }
            for (int i = levelPrevious + 1; i <= levelCurrent; ++i)
            {
                if (LevelUpManager.HasUnlockedSkill(i))
                {
                    m_hasEmptySkill = true;
                    // One unlocked skill is enough to set the flag, so the search stops there.
                    break;
                }
            }
        }

        #endregion

        #region PauseMenu

        [SerializeField]
        private SettingsPopup m_settingsPopup;

        private SettingsPopup SettingsPopup { get { return m_settingsPopup; } }

        /// <summary>
        /// Opens the serialized settings popup.
        /// </summary>
        public void ShowSettingsPopup()
        {
            m_settingsPopup.ShowPopup();
        }

        #endregion Pause

        #region Notifications

        /// <summary>
        /// Instantiates the marker prefab under the given RectTransform, stretches it over the
        /// parent with zero offsets and leaves it inactive; the out parameter receives the new
        /// instance.
        /// </summary>
        public void CreateBetterMaker(RectTransform rectTransform, out GameObject betterMarker)
        {
            betterMarker = Instantiate(m_betterMarkerPrefab);
            betterMarker.transform.SetParent(rectTransform, false);

            var betterMarkerRectTransform = betterMarker.GetComponent<RectTransform>();
            betterMarkerRectTransform.anchorMin = Vector2.zero;
            betterMarkerRectTransform.anchorMax = Vector2.one;
            betterMarkerRectTransform.offsetMin = Vector2.zero;
            betterMarkerRectTransform.offsetMax = Vector2.zero;

            betterMarker.SetActive(false);
        }

        /// <summary>
        /// Recomputes the skill flag from the profile, which drops a flag raised by a level-up once
        /// all slots are filled, then refreshes the hero page and the hero button markers.
        /// </summary>
        public void ConsumeSkillUnlockedMarker()
        {
            CheckEmptySkill();

            HeroPage.RefreshSkillUnlockedMarker();
            UpdateHeroButtonBetterMarker();
        }

        /// <summary>
        /// The hero marker shows when the stash holds better unequipped gear or a skill slot is
        /// empty.
        /// </summary>
        private void UpdateHeroButtonBetterMarker()
        {
            if (MightyGlobalData.Instance.PlayerProfile.Stash.HasAnyBetterUnequippedGear() || m_hasEmptySkill)
            {
                m_heroBetterMarker.gameObject.SetActive(true);
            }
            else
            {
                m_heroBetterMarker.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Counts gacha packs whose remaining time is zero or less and shows the shop marker when
        /// at least one exists and the shop button is interactable, which UpdateHomeUI ties to the
        /// daily quest tutorial.
        /// </summary>
        public void UpdateShopButtonBetterMarker()
        {
            m_menuShop.GetGachaShopPacks(m_gachaShopPacksTemp);

            int freePacksCount = 0;
            foreach (GachaShopPack pack in m_gachaShopPacksTemp)
            {
                // A remaining time at or below zero counts the pack as ready.
                if (pack.GetTimeSpan() <= TimeSpan.Zero)
                    ++freePacksCount;
            }
            m_gachaShopPacksTemp.Clear();

            // This reads the flag set by UpdateHomeUI, so the marker is only correct after that
            // method has run.
            bool tuto = m_footerButtonReferences.ShopButton.interactable;
            m_shopBetterMarker.SetActive(freePacksCount > 0 && tuto);
        }

        /// <summary>
        /// Off the home screen the quest footer marker shows claimable dailies; on Home that marker
        /// is hidden and the daily quest button's marker is used instead. Off Home the daily quest
        /// marker is left as it was.
        /// </summary>
        public void RefreshQuestNotificationMarker()
        {
            if (!IsCurrentMenu(MenuStateNames.Home))
            {
                m_questBetterMarker.SetActive(ShouldDisplayQuestMarker());
            }
            else
            {
                m_questBetterMarker.SetActive(false);
                m_dailyQuestBetterMarker.SetActive(ShouldDisplayQuestMarker());
            }
        }

        /// <summary>
        /// True when at least one daily is claimable and the daily quest tutorial is completed or
        /// running.
        /// </summary>
        private bool ShouldDisplayQuestMarker()
        {
            ProgressionMonitor pm = MightyGlobalData.Instance.ProgressionMonitor;
            var numberOfClaimableDaily = pm.GetNumberOfClaimableDaily();
            bool displayClaimableDaily = numberOfClaimableDaily > 0;

            var tutoMgr = MightyTutorialManager.Instance;
            bool tuto = tutoMgr.IsTutorialCompleted(TutorialPrimary.DailyQuest) || tutoMgr.IsPrimaryTutorialRunning(TutorialPrimary.DailyQuest);
            
            return displayClaimableDaily && tuto;
        }

        /// <summary>
        /// Hides both quest markers regardless of claimable dailies.
        /// </summary>
        public void HideQuestNotificationMarker()
        {
            m_questBetterMarker.SetActive(false);
            m_dailyQuestBetterMarker.SetActive(false);
        }

        /// <summary>
        /// Choosing the preset already active returns true without changes; if the stash refuses
        /// the preset, false is returned and nothing is refreshed. Otherwise the hero page is told,
        /// then the character and stats are rebuilt from the stash.
        /// </summary>
        public bool SetEquipmentPreset(GearElement element)
        {
            MightyPlayerStash playerStash = MightyGlobalData.Instance.PlayerProfile.Stash;
            if (element == playerStash.EquipmentPreset)
                return true;

            if (!playerStash.SetEquipmentPreset(element))
                return false;

            m_menuHero.OnEquipmentPresetChanged(element);

            OnPlayerEquipmentChanged();
            return true;
        }

        #endregion Notifications


        /// <summary>
        /// Opens the Hero menu with the online profile page as its sub-page.
        /// </summary>
        public void ShowOnlineProfileMenu()
        {
            ShowMenuFromFooterButton(FooterButtons.Hero, typeof(MenuHeroOnlineProfile));
        }

        /// <summary>
        /// Dresses the menu character in another profile's equipment and broadcasts the resulting
        /// stats; PlayerEquipmentChangedListeners are not called on this path.
        /// </summary>
        public void UpdateFromOnlineProfile(MightyOnlineProfile onlineProfile)
        {
            Gear[] gearList;
            onlineProfile.CloneEquippedStuff(out gearList);
            UpdatePlayerEquipment(gearList, false);
        }

        public FooterButtonReferencesContainer FooterButtonReferences { get { return m_footerButtonReferences; } }

        public MightyTutorialWatcherComponent TutorialWatcherComponent
        {
            get { return m_tutorialWatcherComponent; }
        }

        public MightyMetagame MightyMetagame { get { return m_mightyMetagame; } }

        public Button BackButton
        {
            get { return m_backButton; }
        }

        public Button CampaignButton { get { return m_campaignButton; } }

        #endregion

        #region DailyQuest

        public Button DailyQuestButton { get { return m_dailyQuestButton; } }
        public MenuDailyQuest DailyQuestMenu { get { return m_DailyQuestMenu; } }

        #endregion

        public MenuSkills MenuSkills { get { return m_menuSkills; } }

        #region Non serialized

        /// <summary>
        /// Keys are footer and header button GameObject names, read by StartFooterMenu; values are
        /// the triggers they open. Several buttons lead to the same menu, such as the three keys
        /// that open Shop.
        /// </summary>
        private static Dictionary<string, string> s_mapBtonNameToMenu = new Dictionary<string, string>() {
            {"GuildButton", FooterButtons.Guild },
            {"HeroButton", FooterButtons.Hero },
            {"CampaignButton", FooterButtons.Quest },
            {"EventButton", FooterButtons.Event },
            {"QuestButton", FooterButtons.Home },
            {"ShopButton", FooterButtons.Shop },
            {"MoreGemsButton", FooterButtons.Shop },
            {"MoreCoinsButton", FooterButtons.Shop }
        };

        #endregion
    }
}
