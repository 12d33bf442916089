/*
 * Shows one piece of gear in a popup: its element, card preview, name, type, metascore and
 * per-stat rows with coloured differences, plus equip and sell buttons and pluggable modules.
 * ShowGearPopup is the entry point. It stores the optional list of other gears and builds the
 * feature mask, resets the modules, fills the view, and then pushes the popup onto the menu
 * history. RefreshPopup rebuilds every part of the view from m_gear, and must run after the
 * feature mask is set, because the modules ask HasFeature when deciding whether to show. Closing
 * hides the popup, recycles the stat rows, fires and then clears the watcher lists, and saves the
 * player profile.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Show Statistics, preview of the gear.
    /// This window also proposes the different actions you could do on an item.
    /// </summary>
    public class GearDetailsPopup:MonoBehaviour
    {
        /// <summary>
        /// Also used as the format for the gear name and as the base of the projected-level label.
        /// </summary>
        private const string c_metascoreTextFormat = "{0}";
        /// <summary>
        /// Number of stat rows created in advance; more are created on demand if a gear needs them.
        /// </summary>
        private const int c_statisticsCount = 3;

        /// <summary>
        /// One-shot listeners: each is invoked once when the popup hides, and then the list is
        /// emptied.
        /// </summary>
        public List<Action> PopupClosedWatchers = new List<Action>();
        /// <summary>
        /// Notified with the feature that was used; cleared on every hide, so callers must register
        /// again for each showing.
        /// </summary>
        public List<Action<AvailableFeatures>> FeatureUsedWatchers = new List<Action<AvailableFeatures>>();

        /// <summary>
        /// Bit flags that are combined with | and tested with &amp;.
        /// </summary>
        public enum AvailableFeatures
        {
            Equip = 1,
            Upgrade = 2,
            Sell = 4,
            Fusion = 8,

            /// <summary>
            /// -1 has every bit set, so it passes every single-flag test in InitializeFeatures and
            /// HasFeature.
            /// </summary>
            All = -1,
        }

        [SerializeField]
        [Header("Features management")]
        private Material m_greyElementMaterial;

        [SerializeField]
        [Header("Structure")]
        private Button m_background;

        [SerializeField]
        [Header("Title")]
        private Text m_gearTypeText;
        [SerializeField]
        private Text m_gearNameText;
        [SerializeField]
        private GameObject m_gearElementRootUI;
        [SerializeField]
        private Image m_gearElementIcon;
        [SerializeField]
        private Graphic[] m_gearElementBackgroundGraphics;

        [Header("Buttons")]
        [SerializeField]
        private Button m_quitButton;
        [SerializeField]
        private Button m_sellButton;
        [SerializeField]
        private Button m_equipButton;
        public Button EquipButton { get { return m_equipButton; } }

        [Header("Card preview")]
        [SerializeField]
        private Transform m_cardContainer;

        [SerializeField]
        [Header("Statistics")]
        private GameObject m_gearStatisticPrefab;

        [SerializeField]
        private Text m_metascoreText;

        [SerializeField]
        private Transform m_statsLayout;

        [SerializeField]
        [Header("Additional modules")]
        private GearDetailsModule[] m_additionalModules = null;

        /// <summary>
        /// The channels are written as 0-255 values and divided by 255 to give Unity's 0-1 colour
        /// range.
        /// </summary>
        [SerializeField]
        private Color m_goodStatColor = new Color(80, 170, 47, 255) / 255.0f;
        [SerializeField]
        private Color m_badStatColor = new Color(240, 54, 76, 255) / 255.0f;

        /// <summary>
        /// Gear currently displayed; set in _ShowGearPopup and read by every Update method and
        /// module.
        /// </summary>
        private Gear m_gear;
        private MightyCard m_mightyCard;

        private float m_metascore;
        private StatsComponent m_stats;

        private UnityAction m_equipDelegate;
        private UnityAction m_sellDelegate;

        /// <summary>
        /// Loaded in UpdateMightyCard and read by UpdatePopupName, so the card must be updated
        /// before the name.
        /// </summary>
        private StuffVisual m_stuffVisual;

        /// <summary>
        /// Mask built by InitializeFeatures; SwitchGear reuses it so the browsed gears keep the
        /// same permissions.
        /// </summary>
        private AvailableFeatures m_availableFeatures;
        /// <summary>
        /// May be null when no other gears are passed; only read for next/previous browsing.
        /// </summary>
        private List<Gear> m_gearList;

        /// <summary>
        /// Pool of hidden stat rows; rows move between this stack and the used list instead of
        /// being destroyed.
        /// </summary>
        private Stack<GearStatistic> m_UnusedGearStatistics = new Stack<GearStatistic>();
        private List<GearStatistic> m_UsedGearStatistics = new List<GearStatistic>();

        /// <summary>
        /// Pairs a stat row object with its UI component so the row can be toggled and refilled
        /// together.
        /// </summary>
        private class GearStatistic
        {
            public GameObject GearStatisticGo;
            public GearStatisticUI GearStatisticUI;

            public void Update(string name, Sprite thumbNail, string text)
            {
                // Arguments are passed in a different order here: thumbnail, text, then name.
                GearStatisticUI.Refresh(thumbNail, text, name);
            }
        }

        /// <summary>
        /// Resolved through the menu system on each access, not cached here.
        /// </summary>
        public static GearDetailsPopup Instance { get { return SingletonMonoBehaviour<MightyMenuSystem>.Instance.GearDetailsPopup; } }

        public static void ShowGearPopup(Gear gear, int historyLevel, AvailableFeatures availableFeatures = AvailableFeatures.All, List<Gear> otherGears = null)
        {
            // The list is stored before the view is built so that HasGearList is correct when the
            // modules are evaluated.
            Instance.m_gearList = otherGears;
            Instance.InitializeFeatures(gear, availableFeatures);
            Instance.ResetAdditionalModules();
            // update basic scorecard informations
            Instance._ShowGearPopup(gear);
            // m_historyCallback is assigned in Awake, so the popup must have awoken before the
            // first call.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPush(historyLevel, m_historyCallback);
        }

        /// <summary>
        /// Browsing only makes sense with at least two gears; a null list or a single gear gives
        /// false.
        /// </summary>
        public bool HasGearList { get { return m_gearList != null ? m_gearList.Count > 1 : false; } }

        private static HistoryCallback m_historyCallback = null;

        #region Features management
        public bool HasFeature(AvailableFeatures feature)
        {
            // True if any bit of the argument is set; for a single flag, this means the flag is
            // set.
            return (m_availableFeatures & feature) > 0;
        }

        public void SelectNextGear()
        {
            int index = m_gearList.IndexOf(m_gear);
            int count = m_gearList.Count;
            int nextIndex = (index + 1) % count; // (-1+1)%4 => x%4 = 0;
            SwitchGear(m_gearList[nextIndex]);
        }

        /// <summary>
        /// Modulo that always lands in 0..m-1; for example mod(-1, 4): -1 % 4 is -1, plus 4 gives
        /// 3.
        /// </summary>
        private int mod(int x, int m) {
            int r = x % m;
            return r<0 ? r+m : r;
        }

        public void SelectPreviousGear()
        {
            int index = m_gearList.IndexOf(m_gear);
            int count = m_gearList.Count;
            // Moving back from index 0 wraps to the last gear instead of giving a negative index.
            int nextIndex = mod(index - 1, count);
            SwitchGear(m_gearList[nextIndex]);
        }

        /// <summary>
        /// Changes only the displayed gear: it keeps the feature mask and does not reset modules or
        /// push history.
        /// </summary>
        public void SwitchGear(Gear gear)
        {
            Instance.InitializeFeatures(gear, m_availableFeatures);
            Instance._ShowGearPopup(gear);
        }

        private void InitializeFeatures(Gear gear, AvailableFeatures availableFeatures)
        {
            // The mask is rebuilt from zero, one flag at a time, so UpdateFeatureState only ever
            // sees single flags.
            m_availableFeatures = (AvailableFeatures)0;
            UpdateFeatureState(AvailableFeatures.Sell, (availableFeatures & AvailableFeatures.Sell) > 0);
            UpdateFeatureState(AvailableFeatures.Upgrade, (availableFeatures & AvailableFeatures.Upgrade) > 0);
            UpdateFeatureState(AvailableFeatures.Equip, (availableFeatures & AvailableFeatures.Equip) > 0);
            UpdateFeatureState(AvailableFeatures.Fusion, (availableFeatures & AvailableFeatures.Fusion) > 0);
        }

        /// <summary>
        /// Adds the flag when it is active and sets up the matching button; a false value leaves
        /// the mask bit unset.
        /// </summary>
        private void UpdateFeatureState(AvailableFeatures feature, bool active)
        {
            if (active)
                m_availableFeatures |= feature;
            switch (feature)
            {
                case AvailableFeatures.Upgrade:
                    // handled in GearDetailUpgradeModule
                    break;
                case AvailableFeatures.Fusion:
                    // handled in GearDetailUpgradeModule
                    break;
                case AvailableFeatures.Sell:
                    m_sellButton.enabled = active;
                    // A null material returns the button to its default look, and the grey
                    // material marks it as disabled.
                    m_sellButton.image.material = active ? null : m_greyElementMaterial;
                    break;
                case AvailableFeatures.Equip:
                    m_equipButton.enabled = active;
                    m_equipButton.image.material = active ? null : m_greyElementMaterial;
                    break;
                // All is a combination, not a single feature, so it is rejected here.
                case AvailableFeatures.All:
                    throw new ArgumentOutOfRangeException("invalid argument");
                default: throw new System.NotImplementedException("feature : " + feature);
            }
        }
        #endregion

        void Awake()
        {
            // The delegates are created once so that the same instances are removed and re-added
            // on every UpdateStats.
            m_equipDelegate = new UnityAction(EquipGear);
            m_sellDelegate = new UnityAction(SellGear);
            InstantiateMightyCard();
            InstantiateGearStatistics();
            // make sure to remove all listener on quit button. there is issues (clics are unresponsive) without this.
            m_quitButton.onClick.RemoveAllListeners();
            m_quitButton.onClick.AddListener(SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop);
            // Stored in a static field, so it is shared by every popup instance, and the last one
            // to awake wins.
            m_historyCallback = OnUserWantsToQuit;
        }

        void OnUserWantsToQuit()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayBackButtonReleased();
            _HideGearPopup();
        }

        public void ClosePopup()
        {
            _HideGearPopup();
        }

        void InstantiateMightyCard()
        {
            // The card is created only once per popup; a second call is treated as an error.
            if (null != m_mightyCard)
                throw new System.Exception("MightyCard already set! wtf");

            m_mightyCard = MightyCardData.InstantiateMightyCard();
            // Passing false keeps the card's local layout relative to the container instead of
            // keeping its world position.
            m_mightyCard.transform.SetParent(m_cardContainer, false);
            UITools.FitToParentHomothetically(m_mightyCard.transform as RectTransform, m_cardContainer as RectTransform);
            // Hidden until UpdateMightyCard fills it with gear data.
            m_mightyCard.gameObject.SetActive(false);
        }

        /// <summary>
        /// Prepare the scroll area in advance
        /// </summary>
        void InstantiateGearStatistics()
        {
            for (int i = 0; i < c_statisticsCount; i++)
                _CreateNewGearStatistic();
        }

        void _CreateNewGearStatistic()
        {
            var stat = new GearStatistic();

            stat.GearStatisticGo = GameObject.Instantiate<GameObject>(m_gearStatisticPrefab);
            stat.GearStatisticUI = stat.GearStatisticGo.GetComponent<GearStatisticUI>();
            stat.GearStatisticGo.transform.SetParent(m_statsLayout, false);
            
            // Stretches the row to fill its parent cell with zero margins.
            var r = stat.GearStatisticGo.GetComponent<RectTransform>();
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = Vector2.zero;
            r.offsetMax = Vector2.zero;


            stat.GearStatisticGo.SetActive(false);
            
            // New rows go straight into the unused pool, inactive, until UseGearStatistics takes
            // them.
            m_UnusedGearStatistics.Push(stat);
        }

        void _HideGearPopup()
        {
            // Hides first, then saves the profile that equip and sell may have marked dirty.
            _HideGearPopup_Base();
            SingletonMonoBehaviour<SaveManager>.Instance.Save(SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile);
        }

        void _HideGearPopup_Base()
        {
            this.gameObject.SetActive(false);
            ClearStatistics();
            // Watchers run before the lists are cleared, so a watcher can still read state, but it
            // will not fire on the next showing.
            foreach(Action w in PopupClosedWatchers)
                w.Invoke();
            FeatureUsedWatchers.Clear();
            PopupClosedWatchers.Clear();
        }


        /// <summary>
        /// Returns every shown row to the pool and hides it; rows are reused, never destroyed.
        /// </summary>
        void ClearStatistics()
        {
            while (m_UsedGearStatistics.Count > 0)
            {
                m_UnusedGearStatistics.Push(m_UsedGearStatistics[0]);
                m_UsedGearStatistics[0].GearStatisticGo.SetActive(false);
                m_UsedGearStatistics.RemoveAt(0);
            }
        }

        void _ShowGearPopup(Gear gear)
        {
            this.gameObject.SetActive(true);
            m_gear = gear;
            RefreshPopup();
        }

        /// <summary>
        /// Order matters: UpdateMightyCard loads m_stuffVisual before UpdatePopupName reads it.
        /// Passing the gear's own StatsLevel makes UpdateStats show current values with no
        /// differences.
        /// </summary>
        public void RefreshPopup()
        {
            UpdateGearElement();
            UpdateMightyCard();
            UpdatePopupName();
            UpdateStats(m_gear.StatsLevel);
            UpdateAdditionalModules();
        }

        /// <summary>
        /// Searches the children, inactive ones included, on each access.
        /// </summary>
        public GearDetailsUpgradeModule GearDetailsUpgradeModule { get { return GetComponentInChildren<GearDetailsUpgradeModule>(true); } }

        /// <summary>
        /// Called once per ShowGearPopup, before the view is filled; SwitchGear does not reset the
        /// modules.
        /// </summary>
        void ResetAdditionalModules()
        {
            if (null == m_additionalModules)
                throw new Exception("m_additionalModules is null!");
            foreach(GearDetailsModule module in m_additionalModules)
            {
                module.ResetModule();
            }
        }

        /// <summary>
        /// Each module decides from the current gear and the feature mask whether it is shown or
        /// hidden.
        /// </summary>
        void UpdateAdditionalModules()
        {
            if (null == m_additionalModules)
                throw new Exception("m_additionalModules is null!");
            foreach (GearDetailsModule module in m_additionalModules)
            {
                if (module.CanActivate(m_gear, this))
                    module.ShowModule(m_gear, this);
                else
                    module.HideModule();
            }
        }

        void UpdateGearElement()
        {
            var element = m_gear.Element;
            // Neutral gear hides the whole element block; any other element shows it with its icon
            // and colours.
            bool gearHasElement = element != GearElement.Neutral;
            m_gearElementRootUI.SetActive(gearHasElement);
            if(gearHasElement)
                UpdatePopupGearElement(element);
        }

        void UpdatePopupGearElement(GearElement gearElement)
        {
            m_gearElementIcon.sprite = MightyCardData.GetGearElementSprite(gearElement);
            MightyCardData.ApplyGearElementColorOnGraphics(gearElement, m_gearElementBackgroundGraphics);
        }

        /// <summary>
        /// Lets the modules report a used feature to the same watchers that equip and sell notify.
        /// </summary>
        public void OnFeatureUsed(AvailableFeatures feature)
        {
            foreach (Action<AvailableFeatures> watcher in FeatureUsedWatchers)
            {
                watcher.Invoke(feature);
            }
        }

        void UpdatePopupName()
        {
            m_gearNameText.text = string.Format(c_metascoreTextFormat, m_stuffVisual.m_localizationID);
            m_gearTypeText.text = GearSystemData.GearTypeNameDictionary.GetTypeName(m_gear.EquipmentType);
        }

        /// <summary>
        /// Builds the base value text, and appends the difference in brackets only when it is big
        /// enough to show. Integer stats need |diff| of at least 1, and others need 0.01. For
        /// example, value text "120" with diff 5 gives "120 &lt;Color=#…&gt;(+5)&lt;/color&gt;",
        /// while a diff of 0.004 on a decimal stat gives only the base text.
        /// </summary>
        string MakeStatText(string format, float value, float diff, bool asInteger)
        {
            var newStat = GearStatUiDescription.ComputeText(value, format, asInteger); // base stat
            bool nonZeroChange = asInteger ? Mathf.Abs(diff) >= 1.0f : Mathf.Abs(diff) >= 0.01f;
            if (nonZeroChange)
            {
                // new applied gear stat
                bool hasIncreased = diff > 0;
                // An increase uses the good colour, and anything else uses the bad colour.
                string htmlColor = hasIncreased ? ColorUtility.ToHtmlStringRGB(m_goodStatColor) : ColorUtility.ToHtmlStringRGB(m_badStatColor);
                string diffStatString;
                if (asInteger)
                {
                    // The difference is rounded up before formatting with separators; for example,
                    // 12.3 becomes 13.
                    diffStatString = NumberFormatter.Format((ulong)Mathf.CeilToInt(diff), NumberFormatter.NumberFormat.Separators);
                    diffStatString = string.Format(format, diffStatString);
                }
                else
                {
                    diffStatString = string.Format(format, diff.ToString("F2"));
                }
                // Only increases get a "+" prefix; the decimal format of a negative difference
                // already carries its own minus sign.
                return newStat + " <Color=#" + htmlColor + ">(" + (hasIncreased ? "+" : string.Empty) + diffStatString + ")</color>";
            }
            return newStat;
        }

        /// <summary>
        /// Initialize the scroll area with adequate values.
        /// </summary>
        public void UpdateStats(int projectedStatsLevel)
        {
            // Current metascore and stats are stored in fields; the projected values are kept only
            // in locals.
            Singleton<GearGenerator>.Instance.GetItemInfo(m_gear, out m_metascore, out m_stats);
            float newMetascore;
            StatsComponent newStats;

            if (m_gear.StatsLevel != projectedStatsLevel) // the player selected a certain level for the gear with the slider
            {
                if (m_gear.IsUpgradeable())
                {
                    var diffLevel = projectedStatsLevel - m_gear.StatsLevel;
                    // The card shows UpgradeLevel + 1; for example, UpgradeLevel 2, StatsLevel 5
                    // and a projected level of 7 give diffLevel 2 and a shown level of 5, followed
                    // by "(+2)".
                    var newGearLevel = m_gear.UpgradeLevel + diffLevel + 1;
                    var levelFormat = c_metascoreTextFormat + string.Format(" <color=#2FFF2F>(+{1})</color>",ColorUtility.ToHtmlStringRGB(m_goodStatColor), diffLevel);

                    m_mightyCard.ShowLevel(newGearLevel, levelFormat);
                }

                Singleton<GearGenerator>.Instance.GetItemInfo(projectedStatsLevel, m_gear.EquipmentType, m_gear.Alignment, out newMetascore, out newStats);       
            }
            else // the slider is in normal position!
            {
                if (m_gear.IsUpgradeable())
				    m_mightyCard.ShowLevel(m_gear.UpgradeLevel + 1, "<size=18>LVL</size> {0}");
                // With no projection, the new values equal the old ones, so every difference below
                // is zero and no brackets are shown.
                newMetascore = m_metascore;
                newStats = m_stats;
            }

            // new value - old value
            float metascoreDiff = newMetascore - m_metascore;
            StatsComponent statsDiff = newStats - m_stats;

            var statDescriptionList = SingletonMonoBehaviour<MightyMenuSystem>.Instance.GearStatsUiDescriptionList;

            //------------------  metascore  ------------------
            float formatedValue = statDescriptionList.Metascore.ApplyDisplayFormula(newMetascore, true);
            // The difference is passed through the same display formula as the value, with false
            // as the second argument instead of true.
            metascoreDiff = statDescriptionList.Metascore.ApplyDisplayFormula(metascoreDiff, false);
            var text = MakeStatText(statDescriptionList.Metascore.GetDisplayFormat(), formatedValue, metascoreDiff, statDescriptionList.Metascore.isInteger);

            m_metascoreText.text = text;

            // ---- gear statistics items
            ClearStatistics();

            // A stat row appears only when the gear currently has that stat, and rows appear in
            // call order: DPS, CHD, HP, DEF.
            if (m_stats.STR > 0)
            {
                // DPS is derived from type, level and stats, and is not read directly, so it is
                // computed at both the current and projected levels.
                float dps = GearGenerator.ComputeGearDPS(m_gear.EquipmentType, m_gear.StatsLevel, m_stats);
                float newDps = GearGenerator.ComputeGearDPS(m_gear.EquipmentType, projectedStatsLevel, newStats);
                UseGearStatistics(statDescriptionList.DPS, newDps, newDps - dps);
            }

            if (m_stats.CHD > 0)
            {
                UseGearStatistics(statDescriptionList.CHD, newStats.CHD, statsDiff.CHD);
            }

            if (m_stats.HP > 0)
            {
                UseGearStatistics(statDescriptionList.HP, newStats.HP, statsDiff.HP);
            }

            if (m_stats.DEF > 0)
            {
                UseGearStatistics(statDescriptionList.DEF, newStats.DEF, statsDiff.DEF);
            }

            // -------- buttons
            m_equipButton.onClick.RemoveAllListeners();
            m_equipButton.onClick.AddListener(m_equipDelegate);

            m_sellButton.onClick.RemoveAllListeners();
            m_sellButton.onClick.AddListener(m_sellDelegate);
        }

        private void EquipGear()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased();
            // Equips, refreshes the view, and notifies the menu before marking the profile dirty.
            // _HideGearPopup then saves the profile.
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.EquipStuff(m_gear);
            this.RefreshPopup();
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnPlayerEquipmentChanged();
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;
            // Watchers are invoked before the hide clears the list.
            foreach (Action<AvailableFeatures> watcher in FeatureUsedWatchers)
            {
                watcher.Invoke(AvailableFeatures.Equip);
            }
            _HideGearPopup();
        }

        /// <summary>
        /// Callback: you may or may not have sold the item.
        /// </summary>
        /// <param name="sold"></param>
        private void OnSellPopupClosed(bool sold)
        {
            // A cancelled sale leaves the popup open and unchanged.
            if (!sold)
                return;
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateCurrencyUI();
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;
            foreach (Action<AvailableFeatures> watcher in FeatureUsedWatchers)
            {
                watcher.Invoke(AvailableFeatures.Sell);
            }
            _HideGearPopup();
        }

        private void SellGear()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased();
            // The sell popup reports back through OnSellPopupClosed with whether the sale
            // happened.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.GearSellPopupUI.ShowPopup(m_mightyCard, m_gear, OnSellPopupClosed);
        }

        void UseGearStatistics(GearStatUiDescription desc, float value, float diff)
        {
            // An empty pool grows by one row, and the call is then retried; the retry finds that
            // row, so it recurses at most once.
            if (m_UnusedGearStatistics.Count <= 0)
            {
                _CreateNewGearStatistic();
                UseGearStatistics(desc, value, diff);
                return;
            }

            GearStatistic stat = m_UnusedGearStatistics.Pop();
            m_UsedGearStatistics.Add(stat);
            stat.GearStatisticGo.SetActive(true);
            // Moving the row to the end of its layout makes rows display in the order they are
            // requested.
            stat.GearStatisticGo.transform.SetAsLastSibling();

            float formatedValue = desc.ApplyDisplayFormula(value, true);
            diff = desc.ApplyDisplayFormula(diff, false);

            var text = MakeStatText(desc.GetDisplayFormat(), formatedValue, diff, desc.isInteger);
            stat.Update(desc.name, desc.icon, text);
        }

        private void UpdateMightyCard()
        {
            m_stuffVisual = StuffVisual.LoadStuffVisual(m_gear.VisualGUID);
            // The card is refilled in place; it is the one created once in Awake.
            m_mightyCard.SetCardData(m_gear, MightyCard.AdditionalFlag.None, CardType.Full, DropRarity.Common);
            m_mightyCard.gameObject.SetActive(true);
        }
    }
}
