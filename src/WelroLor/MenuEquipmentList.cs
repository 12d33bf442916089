/*
 * Drives an equipment screen that lists the player's stashed gear for one gear slot as a grid of
 * pooled cards. The player can select a card to open a contextual menu, compare it with the worn
 * item and equip it. ManualStart must run first: it wires the slot buttons, builds the comparison
 * banner cards and statistic rows, and creates the card pool. ShowMenu and every rebuild go
 * through RefreshWithGearSlot, which reorders m_gears with the worn item first, fills the pool
 * through Populate, records the worn gear and its card, and clears the selection. Equipping,
 * closing a details popup or switching the player view each call Refresh, which empties the grid
 * and rebuilds it.
 */
using System;
using Rendavio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

namespace WelroLor
{
    public class MenuEquipmentList : MonoBehaviourExtended
    {
		/// <summary>
		/// Name given to each wrapper GameObject that InstanciateCard creates around a pooled card.
		/// </summary>
		private const string c_cardSlotName = "CardSlot";
		
		/// <summary>
		/// Title text per slot, read through SlotName when RefreshWithGearSlot sets the header; the
		/// last two entries carry angle-bracketed labels rather than display names.
		/// </summary>
		public static Dictionary<GearSlot, string> s_gearLabels = new Dictionary<GearSlot, string>()
		{
			{ GearSlot.Helmet,   "Headgears" },
			{ GearSlot.Shoulder, "Shoulders" },
			{ GearSlot.Chest,    "Chests" },
			{ GearSlot.Gauntlets,"Gauntlets" },
			{ GearSlot.Pants,    "Pants" },
			{ GearSlot.Boots,    "Boots" },
			{ GearSlot.MainHand, "Weapons" },
			{ GearSlot.OffHand,  "Off-hands" },
            { GearSlot.GearSlots, "<GearSlots>"},
            { GearSlot.FullBody, "<FullBody>"}
		};
        /// <summary>
        /// Indexes the dictionary directly, so a slot without an entry throws KeyNotFoundException.
        /// </summary>
        public static string SlotName(GearSlot slot) { return s_gearLabels[slot]; }
		
		/// <summary>
		/// Slot currently listed. RefreshWithGearSlot writes it, and the next/previous navigation
		/// and Refresh read it.
		/// </summary>
		private GearSlot m_displayedGearSlot;

        /// <summary>
        /// Gears shown in the grid, in card order: the worn item, if any, at index 0, then the rest
        /// in Gear.CompareDescendingOrder order. Card index i and m_selectedIndex both index this
        /// list.
        /// </summary>
        private List<Gear> m_gears;

        /// <summary>
        /// Added to the selected card's offset in MatchScrollViewOnSelectedCard, so the chosen card
        /// lands this far from the top of the content rather than flush against it.
        /// </summary>
        [SerializeField] private float m_scrollOffsetY = 300;

        #region References
        private GridLayoutGroup m_layout;

        private GearDetailsPopup m_detailPopupRef;
        #endregion

        /// <summary>
        /// Read from the global data on each access, so it follows whatever profile is current
        /// instead of one captured at start.
        /// </summary>
        private MightyPlayerProfile m_playerprofileRef { get { return MightyGlobalData.Instance.PlayerProfile; } }

        public GearSlot GearSlot { get { return m_displayedGearSlot; } }

        #region Contextual menu
        /// <summary>
        /// Turned on by ShowMenu and off by HideMenu.
        /// </summary>
        [Header("Focus plane")]
        [SerializeField]
        GameObject m_focusPlane;

        [Header("Contextual menu")]
        [SerializeField]
        ContextualMenuButtonReferencesContainer m_contextualMenuButtonReferences;

        [SerializeField]
        GameObject m_contentContainer;

        [SerializeField]
        GameObject m_contextualMenu;

        /// <summary>
        /// Copy of the selected card shown inside the contextual menu. CreateContextualCard builds
        /// it once, and clicking it unselects.
        /// </summary>
        MightyCard m_contextualMightyCard;

        [SerializeField]
        GameObject m_contextualCardHolder;

        [Header("Scroll view")]
        [SerializeField]
        ScrollRect m_scrollRect;
        #endregion

        #region Accessors
        [Serializable]
        public struct ContextualMenuButtonReferencesContainer
        {
            /// <summary>
            /// SelectCard hides the equip button when the selected gear is already worn.
            /// </summary>
            public Button EquipButton, InfoButton;
        }

        public ContextualMenuButtonReferencesContainer ContextualMenuButtonReferences { get { return m_contextualMenuButtonReferences; } }
        #endregion

        #region GearSlot buttons
        [Header("Texts")]
        [SerializeField]
        private Text m_titleText;

        [Header("Gear selection")]
        [SerializeField]
        private GearSlotButton[] m_gearSlotButtons;
        [SerializeField]
        private GameObject m_prefabBetterIndicator;

        [System.Serializable]
        public struct GearSlotButtonState
        {
            public Color IconColor;
            public Color ShadowColor;
            public Sprite BackSprite;
            public bool ButtonEnabled;
            public bool UseAdditionalObjects;
        }
        [SerializeField]
        GearSlotButtonState m_slotSelectedState;
        [SerializeField]
        GearSlotButtonState m_slotNotSelectedState;

        #region GearSlots's logic
        private void InitializeGearSlotButtons()
        {
            // Old listeners are cleared before adding, so running this again does not stack
            // duplicate SwitchToGearSlot calls; each lambda captures its own foreach variable.
            foreach (var gearSlotBton in m_gearSlotButtons)
            {
                gearSlotBton.Button.onClick.RemoveAllListeners();
                gearSlotBton.Button.onClick.AddListener(() => SwitchToGearSlot(gearSlotBton.GearSlot));
                gearSlotBton.AddBetterIndicator(m_prefabBetterIndicator);
            }
        }

        private void SwitchToGearSlot(GearSlot slot)
        {
            // Depopulate first hides every pooled slot, because Populate only turns on as many
            // slots as the new slot's list needs.
            Depopulate();
            RefreshWithGearSlot(slot);
        }

        /// <summary>
        /// Remainder that is never negative. C# % keeps the dividend's sign, so -1 % 8 is -1, while
        /// mod(-1, 8) gives 7.
        /// </summary>
        int mod(int x, int m)
        {
            int r = x % m;
            return r < 0 ? r + m : r;
        }

        public void SelectNextGearSlot()
        {
            int current = (int)m_displayedGearSlot;
            // Steps through the eight slot values 1 to 8 with wrap-around: current 3 gives 4, and
            // current 8 gives (8 % 8) + 1 = 1.
            int count = 8;

            var nextIndex = (current % count) + 1;
            SwitchToGearSlot((GearSlot)nextIndex);
        }

        public void SelectPreviousGearSlot()
        {
            int current = (int)m_displayedGearSlot;
            int count = 8;

            // Shifts to 0-based, steps back, then shifts to 1-based again: current 5 gives mod(3,
            // 8) + 1 = 4, and current 1 gives mod(-1, 8) + 1 = 8.
            var nextIndex = mod(current - 2, count) + 1;
            SwitchToGearSlot((GearSlot)nextIndex);
        }


        /// <summary>
        /// Not serialized, so Unity never replaces this instance; tutorials reach it through
        /// TutorialWatcherComponent.
        /// </summary>
        [System.NonSerialized]
        private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();
        #endregion

        #region Style
        public void SelectGearSlot(GearSlot gearSlot)
        {
            for (int i = 0; i < m_gearSlotButtons.Length; i++)
            {
                GearSlotButtonState state;
                // Buttons whose slot matches gearSlot get the selected style; every other button
                // is reset to the not-selected style.
                if (m_gearSlotButtons[i].GearSlot == gearSlot)
                    state = m_slotSelectedState;
                else
                    state = m_slotNotSelectedState;


                m_gearSlotButtons[i].ApplyState(state);

            }
               
        }
        #endregion
        #endregion

        #region Compare section
        [Header("Cards, stats, metascore and comparison")]
        [SerializeField]
        private RectTransform m_noCardSelectedEquipCardSlot;
        /// <summary>
        /// Banner card that shows the worn gear alone when no comparison runs.
        /// InitializeComparisonBanner creates it together with the two comparison cards below.
        /// </summary>
        private MightyCard m_noCardSelectedEquipCard;
        private GameObject m_noCardSelectedEquipCardRoot;

        [SerializeField]
        private RectTransform m_comparisonEquipCardSlot;
        private MightyCard m_comparisonEquipCard;
        private GameObject m_comparisonEquipCardRoot;

        [SerializeField]
        private RectTransform m_comparisonSelectedCardSlot;
        private MightyCard m_comparisonSelectedCard;
        /// <summary>
        /// The root for the selected card is its slot's parent, so toggling it shows or hides that
        /// whole parent object.
        /// </summary>
        private GameObject m_comparisonSelectedCardRoot;

        [SerializeField]
        private Text m_metascoreText;
        [SerializeField]
        private Text m_metascoreComparisonResultText;

        [SerializeField]
        private Color m_badDiffColor = new Color(240, 54, 76, 255) / 255.0f;
        [SerializeField]
        private Color m_goodDiffColor = new Color(80, 170, 47, 255) / 255.0f;
        /// <summary>
        /// Hex forms of the colors, computed once in InitializeComparisonBanner for use inside
        /// rich-text color tags.
        /// </summary>
        private string m_badDiffColorHex;
        private string m_goodDiffColorHex;
        
        [SerializeField]
        private Color m_highlightedTextColor = new Color(252, 145, 42, 255) / 255.0f;
        [SerializeField]
        private Color m_standardTextColor = new Color(0, 104, 118, 255) / 255.0f;
        private string m_highlightedTextColor_HTML;
        private string m_standardTextColor_HTML;
        
        private const string c_badDiffSign = "-";
        private const string c_goodDiffSign = "+";
        /// <summary>
        /// Rich-text pattern where {0} is the color hex, {1} the sign and {2} the formatted
        /// absolute difference; a gain of 120 shows as "(+120)" in the good color.
        /// </summary>
        private const string c_comparisonTextFormat = "<color=#{0}>({1}{2})</color>";

        
        [SerializeField]
        private RectTransform m_statsLayout;
        [SerializeField]
        private GameObject m_gearStatisticPrefab;
        /// <summary>
        /// Holds one statistic row per entry of s_watchedGearStatistics, matched by index.
        /// </summary>
        private GearStatisticUI[] m_gearStatisticElements;

        [SerializeField]
        private AffixDescriptionScrolling m_affixDescriptionScrolling;

        /// <summary>
        /// The order here sets the order of the statistic rows and of m_gearStatisticElements.
        /// </summary>
        static string[] s_watchedGearStatistics = { "DPS", "DEF", "CHD", "HP" };

        /// <summary>
        /// Key is the worn gear from the stash and Value is the grid card that shows it. Both are
        /// null until RefreshWithGearSlot sets them, and either can be null when nothing is worn.
        /// </summary>
        KeyValuePair<Gear,MightyCard> m_equippedGear = new KeyValuePair<Gear, MightyCard>();
        
        private void InitializeComparisonBanner()
        {
            // Builds the three banner cards and hides their roots until StopComparison or
            // StartComparison picks a layout. It then caches the hex colors and creates a
            // statistic row for each watched statistic under m_statsLayout.
            m_noCardSelectedEquipCard = CreateCardInSlot(m_noCardSelectedEquipCardSlot);
            m_comparisonEquipCard = CreateCardInSlot(m_comparisonEquipCardSlot);
            m_comparisonSelectedCard = CreateCardInSlot(m_comparisonSelectedCardSlot);

            m_noCardSelectedEquipCardRoot = m_noCardSelectedEquipCardSlot.gameObject;
            m_comparisonEquipCardRoot = m_comparisonEquipCardSlot.gameObject;
            m_comparisonSelectedCardRoot = m_comparisonSelectedCardSlot.parent.gameObject;

            m_noCardSelectedEquipCardRoot.SetActive(false);
            m_comparisonEquipCardRoot.SetActive(false);
            m_comparisonSelectedCardRoot.SetActive(false);

            // ToHtmlStringRGB gives six hex digits without '#'; the format strings supply the '#'.
            m_badDiffColorHex = ColorUtility.ToHtmlStringRGB(m_badDiffColor);
            m_goodDiffColorHex = ColorUtility.ToHtmlStringRGB(m_goodDiffColor);

            m_highlightedTextColor_HTML = ColorUtility.ToHtmlStringRGB(m_highlightedTextColor);
            m_standardTextColor_HTML = ColorUtility.ToHtmlStringRGB(m_standardTextColor);

            m_gearStatisticElements = new GearStatisticUI[s_watchedGearStatistics.Length];
            for (int i = 0; i < s_watchedGearStatistics.Length; i++)
            {
                var gearStatisticsObj = GameObject.Instantiate(m_gearStatisticPrefab, m_statsLayout, false);
                var gearSTatisticUIScript = gearStatisticsObj.GetComponent<GearStatisticUI>();

                m_gearStatisticElements[i] = gearSTatisticUIScript;
            }
        }

        private void RefreshGearSlotsBannerBetterMarkers()
        {
            // Each button's indicator starts when the stash's IsBetterStuffEquipped returns true
            // for its slot, and stops otherwise.
            var myDatas = MightyGlobalData.Instance.PlayerProfile.Stash;
            var menuGearSlot = m_gearSlotButtons;
            foreach (var slotButton in menuGearSlot)
            {
                var slot = slotButton.GearSlot;
                if(myDatas.IsBetterStuffEquipped(slot))
                {
                    slotButton.StartBetterIndicator();
                }
                else
                {
                    slotButton.StopBetterIndicator();
                }
            }
        }

        /// <summary>
        /// Convenient function to register a action made with a card
        /// </summary>
        /// <param name="card"></param>
        /// <param name="action"></param>
        static void AddClickDelegateOnMightyCard(MightyCard card, UnityAction action)
        {
            // A card that already has a Button gets its listeners replaced, so only the newest
            // action fires. A card without one receives the action through Buttonize.
            if (null != card.Button)
            {
                card.Button.onClick.RemoveAllListeners();
                card.Button.onClick.AddListener(action);
            }
            else
            {
                card.Buttonize(action);
            }
        }

        private void StopComparison()
        {
            // The single card is filled only when a worn card exists; otherwise the banner still
            // shows, with whatever it held before. Clicking it opens the details popup for the
            // worn gear and registers OnDetailPopupExit, so closing the popup triggers Refresh.
            if (null != m_equippedGear.Value)
            {
                m_noCardSelectedEquipCard.CopyFromCard(m_equippedGear.Value);
                AddClickDelegateOnMightyCard(m_noCardSelectedEquipCard, () =>
                {
                    GearDetailsPopup.ShowGearPopup(m_equippedGear.Key, 2, GearDetailsPopup.AvailableFeatures.All, m_gears);
                    m_detailPopupRef.PopupClosedWatchers.Add(OnDetailPopupExit);

                });
                m_noCardSelectedEquipCard.Shadow.gameObject.SetActive(false);

                UpdateGearStatistics(m_equippedGear.Key);
            }

            m_noCardSelectedEquipCardRoot.SetActive(true);
            m_comparisonEquipCardRoot.SetActive(false);
            m_comparisonSelectedCardRoot.SetActive(false);
        }

        private void StartComparison(Gear selectedGear, MightyCard selectedCard)
        {
            // Needs m_equippedGear.Value to be non-null; SelectCard calls this only when both the
            // worn gear and its card exist. The left card shows the worn item and the right card
            // the selection.
            m_comparisonEquipCard.CopyFromCard(m_equippedGear.Value);
            m_comparisonEquipCard.Shadow.gameObject.SetActive(false);

            m_comparisonSelectedCard.CopyFromCard(selectedCard);
            m_comparisonSelectedCard.Shadow.gameObject.SetActive(false);
            AddClickDelegateOnMightyCard(m_comparisonSelectedCard, () =>
            {
                GearDetailsPopup.ShowGearPopup(selectedGear, 2, GearDetailsPopup.AvailableFeatures.All, m_gears);
                m_detailPopupRef.PopupClosedWatchers.Add(OnDetailPopupExit);
            });

            // Passing both gears makes the statistics show the selected gear's values and their
            // difference from the worn one.
            UpdateGearStatistics(m_equippedGear.Key, selectedGear);

            m_noCardSelectedEquipCardRoot.SetActive(false);
            m_comparisonEquipCardRoot.SetActive(true);
            m_comparisonSelectedCardRoot.SetActive(true);
        }

        private void UpdateGearStatistics(Gear equipped, Gear selected = null)
        {
            // With no selected gear, the worn gear is shown and compared against itself. Every
            // statistic difference is then zero, and the metascore difference text is hidden.
            bool comparison = selected != null;

            Gear mainGear = comparison ? selected : equipped;
            //metascore
            m_metascoreText.text = NumberFormatter.Format(Convert.ToUInt64(mainGear.Metascore), NumberFormatter.NumberFormat.Separators);

            //affix
            if (mainGear.HasAffix)
            {
                string baseFormat = AffixDefinition.GetAffixDescriptionFormat(mainGear.AffixGUID, mainGear.AffixLevel);
                // The affix format is wrapped in a standard-colored tag, then formatted with {0}
                // as the highlighted hex and {1} as the standard hex. Any {0} inside the affix
                // format therefore receives the highlight color.
                string descriptionText = string.Format("<color=#{1}>"+baseFormat+"</color>", m_highlightedTextColor_HTML, m_standardTextColor_HTML);
                ResetDescriptionScrolling(descriptionText);
                m_affixDescriptionScrolling.gameObject.SetActive(true);
            }
            else
            {
                m_affixDescriptionScrolling.gameObject.SetActive(false);
            }


            //metascore comparison
            if (comparison)
            {
                // Shows the selected gear's metascore minus the worn one's, through
                // UpdateComparisonText.
                UpdateComparisonText(m_metascoreComparisonResultText, mainGear.Metascore, equipped.Metascore);
            }
            else
            {
                m_metascoreComparisonResultText.gameObject.SetActive(false);
            }

            //stats
            for (int i = 0; i < s_watchedGearStatistics.Length; i++)
            {
                string statName = s_watchedGearStatistics[i];
                var statUI = m_gearStatisticElements[i];

                UpdateGearStatisticElement(statUI, statName, mainGear, equipped);
            }
        }

        private void ResetDescriptionScrolling(string descriptionText)
        {
            m_affixDescriptionScrolling.ResetScrolling(descriptionText);
        }

        private void Update()
        {
            // The affix text scroller gets its per-frame tick from here.
            m_affixDescriptionScrolling.ManualUpdate();
        }

        private void UpdateGearStatisticElement(GearStatisticUI statUI, string statName, Gear mainGear, Gear equipped)
        {
            float mainStatValue = GetStatValue(mainGear, statName);
            float equippedStatValue = GetStatValue(equipped, statName);
            // Positive when the shown gear beats the worn one; zero when both are the same gear.
            float statDiff = mainStatValue - equippedStatValue;

            statUI.RefreshFromStatistic(statName, mainStatValue, statDiff);
        }

        private static float GetStatValue(Gear gear, string statName)
        {
            // DPS is derived rather than read: main-hand gear uses the weapon DPS for its stats
            // level, and other slots compute it from their stats and equipment type. Every other
            // name is mapped to a stat through StatsComponent.GetStatFromName.
            if (statName == "DPS")
            {
                if (gear.GearSlot == GearSlot.MainHand)
                {
                    return GearGenerator.Instance.ComputeWeaponDPS(gear.StatsLevel);
                }
                else
                {
                    return GearGenerator.ComputeDPS(gear.Stats, gear.EquipmentType);
                }
            }
            else
            {
                return gear.Stats.GetStat(StatsComponent.GetStatFromName(statName));
            }
        }

        private static string DefaultComparisonFormatter(float value)
        {
            // The cast to ulong drops any fraction; UpdateComparisonText calls this with an
            // absolute value.
            return NumberFormatter.Format((ulong)value, NumberFormatter.NumberFormat.Separators);
        }

        bool UpdateComparisonText(Text comparisonText, float mainValue, float equippedValue, Func<float, string> formatter = null)
        {
            // The difference is rounded before the test, so gaps under 0.5 count as no change. For
            // example, 1049.6 against a worn 1100 gives -50.4, rounded to -50 and shown as "(-50)"
            // in the bad color; 1100.3 against 1100 hides the text.
            int diffDisplay = Mathf.RoundToInt(mainValue - equippedValue);
            bool isDiffDisplayed = (diffDisplay != 0);

            if (isDiffDisplayed)
            {
                string colorHex = diffDisplay > 0 ? m_goodDiffColorHex : m_badDiffColorHex;
                string sign = diffDisplay > 0 ? c_goodDiffSign : c_badDiffSign;

                if (formatter == null)
                {
                    formatter = DefaultComparisonFormatter;
                }

                // The formatter gets the magnitude only; the sign comes from c_goodDiffSign or
                // c_badDiffSign.
                string formattedDiffDisplay = formatter(Math.Abs(diffDisplay));


                string comparisonValue = string.Format(c_comparisonTextFormat, colorHex, sign, formattedDiffDisplay);

                comparisonText.text = comparisonValue;
            }

            // When hidden, the text keeps its old content; the return value tells the caller
            // whether it is visible.
            comparisonText.gameObject.SetActive(isDiffDisplayed);

            return isDiffDisplayed;
        }
        #endregion

        #region Show/Hide player
        [Header("Show/Hide player")]
        [SerializeField]
        private RectTransform m_mainPanelTransform;
        [SerializeField]
        private GridLayoutGroup m_cardsLayoutGroup;
        [SerializeField]
        private RectTransform m_switchPlayerVisibilityButtonArrow;

        /// <summary>
        /// Starts true and is flipped by SwitchPlayerView after each layout change.
        /// </summary>
        private bool m_isPlayerHidden = true;
        public void SwitchPlayerView()
        {
            if (m_isPlayerHidden)
            {
                ShowPlayer();
            }
            else
            {
                HidePlayer();
            }

            m_isPlayerHidden = !m_isPlayerHidden;

            // The selection is saved before Refresh because Refresh ends in UnselectCard. The grid
            // is rebuilt with the new column count, then the same index is selected again, so the
            // contextual menu and comparison follow the card to its new position.
            int selectedIndex = m_selectedIndex;
            MightyCard selectedCard = m_selectedCard;
            Refresh();
            if (null != selectedCard)
            {
                SelectCard(selectedIndex, selectedCard);
            }
        }

        private void ShowPlayer()
        {
            // Two columns, with the panel's left edge moved in by 365, leave room for the player;
            // the arrow is mirrored on x to point the other way.
            m_cardsLayoutGroup.constraintCount = 2;
            m_mainPanelTransform.offsetMin = new Vector2(365, m_mainPanelTransform.offsetMin.y);
            m_switchPlayerVisibilityButtonArrow.localScale = new Vector3(-1, 1, 1);
        }

        private void HidePlayer()
        {
            // Back to three columns across the full width, with the arrow unmirrored.
            m_cardsLayoutGroup.constraintCount = 3;
            m_mainPanelTransform.offsetMin = new Vector2(0, m_mainPanelTransform.offsetMin.y);
            m_switchPlayerVisibilityButtonArrow.localScale = new Vector3(1, 1, 1);
        }
        #endregion

        public void ManualStart()
        {
            // Must run before ShowMenu. It caches references, wires the slot buttons, builds the
            // banner cards, statistic rows, contextual card and the card pool, then clears the
            // selection. At this point UnselectCard reaches StopComparison with m_equippedGear
            // still empty, so it only toggles the banner roots.
            m_layout = GetComponentInChildren<GridLayoutGroup>();
            m_ContextualMenuPopAnimation = m_contextualMenu.GetComponent<Animation>();
            m_detailPopupRef = GearDetailsPopup.Instance;

            this.InitializeGearSlotButtons();
            this.InitializeComparisonBanner();

            CreateContextualCard();

            PopulateContent();
            
            UnselectCard();
        }

        private static MightyCard CreateCardInSlot(RectTransform slotRectTransform)
        {
            // The card is parented to the slot without keeping its world position, centred on it,
            // and fitted by UITools.FitToParentHomothetically.
            var mc = MightyCardData.InstantiateMightyCard(CardFormat.Normal);
            var mightyCardGO = mc.gameObject;

            //set the mightyCard parented to this one
            mightyCardGO.transform.SetParent(slotRectTransform, false);

            var mightycardRT = mightyCardGO.transform as RectTransform;
            mightycardRT.localPosition = Vector3.zero;
            UITools.FitToParentHomothetically(mightycardRT, slotRectTransform);
            return mc;
        }

        /// <summary>
        /// Create the card instance
        /// </summary>
        void CreateContextualCard()
        {
            // The null check makes the contextual card get created only once; clicking it plays
            // the back sound and unselects.
            if (m_contextualMightyCard == null)
            {
                var card = CreateCardInSlot(m_contextualCardHolder.transform as RectTransform);

                m_contextualMightyCard = card;
                AddClickDelegateOnMightyCard(m_contextualMightyCard, () =>
                {
                    MightyMenuSystem.Instance.SharedAudio.PlayBackButtonReleased();
                    UnselectCard();
                });
            }
        }

        List<GameObject> m_cardSlots = new List<GameObject>();
        List<MightyCard> m_cards = new List<MightyCard>();

        void PopulateContent()
        {
            // Create for all potential gears
            int potentialGears = 150;
            // Builds 150 hidden slots up front; Populate adds more through AddCard when a list
            // needs them.
            for (int i = 0; i < potentialGears; i++)
            {
                AddCard(i);
            }
        }

        void AddCard(int index)
        {
            // The lambda captures copy and mc, so each card reports its own pool index to
            // OnCardPressed. The card stays unknown and non-interactable until Populate gives it
            // gear.
            var mc = InstanciateCard();

            // force copy to avoid aliasing
            int copy = index;

            // Set unknown
            mc.SetCardUnknown();

            // AddListeners on the cards
            AddClickDelegateOnMightyCard(mc, () => OnCardPressed(copy, mc));

            mc.Button.interactable = false;
        }

        /// <summary>
        /// Hide every components
        /// </summary>
        public void HideMenu()
        {
            // Deactivation, Depopulate and removal of the popup watcher run only when the menu was
            // active; the equipment listener is removed in either case.
            m_focusPlane.SetActive(false);
            m_focusPlane.transform.rotation = Camera.main.transform.rotation;

            if (this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(false);
                this.Depopulate();

                m_detailPopupRef.PopupClosedWatchers.Remove(OnDetailPopupExit);
            }

            MightyMenuSystem.Instance.PlayerEquipmentChangedListeners.Remove(OnPlayerEquipmentChanged);
        }


		/// <summary>
		/// Show the menu with values from given gear slot
		/// </summary>
		/// <param name="slot">Slot.</param>
		public void ShowMenu(GearSlot slot)
		{
            // HidePlayer resets the three-column layout before Populate uses constraintCount for
            // padding. OnPlayerEquipmentChanged is registered here and removed by HideMenu.
            HidePlayer();

            RefreshWithGearSlot(slot);
            m_focusPlane.SetActive(true);
            RefreshGearSlotsBannerBetterMarkers();

            MightyMenuSystem.Instance.PlayerEquipmentChangedListeners.Add(OnPlayerEquipmentChanged);
        }

        void OnPlayerEquipmentChanged()
        {
            RefreshGearSlotsBannerBetterMarkers();
        }

		void RefreshWithGearSlot(GearSlot slot)
		{
			// Order matters here. m_gears must be rebuilt before Populate reads it, and
			// m_equippedGear must be set before UnselectCard, whose StopComparison shows that
			// card.
			SelectGearSlot(slot);
			UpdateGearsList(slot);
			m_displayedGearSlot = slot;
			
			// show everything
			gameObject.SetActive(true);

			ScrollRect scrollRect = m_contentContainer.GetComponentInParent<ScrollRect>();
			// Normalized position 1 is the top of the scroll range.
			scrollRect.verticalNormalizedPosition = 1;

			var stash = MightyGlobalData.Instance.PlayerProfile.Stash;
			var equippedGear = stash.GetEquippedGear(slot);
            
            // Populate with gear
			var cardComparedToEquippedGear = Populate();

            m_equippedGear = new KeyValuePair<Gear, MightyCard>(equippedGear, cardComparedToEquippedGear);

            UnselectCard();

            m_titleText.text = SlotName(slot);
		}

        void UpdateGearsList(GearSlot slot)
        {
            var stash = MightyGlobalData.Instance.PlayerProfile.Stash;
            // If the stash returns [B, E, C] with E worn, E is removed, B and C are sorted with
            // Gear.CompareDescendingOrder, and E is inserted at index 0.
            var gears = stash.GetStashedGears(slot, stash.EquipmentPreset, true);

            var equippedGear = stash.GetEquippedGear(slot);
            if (equippedGear != null)
            {
                gears.Remove(equippedGear);
            }

            gears.Sort(Gear.CompareDescendingOrder);

            if (equippedGear != null)
            {
                gears.Insert(0, equippedGear);
            }

            m_gears = gears;
        }

        MightyCard InstanciateCard()
        {
            // Each card sits in a wrapper slot sized to the grid cell, scaled by cell width over
            // card width: a 200-wide cell and a 400-wide card give scale 0.5. The slot starts
            // inactive and is appended to m_cardSlots and m_cards at the same index.
            var gO = new GameObject(c_cardSlotName, typeof(RectTransform));
            var mightyCard = MightyCardData.InstantiateMightyCard(CardFormat.Normal);
            var mightyCardGO = mightyCard.gameObject;

            //set the gameobject in parent
            gO.transform.SetParent(m_contentContainer.transform, false);
            //set the mightyCard parented to this one
            mightyCardGO.transform.SetParent(gO.transform, false);

            var rt = (gO.transform as RectTransform);
            var mightycardRT = (mightyCardGO.transform as RectTransform);

            //change size of parent
            rt.sizeDelta = m_contentContainer.GetComponent<GridLayoutGroup>().cellSize;
            //change scale to fit the size
            mightycardRT.localScale = Vector3.one * (rt.sizeDelta.x / mightycardRT.sizeDelta.x);

            gO.SetActive(false);
            m_cardSlots.Add(gO);
            m_cards.Add(mightyCard);

            return mightyCard;
        }

        /// <summary>
        /// Populate a grid layout with gear from list
        /// </summary>
        MightyCard Populate()
        {
            // Activates enough slots to fill the last row plus one empty row. With 7 gears in 3
            // columns, 7 % 3 = 1, giving 2 padding slots and 3 for the extra row, 12 in all. Slots
            // past the gear count keep disabled buttons. Returns the last card whose gear is
            // flagged IsEquipped, or null.
            MightyCard cardEquipped = null;

            int gearsCount = m_gears.Count;
            int gearsAtLastLine = m_cardsLayoutGroup.constraintCount;
            int fillingLastLineGap = gearsCount % gearsAtLastLine;
            int extraGear = 0;
            if (fillingLastLineGap > 0)
            {
                extraGear = gearsAtLastLine - fillingLastLineGap;
            }
            int extraLine = gearsAtLastLine;

            int howManyGears = gearsCount + extraGear + extraLine;
            for (int i = 0; i < howManyGears; i++)
            {
                // The pool grows when the padded count exceeds the slots created so far; AddCard
                // appends, so index i exists afterwards.
                if (i >= m_cardSlots.Count)
                {
                    AddCard(i);
                }

                m_cardSlots[i].SetActive(true);
                var card = m_cards[i];

                if (i < gearsCount)
                {
                    var gear = m_gears[i];
                    card.SetCardData(gear, MightyCard.AdditionalFlag.None, CardType.Full, DropRarity.Common);

                    card.Button.interactable = true;
                    if (gear.IsEquipped)
                    {
                        cardEquipped = card;
                    }
                    card.Button.enabled = true;
                }
                else
                {
                    card.Button.enabled = false;
                }
            }

            return cardEquipped;
        }

        /// <summary>
        /// Disable all cards and instantiate them
        /// Emptying data
        /// </summary>
        private void Depopulate() 
        {
            // Loop on every cards
            for (int i = 0; i < m_cards.Count; i++)
            {
                // setOcclusionColorOnCard
                m_cards[i].SetCardUnknown();
                // Every pooled card is reset, not only the active ones, so no stale gear stays
                // clickable.
                m_cards[i].Button.interactable = false;
                // Hide it
                m_cardSlots[i].SetActive(false);
            }
        }

        #region Contextual Menu 
        private Animation m_ContextualMenuPopAnimation;
        #endregion
        private MightyCard m_selectedCard;
        /// <summary>
        /// -1 means no selection. SelectCard sets this and m_selectedCard together, and
        /// UnselectCard clears them together.
        /// </summary>
        private int m_selectedIndex = -1;

        void OnCardPressed(int index, MightyCard cardPressed)
        {
            MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased(false);

            // Pressing the card that is already selected toggles the selection off.
            if (index != m_selectedIndex)
            {
                SelectCard(index, cardPressed);
            }
            else
            {
                UnselectCard();
            }
        }

        void OnDetailPopupExit()
        {
            // Registered whenever a details popup opens; when it closes, this rebuilds the grid
            // and clears the selection.
            Refresh();
        }

        void SelectCard(int index, MightyCard card)
        {
            // index must be valid in m_gears. The contextual menu is shown over the card and
            // animated, the content is scrolled to it, and the banner switches between comparison
            // and single-card mode.
            m_selectedIndex = index;
            m_selectedCard = card;

            // update contextual card
            m_contextualMenu.SetActive(true);
            m_contextualMightyCard.CopyFromCard(card);
            m_contextualMightyCard.Shadow.gameObject.SetActive(false);

            // replace contextual menu
            PlaceContextualMenu();

            // play animation for style
            m_ContextualMenuPopAnimation.Play();

            MatchScrollViewOnSelectedCard();

            //gear has changed!
            var gear = m_gears[index];
            // When gear is worn, selecting any other card compares it with the worn one. Selecting
            // the worn card, or any card with nothing worn, leaves the single-card banner instead.
            if (gear != m_equippedGear.Key && null != m_equippedGear.Key && null != m_equippedGear.Value)
            {
                StartComparison(gear, card);
            }
            else
            {
                StopComparison();
            }

            var equipButton = m_contextualMenuButtonReferences.EquipButton;
            // The equip button is hidden when the gear is already worn.
            equipButton.gameObject.SetActive(!gear.IsEquipped);

        }

        private void MatchScrollViewOnSelectedCard()
        {
            var rt = m_contentContainer.transform as RectTransform;
            // ForceUpdateCanvases makes layout positions current before they are read.
            Canvas.ForceUpdateCanvases();

            // Vertical offset of the card below the content origin, in the scroll rect's space. A
            // card 800 units below gives a delta y of 800; with the default offset of 300, the
            // content moves to y 1100 unless that is under yVisibleMin.
            Vector3 deltaPosition = m_scrollRect.transform.InverseTransformPoint(rt.position) - m_scrollRect.transform.InverseTransformPoint(m_selectedCard.transform.position);

            //it works, because the scroll view is full height of the screen, yVisibleMax is 
            float yVisibleMin = -(m_scrollRect.viewport.rect.y);

            float proposedY = deltaPosition.y + m_scrollOffsetY;
            // Clamps so the content never moves lower than the viewport-derived minimum.
            float localPositionY = Math.Max(yVisibleMin, proposedY);

            rt.localPosition = new Vector3(rt.localPosition.x, localPositionY, rt.localPosition.z);

        }

        public void UnselectCard()
        {
            m_selectedCard = null;
            m_selectedIndex = -1;
            m_contextualMenu.SetActive(false);

            // Shows the single worn-gear banner again.
            StopComparison();
        }

        void PlaceContextualMenu()
        {
            // Skipped when nothing is selected; OnScrollChanged calls this so the menu follows the
            // card while scrolling.
            if (m_selectedIndex > -1)
            {
                m_contextualMenu.transform.position = m_selectedCard.transform.position;
            }
        }

        public void OnScrollChanged()
        {
            PlaceContextualMenu();
        }

        public void OnEquipPressed()
        {
            MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased(false);

            //player wants to equip this item
            if (m_selectedIndex > -1)
            {
                // Equips only when a card is selected, but the profile is marked dirty and saved
                // on every press. Refresh then rebuilds the list, moving the newly worn gear to
                // index 0 and clearing the selection.
                m_playerprofileRef.Stash.EquipStuff(m_gears[m_selectedIndex]);
                MightyMenuSystem.Instance.OnPlayerEquipmentChanged();
            }

            MightyGlobalData.Instance.PlayerProfile.IsDirty = true;
            SaveManager.Instance.Save(MightyGlobalData.Instance.PlayerProfile);

            Refresh();
        }

        private void Refresh()
        {
            //refresh UI            
            Depopulate();
            // Depopulate runs first so that slots used by a longer previous list are hidden.
            RefreshWithGearSlot(m_displayedGearSlot);
            RefreshGearSlotsBannerBetterMarkers();
        }

        public void OnInfoPressed()
        {
            MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased(false);

            // someone tells me you wanna talk about an item?
            if (m_selectedIndex > -1)
            {
                // Same popup call as the banner cards; OnDetailPopupExit rebuilds the grid when
                // the popup closes.
                GearDetailsPopup.ShowGearPopup(m_gears[m_selectedIndex], 2, GearDetailsPopup.AvailableFeatures.All, m_gears);

                m_detailPopupRef.PopupClosedWatchers.Add(OnDetailPopupExit);
            }
        }

        #region Tutorial components

        public MightyTutorialWatcherComponent TutorialWatcherComponent
        {

            get { return m_tutorialWatcherComponent; }
        }


        public Button GetCardButton(int cardIndex)
        {
            // Indexes the card pool directly, so an index beyond the pool throws.
            return m_cards[cardIndex].Button;
        }

        #endregion
    }
}
