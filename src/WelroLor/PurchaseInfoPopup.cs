/*
 * Shows the details of one shop pack in a popup: title, icon, description, price buttons and a row
 * of preview cards. ManualStart must run before SetupFromPack, since it caches child components
 * and creates the preview cards. SetupFromPack hides the optional sections and then builds either
 * a common-pack or a gacha-pack layout. It keeps the pack in m_displayedPack for the buy handlers
 * and for RefreshTimer. Update calls RefreshTimer every frame to count down a gacha cooldown and
 * enable the timer button at zero. Opening pushes ClosePopup onto the menu system's history, and
 * AskClosePopup pops it.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
   /// <summary>
   /// Popup Display for BuyPack
   /// </summary>
   public class PurchaseInfoPopup : MonoBehaviour
   {

      [SerializeField]
      private MenuShop m_menuShopReference;

      [SerializeField]
      private Text m_title;

      [SerializeField]
      private Image m_mainIcon;

      [SerializeField]
      private GameObject m_timerDisplay;

      [SerializeField]
      private GameObject m_descriptionCapsule;

      [SerializeField]
      private GameObject m_gainSection;
      [SerializeField]
      private Text m_gainTitle;

      [SerializeField]
      private GameObject m_buttonBuy1;

      [SerializeField]
      private GameObject m_buttonBuy2;

      [SerializeField]
      private GameObject m_buttonTimer;

      [SerializeField]
      private Transform[] m_cardSlots;

      [SerializeField]
      private Material m_greyScaleMaterial;

      //GameObject reference
      private Text m_timerText;

      private Text m_descriptionText;
      private Image m_descriptionIcon;

      private PriceComponent m_priceComponent1;
      private PriceComponent m_priceComponent2;

      private Button m_timerButtonComponent;
      private Button m_button1Component;
      private Button m_button2Component;

      private Image m_button1ImageComponent;
      private Image m_button2ImageComponent;

      private Image m_timerImageComponent;

      private MenuShopPack m_displayedPack;

      //Strings
      //---- Buttons
      private const string c_buyText = "BUY";
      private const string c_openText = "OPEN";

      private const string c_singleOpeningText = "1 OPENING";
      private const string c_multipleOpeningsText = " OPENINGS";

      private bool m_isInitialized = false;

      //Gain section
      private const string c_commonGainTitle = "You'll get";
      private const string c_commonLabbelPattern = "x {0}";

      private List<MightyCard> m_possibleGainCards = new List<MightyCard>();

      private const string c_gatchaGainTitle = "Possible Gain";

      /// <summary>
      /// Safe to call more than once: only the first call caches child components and creates one
      /// card per slot, so the card list never grows past the number of slots. The shop has closed
      /// the popup on waking, before the menu starts it, so its parts are looked up while hidden.
      /// </summary>
      public void ManualStart()
      {
         if ( m_isInitialized )
         {
            return;
         }
         m_isInitialized = true;

         m_timerText = m_buttonTimer.gameObject.GetComponentInChildren<Text>(true);
         m_descriptionText = m_descriptionCapsule.GetComponentInChildren<Text>(true);
         // The icon is found from the text's parent, so it must be the first Image in that
         // parent's hierarchy.
         m_descriptionIcon = m_descriptionText.transform.parent.GetComponentInChildren<Image>(true);

         m_priceComponent1 = m_buttonBuy1.GetComponent<PriceComponent>();
         m_priceComponent2 = m_buttonBuy2.GetComponent<PriceComponent>();

         m_timerButtonComponent = m_buttonTimer.GetComponentInChildren<Button>(true);
         m_button1Component = m_buttonBuy1.GetComponentInChildren<Button>(true);
         m_button2Component = m_buttonBuy2.GetComponentInChildren<Button>(true);

         m_timerImageComponent = m_timerButtonComponent.GetComponent<Image>();
         m_button1ImageComponent = m_button1Component.GetComponent<Image>();
         m_button2ImageComponent = m_button2Component.GetComponent<Image>();

         // Card i lives in slot i. The gain loops later index m_possibleGainCards and m_cardSlots
         // together, relying on this pairing.
         for ( int i = 0 ; i < m_cardSlots.Length ; i++ )
         {
            MightyCard card = MightyCardData.InstantiateMightyCard( CardFormat.Normal );
            card.transform.SetParent( m_cardSlots[ i ] );
            card.transform.localPosition = Vector3.zero;
            card.transform.localScale = Vector3.one;
            m_possibleGainCards.Add( card );
         }
      }

      public void SetupFromPack( MenuShopPack pack )
      {
         // Hiding first keeps sections from the previously shown pack from carrying over. Each
         // branch turns on only what it needs. The description icon is not hidden here, so both
         // branches set it.
         HideAll();

         m_displayedPack = pack;

         switch ( pack.GetShopPackType() )
         {
            case ShopPackType.Common:
               SetUpBasicPack( pack as CommonShopPack );
               break;
            case ShopPackType.Gacha:
               SetUpGachaPack( ( GachaShopPack ) pack );
               break;
            default:
               // An unknown type throws after the sections are hidden and m_displayedPack is
               // already replaced.
               throw new ArgumentOutOfRangeException( "Invalid shop pack type " + pack.GetShopPackType() );
         }
      }

      private void HideAll()
      {
         m_timerDisplay.SetActive( false );
         m_gainSection.SetActive( false );
         m_buttonBuy1.SetActive( false );
         m_buttonBuy2.SetActive( false );
         m_buttonTimer.SetActive( false );
      }

      private void SetUpBasicPack( CommonShopPack pack )
      {
         m_title.text = pack.m_packTitle;
         m_mainIcon.sprite = pack.m_packIcon;

         MightyMenuSystem menuSystem = SingletonMonoBehaviour< MightyMenuSystem >.Instance;
         
         Sprite currencyTexture = null;
         // The description quantity and currency icon are set only when there is exactly one
         // reward. The icon appears only for hard or soft currency rewards.
         if ( pack.m_rewardList.Count == 1 )
         {
            ProgressionReward reward = pack.m_rewardList[ 0 ];
            switch ( reward.m_rewardType )
            {
               case ProgressionReward.RewardType.HardCurrency:
                  currencyTexture = menuSystem.HardCurrencyTexture;
                  break;
               case ProgressionReward.RewardType.SoftCurrency:
                  currencyTexture = menuSystem.SoftCurrencyTexture;
                  break;
            }
            string simpleLabel = string.Format( c_commonLabbelPattern, NumberFormatter.Format( ( ulong ) reward.m_quantity, NumberFormatter.NumberFormat.Separators ) );
            
            m_descriptionText.text = simpleLabel;
            
         }

         if ( currencyTexture != null )
         {
            m_descriptionIcon.gameObject.SetActive( true );
            m_descriptionIcon.sprite = currencyTexture;
         }
         else
         {
            m_descriptionIcon.gameObject.SetActive( false );
         }

         m_buttonBuy1.SetActive( true );
         
         // If no price is affordable, the last price is shown anyway, with the button greyed and
         // not interactable.
         ShopPackPrice price = ShopPack.GetFirstAffordablePrice( pack.m_prices );
         if ( price == null)
         {
            price = pack.GetLastPrice( );
            m_button1ImageComponent.material = m_greyScaleMaterial;
            m_button1Component.interactable = false;
         }
         else
         {
            m_button1ImageComponent.material = null;
            m_button1Component.interactable = true;
         }

         string priceValue = price.Amount.ToString();
         // For in-app purchases the raw amount is replaced by the store's formatted price when the
         // SKU is found. Otherwise the raw amount stays.
         if ( price.Currency == ShopPackCurrency.IAP)
         {
            MightyGlobalData mgd = SingletonMonoBehaviour< MightyGlobalData >.Instance;

            string sku = pack.GetSku();
            StoreIAPDescriptor iap = mgd.ShopManager.GetStoreIAP( sku );
            if ( iap != null )
            {
               priceValue = iap.FormatedPrice;
            }
            else
            {
               //Error sku is missing
            }
         }


         m_priceComponent1.SetPrice( price.Currency, priceValue);
         
         m_priceComponent1.m_label.text = c_buyText;

         List< ProgressionReward > rewards = pack.m_rewardList;

         // Cards are filled only with several rewards. With 3 slots and 2 rewards, slots 0 and 1
         // show and slot 2 hides. Rewards beyond the slot count are not shown, and reward types
         // other than the two currencies leave a card's earlier data.
         if ( rewards.Count > 1)
         {
            m_gainSection.SetActive( true );
            m_gainTitle.text = c_commonGainTitle;
            //Setting up the cards
            int maxCards = m_possibleGainCards.Count;
            int rewardCount = rewards.Count;
            for ( int i = 0 ; i < maxCards ; i++ )
            {
               MightyCard card = m_possibleGainCards[ i ];
               if ( i < rewardCount )
               {
                  m_cardSlots[ i ].gameObject.SetActive( true );
                  ProgressionReward reward = rewards[ i ];
                  switch ( reward.m_rewardType )
                  {
                     case ProgressionReward.RewardType.HardCurrency:
                        card.SetCardData( MightyCurrencyType.Hard, (uint)reward.m_quantity , CardType.Full);
                        break;
                     case ProgressionReward.RewardType.SoftCurrency:
                        card.SetCardData( MightyCurrencyType.Soft, (uint)reward.m_quantity , CardType.Full);
                        break;
                  }
               }
               else
               {
                  m_cardSlots[ i ].gameObject.SetActive( false );
               }

            }
         }
         else
         {
            m_gainSection.SetActive( false );
         }

      }

      private void SetUpGachaPack( GachaShopPack pack )
      {
         m_title.text = pack.m_packTitle;
         m_mainIcon.sprite = pack.m_packIcon;

         m_descriptionText.text = pack.m_packMainLabel;
         m_descriptionIcon.gameObject.SetActive( false );

         // During the cooldown only the timer button shows, greyed and disabled. RefreshTimer
         // writes its countdown text.
         if ( pack.HoursToWait > 0 )
         {
            m_buttonTimer.SetActive( true );
            m_timerButtonComponent.interactable = false;
            m_timerImageComponent.material = m_greyScaleMaterial;
            RefreshTimer();
         }
         else
         {
            m_buttonBuy1.gameObject.SetActive(true);
            //Setting up the cards
            m_gainSection.SetActive( true );
            m_gainTitle.text = c_gatchaGainTitle;

            GachaData gacha = pack.GachaData;

            // Every slot is shown and reads BestGearDrops[i], so the gacha data needs at least as
            // many drops as there are slots.
            for ( int i = 0 ; i < m_possibleGainCards.Count ; i++ )
            {
               MightyCard card = m_possibleGainCards[ i ];
               m_cardSlots[ i ].gameObject.SetActive( true );
               card.SetCardData( gacha.BestGearDrops[ i ] , MightyCard.AdditionalFlag.None , CardType.Full , DropRarity.Common);
            }
            
            ShopPackPrice price = ShopPack.GetFirstAffordablePrice( pack.m_prices );
            if ( price == null)
            {
               price = pack.GetLastPrice( );
               m_button1ImageComponent.material = m_greyScaleMaterial;
               m_button1Component.interactable = false;
            }
            else
            {
               m_button1ImageComponent.material = null;
               m_button1Component.interactable = true;
            }
            
            m_priceComponent1.SetPrice( price.Currency, price.Amount.ToString());
            m_priceComponent1.m_label.text = c_singleOpeningText;
            

            // The second button appears only when there is multiple-opening data. With
            // MultipleIndex 10 its label reads "10 OPENINGS".
            if ( pack.MultipleGachaData  != null )
            {
               m_buttonBuy2.SetActive( true );
               price = ShopPack.GetFirstAffordablePrice( pack.MultiplePrices );
               if ( price == null)
               {
                  price = pack.GetLastMultiplePrice( );
                  m_button2ImageComponent.material = m_greyScaleMaterial;
                  m_button2Component.interactable = false;
               }
               else
               {
                  m_button2ImageComponent.material = null;
                  m_button2Component.interactable = true;
               }
               m_priceComponent2.SetPrice( price.Currency, price.Amount.ToString());
               m_priceComponent2.m_label.text = pack.MultipleIndex + c_multipleOpeningsText;
            }

         }
      }      

      private void RefreshTimer()
      {
         // Common packs are skipped, so the timer only changes for gacha packs.
         if ( m_displayedPack.GetShopPackType() == ShopPackType.Gacha )
         {

         
            GachaShopPack gacha = ( GachaShopPack ) m_displayedPack;
            // Once the button becomes interactable at zero, later calls skip this block and "OPEN"
            // stays.
            if ( gacha.HoursToWait > 0 && !m_timerButtonComponent.interactable )
            {

               TimeSpan difference = gacha.GetTimeSpan();
               if ( difference > TimeSpan.Zero )
               {
                  // TimeSpan.ToString gives the form hh:mm:ss, with a day prefix and fractional
                  // seconds when present. For example, 1 h 30 min 5 s shows as "01:30:05".
                  m_timerText.text = difference.ToString();
               }
               else
               {
                  // At zero the timer button is enabled and un-greyed, and its text changes to
                  // "OPEN".
                  m_timerButtonComponent.interactable = true;
                  m_timerImageComponent.material = null;
                  m_timerText.text = c_openText;
               }
            }
         }
      }
      
      public void AskOpenPopup()
      {
         // The guard stops an already open popup from pushing a second history entry.
         if (!gameObject.activeSelf)
         {
            OpenPopup();
            MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            menuSystem.HistoryPush( 0 , ClosePopup );
         }
      }

      public void AskClosePopup()
      {
         if ( gameObject.activeSelf )
         {
            MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            // This only pops the menu history; it does not deactivate the object directly. The
            // entry pushed in AskOpenPopup carried ClosePopup.
            menuSystem.HistoryPop();
         }
      }

      private void OpenPopup()
      {
         gameObject.SetActive( true );
      }

      public void ClosePopup()
      {
         gameObject.SetActive( false );
      }

      public void SingleBuyPressed()
      {
         m_menuShopReference.OnBuyPack( m_displayedPack );
      }

      public void MultipleBuyPressed()
      {
         // The cast assumes a gacha pack, the only layout that shows the second buy button.
         m_menuShopReference.OnBuyMultiplePack( ( GachaShopPack ) m_displayedPack );
      }
      public Button Button1 { get { return m_button1Component;} }
      
      public Button TimerButton { get { return m_timerButtonComponent;} }

      /// <summary>
      /// Closes the popup through the history when an in-app purchase finishes.
      /// </summary>
      public void NoitfyIapTransactionEnded()
      {
         AskClosePopup();
      }

      public void Update()
      {
         RefreshTimer();
      }
   }
}
