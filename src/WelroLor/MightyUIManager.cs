/*
 * Drives the in-game screens by sending fixed string messages to the InGameUI child, and turns
 * button presses into calls on the MightyBaseGame singleton, each preceded by a menu click sound.
 * Pause, revive and confirmation panels register themselves here. Pause and revive entry notices
 * are skipped while no panel is registered, but the confirmation and home paths use theirs
 * directly. The revive rules work together: GetReviveCount turns the tracked dungeon death count
 * into revives already used, GetRevivePacks supplies one priced pack per allowed revive, and
 * CanRevive and ReviveButtonPressed check and charge that price. Awake must run before Initialize
 * or ManualUpdate, since both use the InGameUI found there.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;
using System.Collections.Generic;
using System;

namespace WelroLor
{
    public class MightyUIManager : MonoBehaviourExtended
    {
        #region Messages
        /// <summary>
        /// Message names understood by InGameUI.SendUIMessage; UI_MSG_REVIVE is also passed as a
        /// label when revive currency is spent.
        /// </summary>
        const string UI_MSG_PAUSE = "Pause";
        const string UI_MSG_GAME = "Game";
        const string UI_MSG_REVIVE = "Revive";
        const string UI_MSG_DEFAULT = "Default";
        const string UI_MSG_FLOORINTRO = "FloorIntro";
        const string UI_MSG_VICTORY = "Victory";
        const string UI_MSG_CONFIRM = "Confirm";
        #endregion

        #region Serialized Variables
        [SerializeField]
        public Button m_gamePauseButton = null;
        [SerializeField]
        Canvas m_screenSizeCanvas = null;
        [SerializeField]
        Canvas m_inWorldUICanvas = null;

        #endregion

        #region Members
        /// <summary>
        /// Found among this object's children in Awake; every Show, Hide and Start method below
        /// sends its message here.
        /// </summary>
        protected InGameUI m_gameUI;
        PauseUI m_pauseUI;
        IReviveUI m_reviveUI;
        ConfirmationPopupUI m_confirmUI;
        #endregion

        #region Serialized Variables
        [SerializeField]
        InGameSettings m_inGameSettings;
        #endregion

        #region Getters
        /// <summary>
        /// Exposes the InGameUI found in Awake; it is null before Awake has run.
        /// </summary>
        public InGameUI InGameUI { get { return m_gameUI; } }

        /// <summary>
        /// Both fade properties read the MightyGlobalData singleton on each access, so that
        /// singleton must exist whenever StartFade or StartFancyFadeout is called.
        /// </summary>
        FadeOverlay FadeOverlay { get { return SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay; } }
        MightyFancyFadeOverlay FancyFade { get { return SingletonMonoBehaviour<MightyGlobalData>.Instance.FancyFade; } }
        public Canvas ScreenSizeCanvas { get { return m_screenSizeCanvas; } }
        public Canvas InWorldCanvas { get {return m_inWorldUICanvas; } }
        #endregion

        #region Public Methods
        /// In order to improve optimisation as big part of the UI
        /// should stay deactivated, this function provide a way for
        /// a MonoBehaviour to register itself to the script for that
        /// the script can easily call their function per example when
        /// showing the PauseUI for example
        public void RegisterPauseUI(PauseUI ui) { m_pauseUI = ui; }
        /// <summary>
        /// Each registration replaces the previous panel, so only the latest registered panel
        /// receives calls.
        /// </summary>
        public void RegisterReviveUI(IReviveUI ui) { m_reviveUI = ui; }
        public void RegisterConfirmUI(ConfirmationPopupUI ui) { m_confirmUI = ui; }

        public void ShowSettings()
        {
            m_inGameSettings.ShowPopup();
        }

        public void HideSettings()
        {
            m_inGameSettings.HidePopup();
        }

        /// <summary>
        /// Get the shared audio of the game's main process instance
        /// this function must only be use for the menu, so it will
        /// stop at "Game" home page
        /// </summary>
        public SharedAudio GameMenuAudio { get { return SingletonMonoBehaviour<MainProcess>.Instance.SharedAudio; } }

        #endregion

        #region Monobehaviours

        protected virtual void Awake()
        {
            // Only the first InGameUI found among this object's children is used.
            m_gameUI = GetComponentInChildren<InGameUI>();
        }

        protected virtual void Start()
        {
           
        }

        public void Initialize()
        {
            m_gameUI.Initialize();        
        }

        public override void ManualUpdate()
        {
            // Game state update 
            m_gameUI.ManualUpdate();    
        }

        public void SetDungeonFloor(int floorIndex)
        {
        }
        public void SetDungeonName(string name)
        {
        }

        public void HideGameUI()
        {
            m_gameUI.SendUIMessage(UI_MSG_DEFAULT);
        }
        public void ShowVictoryUI()
        {
            m_gameUI.SendUIMessage(UI_MSG_VICTORY);
        }

        public void StartFloorIntro()
        {
            m_gameUI.SendUIMessage(UI_MSG_FLOORINTRO);
        }
        public void ShowGameUI()
        {
            m_gameUI.SendUIMessage(UI_MSG_GAME);
        }

        public void ShowConfimationUIPauseToQuit()
        {
            // The confirmation panel is set up before the message is sent; the flag tells
            // SetupForQuit whether the request comes from the revive screen (true) or the pause
            // screen (false).
            m_confirmUI.SetupForQuit(false);
            m_gameUI.SendUIMessage(UI_MSG_CONFIRM);
        }
        public void ShowConfimationUIPauseToRetry()
        {
            m_confirmUI.SetupForRetry();
            m_gameUI.SendUIMessage(UI_MSG_CONFIRM);
        }

        public void ShowConfimationUIReviveToQuit()
        {
            m_confirmUI.SetupForQuit(true);
            m_gameUI.SendUIMessage(UI_MSG_CONFIRM);
        }

        public void ResetGameUI()
        {
            m_gameUI.ResetGUI();
        }

        public virtual void StartRevive()
        {
            m_gameUI.SendUIMessage(UI_MSG_REVIVE);
            if (m_reviveUI != null)
            {
                m_reviveUI.NotifyReviveEnter();
            }
        }

        public void StartPause()
        {
            m_gameUI.SendUIMessage(UI_MSG_PAUSE);
            if (m_pauseUI != null)
            {
                m_pauseUI.NotifyPauseEnter();
            }
        }

        public void StartFade(FadeData fadeData)
        {
            FadeOverlay.StartFade(fadeData);
        }

        public void StartFancyFadeout(FancyFadeData fadeData)
        {
            FancyFade.RequestFadeOut(fadeData);
        }

        public void PauseButtonPressed()
        {
            GameMenuAudio.PlayButtonReleased();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.StartPauseScreen();
        }

        public void ResumeButtonPressed()
        {
            GameMenuAudio.PlayBackButtonReleased();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.StopPauseScreen();
        }

        public void RetryButtonPressed()
        {
            GameMenuAudio.PlayButtonReleased();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.RetryLevel();
        }

        public void HomeButtonPressed()
        {
            // Pause UI input is switched off before leaving, so no other pause button can act
            // while the game is being left. Unlike StartPause, this call expects a registered
            // pause panel.
            m_pauseUI.SetInteractable(false);
            GameMenuAudio.PlayButtonReleased();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.LeaveGame();
        }

        public virtual int GetReviveCount()
        {
            WelroLorSystem gameSystem = WelroLorSystem.Instance;
            if (gameSystem != null)
            {
                StoryObjectiveManager storyObjectiveManager = gameSystem.ObjectiveManager;
                // The tracked value is a float and is truncated to int by the cast below.
                float deathCount = storyObjectiveManager.TrackedValues[StoryTrackedValueType.DungeonDeathCount];

                // First revive is free: If the player opted for a quit during the first from a new floor,
                // he will still have one free revive to enter the floor the second time the same way.
                return (int)deathCount - 1;
            }

            // Without a game system the count is treated as unlimited.
            return int.MaxValue;
        }

        /// <summary>
        /// Returns the number of reviving remaining for the user
        /// </summary>
        public int GetReviveLeft()
        {
            // Example: with 3 revive packs and a revive count of 1, this returns 2. If there is no
            // game system, the result is int.MaxValue.
            var packs = GetRevivePacks();
            if (packs != null)
            {
                return GetRevivePacks().Count - GetReviveCount();
            }
            else
            {
                return int.MaxValue;
            }
        }

        List<EmptyShopPack> GetRevivePacks()
        {
            WelroLorSystem gameSystem = WelroLorSystem.Instance;
            if (gameSystem != null)
            {
                // The instance is cast to MightyStoryGameSystem, so any other system type makes
                // the cast throw.
                return ((MightyStoryGameSystem)gameSystem).Revives;
            }
            return null;
        }

        public ShopPack GetRevivePack()
        {
            // The revive count is used as an index: the pack at index n prices the next revive
            // when n revives are already used.
            int treshold = GetReviveCount();
            List<EmptyShopPack> packList = GetRevivePacks();
            if (packList == null)
            {
                return null;
            }
            else if (packList.Count <= treshold)
            {
                // Counts past the end use the last pack. Example: with 3 packs and a count of 5,
                // the index drops to 2.
                treshold = packList.Count - 1;
            }

            return packList[treshold];
        }

        public bool IsInStandAloneScene()
        {
            return !SingletonMonoBehaviour<MainProcess>.Instance.IsNormalFlow;
        }

        public bool CanRevive()
        {
            // Always allow to revive from a standalone dungeon
            if (IsInStandAloneScene())
            {
                // In a standalone scene the count limit and the price check are both skipped.
                return true;
            }

            // The player's resources are read before the limit check, but they are only used for
            // the price test below.
            MightyResourcesPack playerResources = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources;
            // We can not revive if the player reached out the max number of reviving allowed
            if (GetReviveCount() >= GetRevivePacks().Count)
            {
                return false;
            }

            ShopPack revivePack = GetRevivePack();
            if (revivePack == null)
            {
                // When there is no pack, reviving costs nothing.
                return true;
            }
            ShopPackPrice price = revivePack.GetFirstPrice();
            // Only the first price of the pack is checked, and it is compared against hard
            // currency.
            if (playerResources.HasEnoughCurrency(MightyCurrencyType.Hard, (uint)price.Amount))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handle what happens when the revive button in the revive popup is pressed
        /// </summary>
        public void ReviveButtonPressed()
        {
            GameMenuAudio.PlayButtonReleased();

            // The checks are repeated here, so a press that fails CanRevive only plays the click
            // sound.
            if (CanRevive())
            {
                // Spend the amount necessary to revive
                MightyCurrencyType currencyType = MightyCurrencyType.CurrencyCount;
                // CurrencyCount together with an amount of 0 tells RevivePlayer that nothing was
                // spent. This covers free revives and packs with no positive price.
                uint amount = 0;
                ShopPack revivePack = GetRevivePack();
                if (revivePack != null && revivePack.GetFirstPrice().Amount > 0)
                {
                    // Amulets are currently being sold to revive
                    currencyType = MightyCurrencyType.Hard;
                    amount = (uint)revivePack.GetFirstPrice().Amount;

                    MightyResourcesPack playerResources = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources;
                    // The currency is spent before RevivePlayer is called, using the same price
                    // that CanRevive checked.
                    playerResources.SpendCurrency(currencyType, amount, UI_MSG_REVIVE, "RevivePopup", 1, "null");
                }

                SingletonMonoBehaviour<MightyBaseGame>.Instance.RevivePlayer(currencyType, amount);
            }
        }

        void OnApplicationFocus(bool hasFocus)
        {
            // An automatic pause happens only while the pause button can be pressed, so states
            // where it is disabled are not interrupted when focus is lost.
            bool gamePauseButtonIsInteractable = m_gamePauseButton.IsInteractable();
            if (gamePauseButtonIsInteractable && !hasFocus)
            {
                PauseButtonPressed();
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            bool gamePauseButtonIsInteractable = m_gamePauseButton.IsInteractable();
            // Going to the background uses the same rule as losing focus, and both may call
            // PauseButtonPressed.
            if (gamePauseButtonIsInteractable && pauseStatus)
            {
                PauseButtonPressed();
            }
        }

        #endregion
    }
}
