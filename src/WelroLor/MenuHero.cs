/*
 * Drives the hero menu page, which has three views: an intro screen with metascore, skills and
 * element presets; an equipment screen of eight gear-slot cards; and a read-only view of another
 * player's online profile. Start registers the page with the menu system, builds the slot cards
 * under their anchors and hides the page. PreShowMenu and ShowMenu then prepare and show either
 * the local view, built from the player's stash and profile, or the remote view when the sub-state
 * is MenuHeroOnlineProfile. The remote view is redrawn in Update, and only after a change flag is
 * set by SetUpFromOnlineProfile or by the target profile's Changed event.
 */
using System;
using System.Collections.Generic;

using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MenuHero : MonoBehaviourExtended
    {
        private CanvasGroup m_mainCanvasGroup;

        [SerializeField]
        [Header("IntroScreen")]
        private GameObject m_introScreen;
        private CanvasGroup m_introGroup;
        [SerializeField]
        private Button m_equipButton;
        [SerializeField]
        private Button m_skillButton;
        [SerializeField]
        private Button[] m_equipmentPresetButtons;
        [SerializeField]
        private GameObject m_betterEquipIndicator;
        [SerializeField]
        private Text m_metascoreLabel;

        [SerializeField]
        [Header("EquipScreen")]
        [Space]
        private GameObject m_focusPlane;
        [SerializeField]
        private GameObject m_equippedStuffScreen;
        [SerializeField]
        private GameObject m_betterMarkerPrefab;
        private CanvasGroup m_equipmentGroup;
        [SerializeField]
        private Button m_optimizeButton;
        [SerializeField]
        private GameObject m_anchorHelmet;
        [SerializeField]
        private GameObject m_anchorChest;
        [SerializeField]
        private GameObject m_anchorGauntlet;
        [SerializeField]
        private GameObject m_anchorMainHand;
        [SerializeField]
        private GameObject m_anchorShoulder;
        [SerializeField]
        private GameObject m_anchorPants;
        [SerializeField]
        private GameObject m_anchorBoot;
        [SerializeField]
        private GameObject m_anchorOffHand;

        /// <summary>
        /// The hash of the "GoodStat" trigger is computed once and shared by every indicator
        /// animator, so SetTrigger calls skip string hashing.
        /// </summary>
        private static int c_arrowAnimationHash = Animator.StringToHash("GoodStat");

        /// <summary>
        /// Per-slot bundle filled by _FillField. It is a struct, but the copy in m_equipUIs and the
        /// named field hold the same object references, so either copy reaches the same card,
        /// button and marker.
        /// </summary>
        private struct EquipUI
        {
            public MightyCard Card;
            public Button Button;
            public GameObject BetterIndicator;
            public Animator IndicatorAnimator;
            public GearSlot Slot;
        }

        private EquipUI          m_helmetUI;
        private EquipUI          m_chestUI;
        private EquipUI          m_gauntletUI;
        private EquipUI          m_mainHandUI;
        private EquipUI          m_shoulderUI;
        private EquipUI          m_pantsUI;
        private EquipUI          m_bootsUI;
        private EquipUI          m_offHandUI;
        /// <summary>
        /// Filled in FillEquipmentFields order. RefreshEquipCards iterates it, while the
        /// better-indicator and animation code works on the named fields.
        /// </summary>
        private List<EquipUI>    m_equipUIs = new List<EquipUI>();

        [SerializeField]
        private Sprite                      m_emptyskillIcon;
        [SerializeField]
        private GameObject                  m_skillButtonMarker;

        [SerializeField]
        [Space]
        [Header("Skills")]
        private Image[]                     m_skillsIcons = new Image[3];
        
        /// <summary>
        /// Reused buffer that LevelUpManager.GetSkills fills by ref on each skill refresh.
        /// </summary>
        private List<MightyLevelUpManager.RichSkillData> m_richSkillsData = new List<MightyLevelUpManager.RichSkillData>();

        public Button EquipButton { get { return m_equipButton; } }
        public GameObject AnchorChest { get { return m_anchorChest; } }
        public GameObject AnchorHandLeft { get { return m_anchorMainHand; } }

        /// <summary>
        /// Order matters: the canvas groups and slot cards must exist before HideMenu deactivates
        /// the page, because later refreshes use the cards.
        /// </summary>
        void Start()
        {
            m_mainCanvasGroup = GetComponent<CanvasGroup>();

            MightyMenuSystem menuSys = MightyMenuSystem.Instance;
            menuSys.RegisterHeroPage(this);
            m_introGroup = m_introScreen.GetComponent<CanvasGroup>();
            m_equipmentGroup = m_equippedStuffScreen.GetComponent<CanvasGroup>();
            FillEquipmentFields();
            HideMenu();
        }

        /// <summary>
        /// Removing the skill watcher stops skill changes from redrawing icons while the page is
        /// hidden. The local branch of ShowMenu registers it again.
        /// </summary>
        public void HideMenu()
        {
            MightyGlobalData.Instance.PlayerProfile.UnregisterSkillChangedWatcher(RefreshSkillsIcon);
            gameObject.SetActive(false);
            m_focusPlane.SetActive(false);
        }

        /// <summary>
        /// For the online-profile state, binds the target profile and calls Update at once.
        /// SetUpFromOnlineProfile leaves the change flag set, so the remote view is filled before
        /// showing. Any other state releases the target and refreshes the menu from the local
        /// player profile.
        /// </summary>
        public void PreShowMenu(Type nextState = null)
        {
            if (nextState == typeof(MenuHeroOnlineProfile))
            {
                SetUpFromOnlineProfile();
                Update();
            }
            else
            {
                SetDownOnlineProfile();
                MightyMenuSystem.Instance.UpdateFromPlayerProfile();
            }
        }

        /// <summary>
        /// SubState is stored here so the preset buttons know later whether to step the remote or
        /// the local preset. With stayOnScreen true, the equipment screen stays in front with its
        /// focus plane instead of returning to the intro screen.
        /// </summary>
        public void ShowMenu(bool stayOnScreen = false, Type subState = null)
        {
            gameObject.SetActive(true);
            SubState = subState;

            if (SubState == typeof(MenuHeroOnlineProfile))
            {
                // Update redraws only if a target change is pending. The local refresh steps below
                // are skipped for a remote profile.
                Update();
            }
            else
            {
                MightyMenuSystem.Instance.UpdateFromPlayerProfile();
                SetUpFromStash();
                RefreshElementIcons();
                RefreshElementPresetButtons();
                if (!stayOnScreen)
                {
                    SwitchToIntroScreen();
                }
                else
                {
                    m_focusPlane.SetActive(true);
                }
                MightyGlobalData.Instance.PlayerProfile.RegisterSkillChangedWatcher(RefreshSkillsIcon);
            }
        }

        private void SetCard(MightyCard card, Gear gear, GearType defaultGearType, MightyCard.AdditionalFlag cardAdditionalFlag)
        {
            card.SetCardData(gear, cardAdditionalFlag, CardType.Full, DropRarity.Common);
        }

        /// <summary>
        /// Redraws the slot cards first, then the per-slot better markers, the rounded metascore
        /// and the summary arrow on the intro screen.
        /// </summary>
        public void SetUpFromStash()
        {
            bool isAnyItemBetter = false;

            MightyGlobalData data = MightyGlobalData.Instance;
            MightyPlayerStash stash = data.PlayerProfile.Stash;

            RefreshEquipCards(stash);

            // The call is placed before the OR so it runs for every slot even after one slot
            // reports better gear. The reverse order would short-circuit and leave later markers
            // stale.
            isAnyItemBetter = _SetUpBetterIcon(m_helmetUI, stash) || isAnyItemBetter;
            isAnyItemBetter = _SetUpBetterIcon(m_chestUI, stash) || isAnyItemBetter;
            isAnyItemBetter = _SetUpBetterIcon(m_gauntletUI, stash) || isAnyItemBetter;
            isAnyItemBetter = _SetUpBetterIcon(m_shoulderUI, stash) || isAnyItemBetter;
            isAnyItemBetter = _SetUpBetterIcon(m_pantsUI, stash) || isAnyItemBetter;
            isAnyItemBetter = _SetUpBetterIcon(m_bootsUI, stash) || isAnyItemBetter;
            isAnyItemBetter = _SetUpBetterIcon(m_mainHandUI, stash) || isAnyItemBetter;
            isAnyItemBetter = _SetUpBetterIcon(m_offHandUI, stash) || isAnyItemBetter;

            // The float metascore is rounded to the nearest integer before formatting, for example
            // 1234.6 becomes 1235.
            uint newScore = (uint) Mathf.RoundToInt(stash.GetEquippedGearMetascore());
            m_metascoreLabel.text = NumberFormatter.Format(newScore, NumberFormatter.NumberFormat.Separators);
            m_betterEquipIndicator.SetActive(isAnyItemBetter);

            if (isAnyItemBetter)
            {
                m_betterEquipIndicator.GetComponent<Animator>().SetTrigger(c_arrowAnimationHash);
            }
        }

        /// <summary>
        /// Shows or hides the slot marker from the stash check. The arrow trigger fires only when
        /// the marker is active in the hierarchy; SwitchToEquipedStuff replays it when the
        /// equipment screen opens.
        /// </summary>
        static private bool _SetUpBetterIcon(EquipUI ui, MightyPlayerStash stash)
        {
            bool isBetter = stash.IsBetterStuffEquipped(ui.Slot);
            ui.BetterIndicator.SetActive(isBetter);

            if (isBetter && ui.BetterIndicator.activeInHierarchy)
            {
                ui.IndicatorAnimator.SetTrigger(c_arrowAnimationHash);
            }
            return isBetter;
        }

        /// <summary>
        /// Replays the arrow on markers already visible, without re-checking the stash.
        /// </summary>
        static private void _AnimateIconIfNeeded(EquipUI ui)
        {
            if (ui.BetterIndicator.activeInHierarchy)
            {
                ui.IndicatorAnimator.SetTrigger(c_arrowAnimationHash);
            }
        }

        /// <summary>
        /// For each icon, an equipped skill shows its own icon in white. An empty slot stays hidden
        /// until the player's level reaches that slot's unlock level, then shows the empty icon
        /// with a tint. For example, with slot 2 empty, UnlockLevel 10 and current level 12, the
        /// tinted empty icon appears. EquippedSkills and m_richSkillsData need at least as many
        /// entries as there are icons.
        /// </summary>
        public void RefreshSkillsIcon()
        {
            MightyMenuSystem menuSys = MightyMenuSystem.Instance;
            menuSys.LevelUpManager.GetSkills(ref m_richSkillsData);

            MightyPlayerProfile pp = MightyGlobalData.Instance.PlayerProfile;
            SkillData[] skillDatas = pp.EquippedSkills;
            for (int i = 0; i < m_skillsIcons.Length; ++i)
            {
                m_skillsIcons[i].gameObject.GetComponent<Button>().interactable = true;
                if (skillDatas[i] == null)
                {
                    m_skillsIcons[i].gameObject.SetActive(false);
                    if (m_richSkillsData[i].UnlockLevel <= pp.Experience.CurrentLevel)
                    {
                        m_skillsIcons[i].gameObject.SetActive(true);
                        m_skillsIcons[i].sprite = m_emptyskillIcon;
                        Color newColor = Color.white;
                        ColorUtility.TryParseHtmlString("#C4EBEE80", out newColor);
                        m_skillsIcons[i].color = newColor;
                    }
                }
                else
                {
                    m_skillsIcons[i].gameObject.SetActive(true);
                    m_skillsIcons[i].color = Color.white;
                    m_skillsIcons[i].sprite = skillDatas[i].m_icon;
                }
            }

            // The marker follows the menu system's unlocked-skill flag here.
            // RefreshSkillUnlockedMarker instead uses whether all skills are equipped.
            m_skillButtonMarker.SetActive(MightyMenuSystem.Instance.HasUnlockedSkill);
        }

        public void RefreshSkillUnlockedMarker()
        {
            m_skillButtonMarker.SetActive(!MightyGlobalData.Instance.PlayerProfile.HasAllSkillsEquipped());
        }

        /// <summary>
        /// Bound per slot by _SetupBtn, with the slot passed as an int and cast back. Hides this
        /// page, then pushes a history entry whose back callback returns from the equipment list to
        /// the hero page, before opening the list for that slot.
        /// </summary>
        void OnEquipmentSlotPressed(int gearSlot)
        {
            MightyMenuSystem menuSys = MightyMenuSystem.Instance;
            menuSys.SharedAudio.PlayButtonReleased();
            menuSys.SetTriggerOnAnimators("Equip");

            HideMenu();

            menuSys.HistoryPush(MightyMenuSystem.HistoryLevel.EquipmentList, FromStashToEquiped);

            GearSlot slot = (GearSlot)gearSlot;
            menuSys.GoToEquipmentScreen(slot);
        }

        /// <summary>
        /// The history entry restores the intro screen when the player goes back.
        /// </summary>
        public void OnEquipedButtonPressed()
        {
            MightyMenuSystem menuSys = MightyMenuSystem.Instance;
            SwitchToEquipedStuff();
            menuSys.SharedAudio.PlayButtonReleased();
            menuSys.HistoryPush(MightyMenuSystem.HistoryLevel.MenuEquipment, SwitchToIntroScreen);
        }

        /// <summary>
        /// In the remote view, steps the target profile's preset. Locally, advances through
        /// GearElement values modulo Count, so the last value wraps to 0, and repeats until
        /// SetEquipmentPreset accepts one.
        /// </summary>
        public void OnNextEquipmentPresetButtonPressed()
        {
            if (SubState == typeof(MenuHeroOnlineProfile))
            {
                if (m_targetProfile != null) m_targetProfile.SetNextPreset();
                MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased();
            }
            else
            {
                MightyPlayerStash stash = MightyGlobalData.Instance.PlayerProfile.Stash;
                GearElement nextPreset = stash.EquipmentPreset;

                do
                {
                    nextPreset = (GearElement)(((int)nextPreset + 1) % (int)GearElement.Count);
                }
                while (!MightyMenuSystem.Instance.SetEquipmentPreset(nextPreset));

                MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased();
            }
        }

        /// <summary>
        /// Local counterpart of the next-preset handler, stepping down and wrapping from -1 to 3
        /// until SetEquipmentPreset accepts a value.
        /// </summary>
        public void OnPreviousEquipmentPresetButtonPressed()
        {
            if (SubState == typeof(MenuHeroOnlineProfile))
            {
                if (m_targetProfile != null) m_targetProfile.SetPreviousPreset();
                MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased();
            }
            else
            {
                MightyPlayerStash stash = MightyGlobalData.Instance.PlayerProfile.Stash;
                int nextPreset = (int)stash.EquipmentPreset;

                do
                {
                    --nextPreset;
                    if (nextPreset == -1)
                    {
                        nextPreset = 3;
                    }
                }
                while (!MightyMenuSystem.Instance.SetEquipmentPreset((GearElement)nextPreset));

                
                MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased();
            }
        }

        /// <summary>
        /// Redraws cards, skills and element highlights from the stash's current preset rather than
        /// from the argument.
        /// </summary>
        public void OnEquipmentPresetChanged(GearElement element)
        {
            SetUpFromStash();
            RefreshSkillsIcon();
            RefreshElementIcons();
        }

        public void OnStashButtonPressed()
        {
        }

        /// <summary>
        /// The focus plane accompanies the equipment screen. The arrows are replayed because
        /// markers set while the screen was hidden did not trigger.
        /// </summary>
        private void SwitchToEquipedStuff()
        {
            m_introScreen.SetActive(false);
            m_equippedStuffScreen.SetActive(true);
            m_focusPlane.SetActive(true);

            _AnimateIconIfNeeded(m_helmetUI);
            _AnimateIconIfNeeded(m_chestUI);
            _AnimateIconIfNeeded(m_gauntletUI);
            _AnimateIconIfNeeded(m_mainHandUI);
            _AnimateIconIfNeeded(m_shoulderUI);
            _AnimateIconIfNeeded(m_pantsUI);
            _AnimateIconIfNeeded(m_bootsUI);
            _AnimateIconIfNeeded(m_offHandUI);
        }

        /// <summary>
        /// Skill icons are refreshed on each return to the intro screen. The summary arrow replays
        /// if it is still shown.
        /// </summary>
        private void SwitchToIntroScreen()
        {
            m_introScreen.SetActive(true);
            m_focusPlane.SetActive(false);
            m_equippedStuffScreen.SetActive(false);

            RefreshSkillsIcon();

            if (m_betterEquipIndicator.activeSelf)
            {
                m_betterEquipIndicator.GetComponent<Animator>().SetTrigger(c_arrowAnimationHash);
            }
        }

        private void FromStashToEquiped()
        {
            MightyMenuSystem menuSys = MightyMenuSystem.Instance;
            menuSys.GoFromEquipToHero();
        }

        /// <summary>
        /// Saving, notifying the menu system, redrawing and tracking happen only when optimisation
        /// reports success. The tracked scores are truncated to int, while the label rounds, so
        /// 99.7 is sent as 99 but shown as 100.
        /// </summary>
        public void OnOptimizePressed()
        {
            MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased();

            MightyPlayerProfile data = MightyGlobalData.Instance.PlayerProfile;
            float oldScore = data.Stash.GetEquippedGearMetascore();
            bool success = data.Stash.OptimizeEquipedStuff();
            if (success)
            {
                data.IsDirty = true;
                SaveManager.Instance.Save(data);

                MightyMenuSystem.Instance.OnPlayerEquipmentChanged();
                SetUpFromStash();

                float newScore = data.Stash.GetEquippedGearMetascore();
                string levelID = MightyGlobalData.Instance.PlayerProfile.LevelDescriptionData.LevelID;
                MightyTrackingManager.OptimizeEvent((int)oldScore, (int)newScore, levelID);
            }
        }

        /// <summary>
        /// Preset buttons appear only with two or more discovered elements. With one, cycling would
        /// have no other preset to reach.
        /// </summary>
        public void RefreshElementPresetButtons()
        {
            MightyPlayerProfile data = MightyGlobalData.Instance.PlayerProfile;
            int discoveredCount = data.GetDiscoveredElementsCount();
            foreach (Button button in m_equipmentPresetButtons)
            {
                button.gameObject.SetActive(discoveredCount > 1);
            }
        }

        /// <summary>
        /// Runs once from Start. The call order fixes the order of m_equipUIs.
        /// </summary>
        private void FillEquipmentFields()
        {
            _FillField(m_anchorHelmet, ref m_helmetUI, GearSlot.Helmet);
            _FillField(m_anchorChest, ref m_chestUI, GearSlot.Chest);
            _FillField(m_anchorGauntlet, ref m_gauntletUI, GearSlot.Gauntlets);
            _FillField(m_anchorMainHand, ref m_mainHandUI, GearSlot.MainHand);
            _FillField(m_anchorShoulder, ref m_shoulderUI, GearSlot.Shoulder);
            _FillField(m_anchorPants, ref m_pantsUI, GearSlot.Pants);
            _FillField(m_anchorBoot, ref m_bootsUI, GearSlot.Boots);
            _FillField(m_anchorOffHand, ref m_offHandUI, GearSlot.OffHand);
        }

        /// <summary>
        /// Creates a small card under the anchor, keeping local layout because worldPositionStays
        /// is false, and adds a better-marker child. The click is wired, the references are written
        /// into the named field through ref, and a copy is then appended to m_equipUIs.
        /// </summary>
        private void _FillField(GameObject src, ref EquipUI container, GearSlot slot)
        {
            container.Slot = slot;

            MightyCard instance = MightyCardData.InstantiateMightyCard(CardFormat.Small);
            instance.transform.SetParent(src.transform, false);

            GameObject marker = Instantiate(m_betterMarkerPrefab);
            marker.transform.SetParent(instance.transform, false);

            _SetupBtn(instance, slot);

            container.Card = instance;
            container.Button = instance.Button;
            container.BetterIndicator = marker;
            container.IndicatorAnimator = marker.GetComponent<Animator>();
            m_equipUIs.Add(container);
        }

        /// <summary>
        /// Existing listeners are cleared first so each card calls only its own slot handler. The
        /// slot is captured per call, so each lambda keeps its own value.
        /// </summary>
        private void _SetupBtn(MightyCard card, GearSlot slot)
        {
            if (card.Button)
            {
                card.Button.onClick.RemoveAllListeners();
            }

            card.Buttonize(() => OnEquipmentSlotPressed((int)slot));
        }

        /// <summary>
        /// Each card is redrawn from whatever gear the stash reports for its slot.
        /// </summary>
        private void RefreshEquipCards(MightyPlayerStash stash)
        {
            foreach (var u in m_equipUIs)
            {
                Gear g = stash.GetEquippedGear(u.Slot);
                u.Card.SetCardData(g, MightyCard.AdditionalFlag.None, CardType.Small, DropRarity.Common);
            }
        }
        
        /// <summary>
        /// Icon i stands for GearElement value i. Undiscovered elements are hidden, and the stash's
        /// current preset gets the selected colour and an enabled Shadow. Every icon needs a Shadow
        /// component. For example, preset value 2 highlights icon 2 only.
        /// </summary>
        private void RefreshElementIcons()
        {
            MightyPlayerProfile data = MightyGlobalData.Instance.PlayerProfile;

            for (int i = 0; i < m_elementIcons.Length; ++i)
            {
                GearElement elem = (GearElement)i;
                GameObject imgObj = m_elementIcons[i].gameObject;
                bool hasElem = data.HasDiscoveredElement(elem);
                imgObj.SetActive(hasElem);

                //Color
                bool isSelectedElem = data.Stash.EquipmentPreset == elem;
                m_elementIcons[i].color = isSelectedElem ? m_selectedIconColor : m_defaultIconColor;

                //Shadow
                Shadow shadow = m_elementIcons[i].GetComponent<Shadow>();
                shadow.enabled = isSelectedElem;
            }
        }
        
        public Image[] SkillIcons { get { return m_skillsIcons; } }
        public Button SkillButton { get { return m_skillButton; } }
        public Button OptimizeButton { get { return m_optimizeButton; } }
        public GameObject AnchorHelmet { get { return m_anchorHelmet; } }
        public GameObject AnchorGauntlet { get { return m_anchorGauntlet; } }
        public GameObject AnchorShoulder { get { return m_anchorShoulder; } }
        public GameObject AnchorPants { get { return m_anchorPants; } }
        public GameObject AnchorBoot { get { return m_anchorBoot; } }
        public GameObject AnchorOffHand { get { return m_anchorOffHand; } }

        [Space]
        [Header("Bottom bar")]
        [SerializeField]
        private Image[]                     m_elementIcons;
        [SerializeField]
        private Color                       m_defaultIconColor;
        [SerializeField]
        private Color                       m_selectedIconColor;


        /// <summary>
        /// Set by ShowMenu and read by the preset buttons. It is kept out of serialization.
        /// </summary>
        [NonSerialized]
        public Type SubState;

        [Space]
        [SerializeField]
        [Header("Other Player Info")]
        private GameObject m_targetInfo;
        /// <summary>
        /// Bound in SetUpFromOnlineProfile and released in SetDownOnlineProfile, which also
        /// unsubscribes ContentChanged.
        /// </summary>
        private MightyOnlineProfile m_targetProfile;
        /// <summary>
        /// Set on setup and on each Changed event, cleared by Update after it starts a redraw.
        /// Several changes within one frame cause one redraw.
        /// </summary>
        private bool m_targetUpdated;
        /// <summary>
        /// Parallel to m_targetStatNames and m_targetStatValues. An empty name gives a row whose
        /// name and value are blank.
        /// </summary>
        private List<string> m_targetPropertyNames;

        [SerializeField]
        private GameObject m_targetStatTemplate;
        [SerializeField]
        private GameObject m_targetStatsContainer;
        [SerializeField]
        private Text m_targetNameText;
        [SerializeField]
        private Text m_targetScoreText;
        [SerializeField]
        private Button m_targetGuildButton;
        private Text[] m_targetStatNames;
        private Text[] m_targetStatValues;

        /// <summary>
        /// Runs every frame but redraws only when flagged and a target is bound. It hides the local
        /// equip and skill controls, fills the stat values, handles obsolete versus current
        /// profiles, then sets the element icons from the target.
        /// </summary>
        void Update()
        {
		
            if (m_targetUpdated && m_targetProfile != null)
            {
                // Cleared before the redraw, so a Changed event raised during it schedules another
                // pass on the next frame.
                m_targetUpdated = false;

                m_introScreen.SetActive(true);
                m_equippedStuffScreen.SetActive(false);
                m_equipButton.gameObject.SetActive(false);
                m_skillButton.gameObject.SetActive(false);

                for (int i = 0; i < m_targetPropertyNames.Count; i++)
                {
                    string name = m_targetPropertyNames[i];
                    if (name != string.Empty)
                    {
                        string value = Convert.ToString(m_targetProfile[name]);

                        // truncate string because we don't have space in the UI
                        int length = value.Length;
                        // Keeps the first 10 characters and adds "..." when longer, for example a
                        // 13-character value becomes its first 10 characters plus "...". Values of
                        // 10 characters or fewer show whole.
                        m_targetStatValues[i].text = value.Substring(0, Math.Min(length, 10)) + (length > 10 ? "..." : string.Empty);
                    }
                    else
                    {
                        m_targetStatValues[i].text = string.Empty;
                    }
                }

                // An obsolete profile clears metascore, name and score, hides the guild button and
                // shows empty, non-clickable skill icons.
                if (m_targetProfile.IsObsolete)
                {
                    m_metascoreLabel.text = string.Empty;

                    m_targetNameText.text = string.Empty;
                    m_targetScoreText.text = string.Empty;

                    m_targetGuildButton.GetComponentInChildren<Text>().text = string.Format("{0} ({1})", m_targetProfile.GuildName, m_targetProfile.GuildRole);
                    m_targetGuildButton.gameObject.SetActive(false);


                    for (int i = 0; i < 3; ++i)
                    {
                        m_skillsIcons[i].sprite = m_emptyskillIcon;
                        m_skillsIcons[i].gameObject.GetComponent<Button>().interactable = false;
                    }
                }
                else
                {
                    MightyMenuSystem.Instance.UpdateFromOnlineProfile(m_targetProfile);

                    ulong value = (ulong)m_targetProfile.Metascore;
                    m_metascoreLabel.text = NumberFormatter.Format(value, NumberFormatter.NumberFormat.Separators);

                    m_targetNameText.text = m_targetProfile.Name;
                    m_targetScoreText.text = string.Format("Lvl {0} Meta {1}", m_targetProfile.Level, m_targetProfile.Metascore);

                    // A GuildId of -1 hides the guild button. Any other value shows it with the
                    // guild name and role.
                    if (m_targetProfile.GuildId != -1)
                    {
                        // Passing true includes inactive children, since the button may still be
                        // inactive at this point.
                        m_targetGuildButton.GetComponentInChildren<Text>(true).text = string.Format("{0} ({1})", m_targetProfile.GuildName, m_targetProfile.GuildRole);
                        m_targetGuildButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_targetGuildButton.gameObject.SetActive(false);
                    }

                    for (int i = 0; i < 3; ++i)
                    {
                        SkillData asset = null;
                        // The target may list fewer than three skills; a missing or empty id shows
                        // the empty icon.
                        if (i < m_targetProfile.Skills.Count && !string.IsNullOrEmpty(m_targetProfile.Skills[i]))
                        {
                            string idStr = m_targetProfile.Skills[i];
                            asset = (SkillData)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(idStr, "Data/AssetDatabase");
                        }

                        if (asset == null)
                        {
                            m_skillsIcons[i].sprite = m_emptyskillIcon;
                        }
                        else
                        {
                            m_skillsIcons[i].sprite = asset.m_icon;
                        }
                        
                        m_skillsIcons[i].gameObject.GetComponent<Button>().interactable = false;
                    }
                }

                // Same highlighting rules as RefreshElementIcons, but read from the target
                // profile.
                for (int i = 0; i < m_elementIcons.Length; ++i)
                {
                    GearElement elem = (GearElement)i;
                    GameObject imgObj = m_elementIcons[i].gameObject;
                    bool hasElem = m_targetProfile.HasDiscoveredElement(elem);
                    imgObj.SetActive(hasElem);

                    //Color
                    bool isSelectedElem = m_targetProfile.EquipmentPreset == elem;
                    m_elementIcons[i].color = isSelectedElem ? m_selectedIconColor : m_defaultIconColor;

                    //Shadow
                    Shadow shadow = m_elementIcons[i].GetComponent<Shadow>();
                    shadow.enabled = isSelectedElem;
                }
            }
        }

        /// <summary>
        /// Unsubscribing stops a released profile from setting the change flag and keeps it from
        /// holding a reference to this page.
        /// </summary>
        public void SetDownOnlineProfile()
        {
            m_targetInfo.SetActive(false);

            if (m_targetProfile != null)
            {
                m_targetProfile.Changed -= ContentChanged;
                m_targetProfile = null;
            }
        }

        /// <summary>
        /// OnlineMainProcess.TargetProfile must be set, or the property-name call throws. The
        /// method blanks the skill icons, shows the target panel and rebuilds one stat row per
        /// public property name.
        /// </summary>
        public void SetUpFromOnlineProfile()
        {
            OnlineMainProcess online = OnlineMainProcess.Instance;
            MightyOnlineProfile profile = online.TargetProfile;

            m_introScreen.SetActive(false);
            for (int i = 0; i < 3; ++i)
            {
                m_skillsIcons[i].sprite = m_emptyskillIcon;
                m_skillsIcons[i].gameObject.GetComponent<Button>().interactable = false;
            }

            m_targetInfo.SetActive(true);

            m_targetProfile = profile;
            m_targetPropertyNames = m_targetProfile.GetPublicPropertyNames();

            // The template is detached before the container's children are cleared, so the old
            // rows can be destroyed without it. It is deactivated, and each copy is activated on
            // its own.
            m_targetStatTemplate.transform.SetParent(null);
            m_targetStatTemplate.SetActive(false);

            m_targetStatValues = new Text[m_targetPropertyNames.Count];
            m_targetStatNames = new Text[m_targetPropertyNames.Count];
            m_targetStatsContainer.transform.DestroyChildren();
            for (int i = 0; i < m_targetPropertyNames.Count; i++)
            {
                GameObject statInstance = Instantiate(
                    m_targetStatTemplate, transform.position, transform.rotation);
                statInstance.transform.SetParent(m_targetStatsContainer.transform, false);

                // Each stat row copy needs children named StatValue and StatName. Find returns
                // null otherwise, and GetComponent on it throws.
                m_targetStatValues[i] = statInstance.transform.Find("StatValue").GetComponent<Text>();
                m_targetStatNames[i] = statInstance.transform.Find("StatName").GetComponent<Text>();

                string name = m_targetPropertyNames[i];
                if (name != string.Empty)
                {
                    m_targetStatNames[i].text = name + ":";
                }
                else
                {
                    m_targetStatNames[i].text = string.Empty;
                }

                // The scale is reset so the copies show at unit scale inside the container.
                statInstance.transform.localScale = Vector3.one;

                statInstance.SetActive(true);
            }

            // The flag makes the next Update fill the values. Subscribing lets later profile
            // changes trigger redraws.
            m_targetUpdated = true;
            m_targetProfile.Changed += ContentChanged;
        }

        private void ContentChanged()
        {
            m_targetUpdated = true;
        }

        /// <summary>
        /// Lists members of the target's guild. The button is shown only when the GuildId is not
        /// -1.
        /// </summary>
        public void OnTargetGuildButtonPressed()
        {
            OnlineMainProcess.Instance.ListMember(m_targetProfile.GuildId);
        }

        public void OnTargetNameButtonPressed()
        {
            // Looks up the root object by its absolute name and passes it with the target's
            // profile id to the context menu.
            GameObject vueMenu = GameObject.Find("/MenuUI");
            GuildProfileContextMenu.Show(vueMenu, m_targetProfile.ProfileId, null);
        }
    }
}
