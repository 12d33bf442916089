/*
 * Two primary tutorials share a state machine that walks the player through opening a gacha from
 * the shop, and the currency and free variants differ only in pack, starting state, confirm
 * button, tracking and auto-completion. TutorialFSM moves through the TutorialState members in
 * order, and each state has OnEnter and OnLeave methods named after it. Entering a state attaches
 * the shared tutorial button over the real UI button, listens for its click and disables menu
 * inputs. Leaving reverses all three. Each click handler forwards the press to the real button and
 * then sets the next state. Waiting states use one-shot callbacks from the menu system's tutorial
 * watcher.
 */
using System;
using System.Collections.Generic;

using Rendavio;

using UnityEngine;

using UnityEngine.UI;

using UObject = UnityEngine.Object;

namespace WelroLor
{
	/// <summary>
	/// Subclasses supply the pack to highlight, the state used when scene waiting is skipped, the
	/// popup button that confirms the purchase, and whether tracking events are sent.
	/// </summary>
	public abstract class MightyTutorial_OpenGacha : MightyTutorial
	{
		/// <summary>
		/// The order matches the usual flow, but transitions are set explicitly by the handlers, so
		/// a state can be skipped or revisited.
		/// </summary>
		protected enum TutorialState
		{
			WaitMenuSystemInitialization,
			ShowTutorialCompletePopup,
			OpenShopMenu,
			SelectOpenGachaDailyQuest,
			WaitShopMenuAppearance,
			OpenGacha,
			ValidateOpenGachaPopup,
			TutorialCompleted
		}
	
		/// <summary>
		/// Pack whose shop button is looked up in the OpenGacha state, both on entry and again on
		/// click.
		/// </summary>
		protected abstract GachaShopPack GachaShopPack
		{
			get;
		}
		
		/// <summary>
		/// Used only when the constructor is told to skip waiting for scene initialization.
		/// </summary>
		protected abstract TutorialState InitialState
		{
			get;
		}
		
		/// <summary>
		/// Read on entering ValidateOpenGachaPopup and again when its click is forwarded, so it
		/// must resolve to the same button both times.
		/// </summary>
		protected abstract Button ValidateOpenGachaButton
		{
			get;
		}
		
		/// <summary>
		/// Gates the shop tutorial start and complete tracking events; defaults to sending them.
		/// </summary>
		protected virtual bool ShouldBeTracked { get { return true; } }
	
		public MightyTutorial_OpenGacha(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting) : base(managerReference, shouldSkipSceneInitilizationWaiting)
		{

		}
		
		protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
		{
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}
		
		/// <summary>
		/// Checked only on entering WaitMenuSystemInitialization, so a tutorial started with scene
		/// waiting skipped never auto-completes.
		/// </summary>
		protected virtual bool ShouldAutoCompleteTutorial()
		{
			return false;
		}
		
		/// <summary>
		/// Holds the popup instance created for ShowTutorialCompletePopup so the leave handler can
		/// destroy it.
		/// </summary>
		private sealed class TutorialFSM : FlexibleFSM
		{
			private MightyTutorial_OpenGacha m_tutorialRef;
			
			private GameObject popup;
			
			private Button popupCloseButton;

			public TutorialFSM(MightyTutorial_OpenGacha tutorialRef, bool shouldSkipSceneInitilizationWaiting)
			{
				m_tutorialRef = tutorialRef;
			
				CreateStatesFromEnum(typeof(TutorialState));
				
				// Skipping the wait jumps straight to the subclass state, for example
				// ShowTutorialCompletePopup for the currency variant or SelectOpenGachaDailyQuest
				// for the free one.
				if(shouldSkipSceneInitilizationWaiting)
				{
					InitialState = (int)m_tutorialRef.InitialState;
				}
				else
				{
					InitialState = (int)TutorialState.WaitMenuSystemInitialization;
				}
			}
			
			private void OnEnterWaitMenuSystemInitialization()
			{
				// Auto-completion marks this tutorial done first and then starts the next one: the
				// primary tutorial if the manager reports it incomplete, otherwise a secondary
				// one.
				if(m_tutorialRef.ShouldAutoCompleteTutorial())
				{
					State = (int)TutorialState.TutorialCompleted;
					
					if(!m_tutorialRef.m_managerReference.IsPrimaryTutorialCompleted())
					{
						m_tutorialRef.m_managerReference.StartPrimaryTutorial(false);
						SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.OnTutorialMilestoneReached();
					}
					else
					{
						m_tutorialRef.m_managerReference.TryStartSecondaryTutorial();
					}
				}
				else
				{
					// The callback is consumable, so it fires once and moves the machine on to the
					// popup.
					SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
				}
			}
			
			private void OnMenuSystemInitialized()
			{
				State = (int)TutorialState.ShowTutorialCompletePopup;
			}
			
			private void OnEnterShowTutorialCompletePopup()
			{
				// Without the free gacha tutorial completed there is no popup, and the flow goes
				// straight to pointing at the shop footer button.
				if(!m_tutorialRef.m_managerReference.IsTutorialCompleted(TutorialPrimary.OpenGachaFree))
				{
					OnTutorialCompletePopupClosed();
					return;
				}
				
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

				// The popup is parented under the shop menu's root transform, and its first
				// Button, including inactive ones, becomes the close target.
				popup = UObject.Instantiate(m_tutorialRef.m_managerReference.TutorialsData.Primary_OpenGacha.CurrencyGachaPopupPrefab);
				popupCloseButton = popup.GetComponentInChildren<Button>(true);
				popup.transform.SetParent(menuSystem.MenuShop.transform.root, false);

				GachaShopPack currencyGachaShopPack = m_tutorialRef.m_managerReference.TutorialsData.Primary_OpenGacha.CurrencyGachaShopPack;
				ShopPackPrice hardGachaKeyPrice = null;
				// Stops at the first price in HardGachaKey currency, so its amount is what gets
				// granted.
				for(int i = 0; i < currencyGachaShopPack.m_prices.Length; i++)
				{
					hardGachaKeyPrice = currencyGachaShopPack.m_prices[i];
					if(hardGachaKeyPrice.Currency == ShopPackCurrency.HardGachaKey)
					{
						break;
					}
				}
				// Grants exactly the keys the currency pack costs, so the player can pay for it
				// later in the flow, then refreshes the menu to show the new balance.
				SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.AddCurrency(MightyCurrencyType.HardGachaKey, (uint)hardGachaKeyPrice.Amount);
				menuSystem.UpdateFromPlayerProfile();

				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(popupCloseButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnTutorialCompletePopupClosed);
				menuSystem.DisableInputs();
			}
			
			private void OnLeaveShowTutorialCompletePopup()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnTutorialCompletePopupClosed);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();

				// Unity's overloaded bool test also treats an already-destroyed popup as absent,
				// so the popup is destroyed only once.
				if(popup)
				{
					UObject.Destroy(popup);
					popup = null;
					popupCloseButton = null;
				}
			}

			private void OnTutorialCompletePopupClosed()
			{
				State = (int)TutorialState.OpenShopMenu;
			}

			private void OnEnterOpenShopMenu()
			{
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(menuSystem.FooterButtonReferences.ShopButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnFooterShopButtonPressed);
				menuSystem.DisableInputs();
			}

			private void OnLeaveOpenShopMenu()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnFooterShopButtonPressed);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}

			private void OnFooterShopButtonPressed()
			{
				// Inputs are disabled while the tutorial button covers the footer, so the real
				// shop button's click is invoked by hand before waiting for the shop to appear.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.ShopButton.onClick.Invoke();
				
				State = (int)TutorialState.WaitShopMenuAppearance;
			}

			private void OnEnterSelectOpenGachaDailyQuest()
			{
				Button openGachaButton = FindOpenGachaDailyQuestButton();
				// With no matching quest the flow falls back to the footer shop button route.
				if(null == openGachaButton)
				{
					State = (int)TutorialState.OpenShopMenu; // Daily quest was invalid for some reason, go back to footer shop button
					return;
				}

				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(openGachaButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnOpenGachaDailyQuestSelected);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}
			
			private void OnLeaveSelectOpenGachaDailyQuest()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnOpenGachaDailyQuestSelected);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}

			private void OnOpenGachaDailyQuestSelected()
			{
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// Closes the daily quest menu before opening the shop so both menus are not open
				// at once.
				menuSystem.DailyQuestMenu.CloseMenu();
				menuSystem.FooterButtonReferences.ShopButton.onClick.Invoke();
				
				State = (int)TutorialState.WaitShopMenuAppearance;
			}
			
			private Button FindOpenGachaDailyQuestButton()
			{
				// Returns the right button of the first active, non-null entry whose quest tracks
				// gacha openings, or null if no entry qualifies.
				List<DailyQuestEntry> entries = SingletonMonoBehaviour<MightyMenuSystem>.Instance.DailyQuestMenu.DailySection.QuestEntries;
				foreach(DailyQuestEntry entry in entries)
				{
					if(null != entry && entry.gameObject.activeInHierarchy && null != entry.DisplayedQuest && entry.DisplayedQuest.GetTrackedValue() == TrackedProgressionValue.GatchaOpen)
					{
						return entry.RightButton;
					}
				}

				return null;
			}

			private void OnEnterWaitShopMenuAppearance()
			{
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// Inputs stay disabled until the watcher reports that the shop has appeared, and
				// the leave handler restores them.
				menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnShopMenuAppeared);
				menuSystem.DisableInputs();
			}
			
			private void OnLeaveWaitShopMenuAppearance()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}
			
			private void OnShopMenuAppeared()
			{
				State = (int)TutorialState.OpenGacha;
			}

			private void OnEnterOpenGacha()
			{
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// Looks the button up from the subclass pack, for example the free pack for the
				// free variant.
				Button gachaButton = menuSystem.MenuShop.FindGachaButton(m_tutorialRef.GachaShopPack);
				
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(gachaButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnGachaOpened);
				menuSystem.DisableInputs();

				if(m_tutorialRef.ShouldBeTracked)
				{
					MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.ShopTutorialStart, MightyTutorialTracking.TutorialStepType.Forced);
				}
			}

			private void OnLeaveOpenGacha()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnGachaOpened);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}
			
			private void OnGachaOpened()
			{
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// The button is found again rather than cached, so the click goes to whatever shop
				// button exists for the pack now.
				Button gachaButton = menuSystem.MenuShop.FindGachaButton(m_tutorialRef.GachaShopPack);
				gachaButton.onClick.Invoke();
				
				State = (int)TutorialState.ValidateOpenGachaPopup;
			}

			private void OnEnterValidateOpenGachaPopup()
			{
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				Button purchaseButton = m_tutorialRef.ValidateOpenGachaButton;
				
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(purchaseButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnOpenGachaPopupValidated);
				menuSystem.DisableInputs();
			}
			
			private void OnLeaveValidateOpenGachaPopup()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnOpenGachaPopupValidated);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();

				// Sent from the leave handler, so it fires on any exit from this state, after
				// inputs are re-enabled.
				if(m_tutorialRef.ShouldBeTracked)
				{
					MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.ShopTutorialComplete, MightyTutorialTracking.TutorialStepType.Forced);
				}
			}
			
			private void OnOpenGachaPopupValidated()
			{
				Button purchaseButton = m_tutorialRef.ValidateOpenGachaButton;
				// Triggers the real confirm action before completing, so the gacha is actually
				// opened.
				purchaseButton.onClick.Invoke();

				State = (int)TutorialState.TutorialCompleted;
			}
			
			private void OnEnterTutorialCompleted()
			{
				m_tutorialRef.CompleteTutorial();
			}
		}
	}
	
	#region Sub Tutorials
	/// <summary>
	/// Currency variant: starts at the reward popup when skipping scene waiting, confirms with the
	/// purchase popup's first button, and sends no tracking.
	/// </summary>
	public sealed class MightyTutorial_OpenGacha_Currency : MightyTutorial_OpenGacha
	{
		public MightyTutorial_OpenGacha_Currency(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting) : base(managerReference, shouldSkipSceneInitilizationWaiting)
		{

		}

		public override bool IsPrimaryTutorial()
		{
			return true;
		}
		
		public override bool IsTutorialReady()
		{
			// Ready only once both singletons exist and the player profile holds no reward packs.
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.RewardPacks.Count == 0;
		}
		
		public override int GetTutorialId()
		{
			return (int)TutorialPrimary.OpenGachaCurrency;
		}
		
		protected override GachaShopPack GachaShopPack
		{
			get
			{
				return TutorialManager.TutorialsData.Primary_OpenGacha.CurrencyGachaShopPack;
			}
		}
		
		protected override TutorialState InitialState
		{
			get 
			{
				return TutorialState.ShowTutorialCompletePopup;
			}
		}
		
		protected override Button ValidateOpenGachaButton
		{
			get 
			{
				return SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuShop.PurchaseInfoPopup.Button1;
			}
		}
		
		protected override bool ShouldBeTracked { get { return false; } }
	}
	
	/// <summary>
	/// Free variant: starts at the daily quest step when skipping scene waiting, confirms with the
	/// purchase popup's timer button, and can auto-complete.
	/// </summary>
	public sealed class MightyTutorial_OpenGacha_Free : MightyTutorial_OpenGacha
	{
		public MightyTutorial_OpenGacha_Free(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting) : base(managerReference, shouldSkipSceneInitilizationWaiting)
		{

		}

		public override bool IsPrimaryTutorial()
		{
			return true;
		}
		
		public override bool IsTutorialReady()
		{
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.RewardPacks.Count == 0;
		}
		
		public override int GetTutorialId()
		{
			return (int)TutorialPrimary.OpenGachaFree;
		}
		
		protected override GachaShopPack GachaShopPack
		{
			get
			{
				return TutorialManager.TutorialsData.Primary_OpenGacha.FreeGachaShopPack;
			}
		}
		
		protected override TutorialState InitialState
		{
			get 
			{
				return TutorialState.SelectOpenGachaDailyQuest;
			}
		}
		
		protected override Button ValidateOpenGachaButton
		{
			get 
			{
				return SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuShop.PurchaseInfoPopup.TimerButton;
			}
		}
		
		protected override bool ShouldAutoCompleteTutorial()
		{
			// Auto-completes whenever the free pack reports a time span greater than zero.
			return GachaShopPack.GetTimeSpan() > TimeSpan.Zero;
		}
	}
	#endregion
}
