/*
 * Drives the daily castle menu: one button per castle event placed on scene anchors, a quest
 * selection canvas, and a quest briefing with its header UI. Events register through AddCastle
 * during their InitializeUI and fill anchors in order. Selecting a castle shows quest selection
 * and arms the menu touch zone so a drag aborts it. Opening a briefing rearms the zone to close
 * the briefing and fall back to selection. ManualUpdate, driven by the menu system after Start
 * registers it, refreshes buttons and drops the selection when its event stops being active.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public sealed class MenuDailyLimitedCastle : MonoBehaviourExtended, IManualUpdatable
    {
        /// <summary>
        /// Initial capacity of the button list, not a limit. The anchor count is what bounds how
        /// many castles can be added.
        /// </summary>
        private const byte                          MENU_CASTLE_COUNT_MAX_DEFAULT               = 6;

        [Header("UI Prefabs")]

        [SerializeField]
        private Mesh[]                              m_menuCastleEnvironmentMeshes;

        [SerializeField]
        private GameObject                          m_menuTimeLimitedEventCastlePrefab;

        [SerializeField]
        private GameObject                          m_menuDailyLimitedCastleUIPrefab;


        [SerializeField]
        [Header("UI Elements")]

        private GameObject                          m_menuCastleAnchorsRoot;

        private MenuDailyLimitedCastleQuestSelection    m_questSelectionMenu;

        private MenuDailyLimitedCastleQuestBriefing m_questBriefingMenu;

        private MenuDailyLimitedCastleUI            m_menuUI;

        private List<Transform>                     m_menuCastleAnchors;

        private List<MenuDailyLimitedCastleButton>  m_menuCastles;

        private MenuDailyLimitedCastleButton        m_selectedMenuCastle;

        /// <summary>
        /// Stays at int.MaxValue until SelectDailyLimitedCastleQuest stores a chosen quest.
        /// </summary>
        private int                                 m_selectedQuestIndex                        = int.MaxValue;

        private void Awake()
        {
            m_menuCastles           = new List<MenuDailyLimitedCastleButton>(MENU_CASTLE_COUNT_MAX_DEFAULT);

            // Anchors are the root's direct children in hierarchy order, and AddCastle fills them
            // by index.
            m_menuCastleAnchors     = new List<Transform>(m_menuCastleAnchorsRoot.transform.childCount);
            for (int menuCastleAnchorIndex = 0; menuCastleAnchorIndex < m_menuCastleAnchorsRoot.transform.childCount; ++menuCastleAnchorIndex)
            {
                m_menuCastleAnchors.Add(m_menuCastleAnchorsRoot.transform.GetChild(menuCastleAnchorIndex));
            }

            // Starts the menu closed. The quest selection and briefing menus are not set yet at
            // this point, and HideMenu and HideQuestBriefing both check for that.
            HideMenu();
        }

        private void Start()
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            menuSystem.RegisterUpdatable(this);

            // The quest selection component lives on the menu system's level selection canvas, not
            // under this object.
            m_questSelectionMenu = menuSystem.LevelSelectionCanvas.GetComponent<MenuDailyLimitedCastleQuestSelection>();
        }

        public override void ManualUpdate()
        {
            // Skips all work, including button updates, while the castle anchors are hidden.
            if (!m_menuCastleAnchorsRoot.activeInHierarchy)
            {
                return;
            }

            foreach(MenuDailyLimitedCastleButton menuCastle in m_menuCastles)
            {
                menuCastle.ManualUpdate();
            }

            if (m_selectedMenuCastle)
            {
                // When the selected event closes while shown, its briefing and selection are torn
                // down instead of being left on screen.
                if (m_selectedMenuCastle.TimeLimitedEvent.IsActive())
                {
                    m_menuUI.RefreshQuestBriefingHeader(m_selectedMenuCastle.TimeLimitedEvent);
                }
                else
                {
                    HideQuestBriefing();
                    AbortSelection();
                }
            }
        }

        // ---

        public void SetMenuQuestBriefing(MenuDailyLimitedCastleQuestBriefing menuQuestBriefing)
        {
            m_questBriefingMenu = menuQuestBriefing;

            // Must run before any briefing is shown, because the header UI used by
            // ShowQuestBriefing and ManualUpdate is created here. It is placed under the
            // briefing's parent.
            GameObject menuUIInstance = Instantiate(m_menuDailyLimitedCastleUIPrefab);
            MenuDailyLimitedCastleUI menuUI = menuUIInstance.GetComponent<MenuDailyLimitedCastleUI>();

            m_menuUI = menuUI;
            m_menuUI.transform.SetParent(m_questBriefingMenu.transform.parent, false);
        }

        public void ShowMenu()
        {
            m_menuCastleAnchorsRoot.SetActive(true);
        }

        public void HideMenu()
        {

            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            menuSystem.ReleaseQuestSelectionAbortCallback(AbortSelection);

            HideQuestBriefing();

            if (m_questSelectionMenu)
            {
                m_questSelectionMenu.Hide();
            }

            m_menuCastleAnchorsRoot.SetActive(false);
        }

        public void ShowQuestBriefing()
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            // Registers HideQuestBriefing with the menu system's history before showing anything.
            menuSystem.HistoryPush(1, HideQuestBriefing);
            m_questBriefingMenu.Initialize();
            // Needs a castle already selected and uses the index stored by
            // SelectDailyLimitedCastleQuest.
            m_questBriefingMenu.Refresh(m_selectedMenuCastle.TimeLimitedEvent, m_selectedQuestIndex);
            m_questBriefingMenu.ShowBriefing();
            m_menuUI.ShowQuestBriefingHeader(m_selectedMenuCastle.TimeLimitedEvent);

            // Replaces the selection abort on the touch zone, so a drag now closes only the
            // briefing.
            RegisterAbortBriefing();
        }

        public void HideQuestBriefing()
        {
            // Returns early for calls made before SetMenuQuestBriefing, such as the one reached
            // from Awake through HideMenu.
            if (!m_questBriefingMenu)
            {
                 return;
            }

            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            menuSystem.HideToolTip();
            m_questBriefingMenu.HideBriefing();
            m_menuUI.HideQuestBriefingHeader();
        }

        public void SelectDailyLimitedCastleQuest(int questIndex)
        {
            m_selectedQuestIndex = questIndex;
        }

        public DailyLimitedCastle FindDailyLimitedCastle(string castleId)
        {
            int menuCastleCount = m_menuCastles.Count;

            int menuCastleIndex = 0;
            // Linear search by CastleData.CastleId, so every listed event must have its castle
            // data loaded. The castle must also be present: with no match, the index reaches Count
            // and the list indexer throws.
            for (; menuCastleIndex < menuCastleCount && m_menuCastles[menuCastleIndex].TimeLimitedEvent.CastleData.CastleId != castleId; ++menuCastleIndex)
            {
                // Search loop
            }

            return m_menuCastles[menuCastleIndex].TimeLimitedEvent;
        }
        public Transform GetSelectedDailyLimitedCastleTransform()
        {
            return m_selectedMenuCastle.transform;
        }

        public void SelectDailyLimitedCastle(DailyLimitedCastle dailyLimitedCastle)
        {
            int menuCastleCount = m_menuCastles.Count;

            int menuCastleIndex = 0;
            // Matches by reference to the event object. As above, the event must be in the list.
            for (; menuCastleIndex < menuCastleCount && m_menuCastles[menuCastleIndex].TimeLimitedEvent != dailyLimitedCastle; ++menuCastleIndex)
            {
                // Search loop
            }

            MenuDailyLimitedCastleButton menuDailyLimitedCastleButton = m_menuCastles[menuCastleIndex];

            SelectDailyLimitedCastle(menuDailyLimitedCastleButton);
        }

        public void SelectDailyLimitedCastle(MenuDailyLimitedCastleButton menuDailyLimitedCastleButton)
        {
            m_selectedMenuCastle = menuDailyLimitedCastleButton;

            // Moves the single shared quest selection canvas onto this button, then fills it for
            // the button's event.
            menuDailyLimitedCastleButton.AttachQuestSelectionCanvas(m_questSelectionMenu.gameObject);

            m_questSelectionMenu.Initialize(m_selectedMenuCastle.TimeLimitedEvent);
            m_questSelectionMenu.Refresh();
            m_questSelectionMenu.Show();

            RegisterAbortSelection();
        }

        public void UnselectDailyLimitedCastle()
        {
            m_questSelectionMenu.Hide();
        }

        private void RegisterAbortSelection()
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            // The touch zone holds one callback, so this assignment replaces any briefing abort.
            menuSystem.MenuTouchZone.InputMoveCallback = AbortSelection;
        }

        private void AbortSelection()
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            // Clears the callback, so the abort fires once until something registers again.
            menuSystem.MenuTouchZone.SetActive(true);
            menuSystem.MenuTouchZone.InputMoveCallback = null;

            // Only the selection canvas is hidden; m_selectedMenuCastle is left as it is.
            UnselectDailyLimitedCastle();
        }

        // ---

        private void RegisterAbortBriefing()
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            menuSystem.MenuTouchZone.InputMoveCallback = AbortBriefing;
        }

        private void AbortBriefing()
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            menuSystem.MenuTouchZone.SetActive(true);
            menuSystem.MenuTouchZone.InputMoveCallback = null;

            // Falls back to the selection state, so the next drag aborts the selection as well.
            RegisterAbortSelection();

            HideQuestBriefing();
        }

        public int AddCastle(DailyLimitedCastle dailyLimitedCastle)
        {
            // The new button's index is the current count, so it takes the next free anchor. More
            // castles than anchors makes the anchor indexer throw.
            int index = m_menuCastles.Count;
            GameObject menuCastleInstance = Instantiate(m_menuTimeLimitedEventCastlePrefab);
            MenuDailyLimitedCastleButton menuCastle = menuCastleInstance.GetComponent<MenuDailyLimitedCastleButton>();
            menuCastle.transform.SetParent(m_menuCastleAnchors[index].transform, false);
            menuCastle.Initialize(this, dailyLimitedCastle);
            menuCastle.Refresh();
            m_menuCastles.Add(menuCastle);

            return index;
        }

        public void StartQuest()
        {
            // The selected quest index is narrowed to a byte here.
            StartQuest(m_selectedMenuCastle.TimeLimitedEvent, (byte)m_selectedQuestIndex);
        }

        public void StartQuest(DailyLimitedCastle dailyLimitedCastle, byte questIndex)
        {
            MightyGlobalData mightyGlobalData = MightyGlobalData.Instance;

            // Storing the event globally is what lets Unload keep this castle's data loaded.
            mightyGlobalData.DailyLimitedEvent = dailyLimitedCastle;

            CastleData castleData = dailyLimitedCastle.CastleData;
            // The quest index doubles as the level index, and difficulty is fixed at NORMAL for
            // this mode.
            byte levelIndex = questIndex;
            StoryCastleDifficulty castleDifficulty = StoryCastleDifficulty.NORMAL;

            LevelDescriptionData levelDescriptionData = new LevelDescriptionData(castleData.CastleId,
                                                                                 levelIndex, 
                                                                                 GameModes.DailyLimitedCastle, 
                                                                                 HealPotionData.GetPotionData(GameModes.DailyLimitedCastle, castleDifficulty), 
                                                                                 castleDifficulty);

            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
            menuSystem.StartQuest(levelDescriptionData);
        }

        public void Unload()
        {
            MightyGlobalData mightyGlobalData = MightyGlobalData.Instance;
            foreach(MenuDailyLimitedCastleButton menuCastle in m_menuCastles)
            {
                // Keeps the asset for the event stored by StartQuest. Every other castle's data is
                // dropped, and InitializeUI reloads it when it is not loaded.
                if (mightyGlobalData.DailyLimitedEvent == null || mightyGlobalData.DailyLimitedEvent != menuCastle.TimeLimitedEvent)
                {
                    menuCastle.TimeLimitedEvent.ReleaseCastleData();
                }
            }
        }
    }
}
