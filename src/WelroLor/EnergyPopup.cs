/*
 * Shows the energy refill popup and runs the refill purchase. OpenPopup activates the object and
 * picks one of three layouts from EnergyManager's state: with full energy the rewards and purchase
 * button are hidden, otherwise the title depends on whether the caller was spending energy.
 * RequestRefill checks the player's hard currency against the refill cost. If there is enough, it
 * passes RefillSuccess and RefillFail to EnergyManager.RequestRefillEnergy as callbacks; if not,
 * it closes the popup and opens the shop menu. Both callbacks hide the shared waiting popup and
 * close this one.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    public class EnergyPopup : MonoBehaviour
    {
        [SerializeField]
        private Text m_title;

        [SerializeField]
        private Text m_bodyText;

        [SerializeField]
        private Button m_purchaseButton;

        [SerializeField]
        private Text m_purchaseButtonText;

        [SerializeField]
        private Image m_puchaseButtonIcon;

        [SerializeField]
        private GameObject m_rewardContainer;

        [SerializeField]
        private RewardDisplay m_reward1;

        [SerializeField]
        private RewardDisplay m_reward2;

        /// <summary>
        /// Serialized so each reward slot can be wired in the Inspector; this class only writes
        /// Value, and leaves Root and Icone as they are set up in the scene.
        /// </summary>
        [System.Serializable]
        public struct RewardDisplay
        {
            public GameObject Root;
            public Image Icone;
            public Text Value;
        }

        private const string c_headerNormal = "Energy";
        private const string c_headerNotEnoughtEnergy = "Out of energy!";
        private const string c_doyouwanttorefill = "Do you want to refill your energy and get free raid tickets?";


        private const string c_energyFull = "Your energy is already full";

        /// <summary>
        /// Layout for an opening that did not come from spending energy: normal title, both reward
        /// amounts, and the refill cost on the visible purchase button.
        /// </summary>
        private void SetupSimple()
        {
            EnergyManager energyManager = EnergyManager.Instance;

            m_title.text = c_headerNormal;
            m_bodyText.text = c_doyouwanttorefill;
           
            m_rewardContainer.SetActive(true);
            m_reward1.Value.text = energyManager.GetRefillQuantity().ToString();
            m_reward2.Value.text = energyManager.GetBonusRaidTicketsQuantity().ToString();

            m_purchaseButtonText.text = energyManager.GetRefillCost().ToString();
            m_purchaseButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Same layout as SetupSimple except for the out-of-energy title.
        /// </summary>
        private void SetupNotEnoughtEnergy()
        {
            EnergyManager energyManager = EnergyManager.Instance;

            m_title.text = c_headerNotEnoughtEnergy;
            m_bodyText.text = c_doyouwanttorefill;

            m_rewardContainer.SetActive(true);
            m_reward1.Value.text = energyManager.GetRefillQuantity().ToString();
            m_reward2.Value.text = energyManager.GetBonusRaidTicketsQuantity().ToString();

            m_purchaseButtonText.text = energyManager.GetRefillCost().ToString();
            m_purchaseButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// With full energy nothing can be bought, so the reward row and the purchase button are
        /// hidden.
        /// </summary>
        private void SetupFull()
        {
            EnergyManager energyManager = EnergyManager.Instance;

            m_title.text = c_headerNormal;
            m_bodyText.text = c_energyFull;
            m_rewardContainer.SetActive(false);
            m_purchaseButtonText.text = energyManager.GetRefillCost().ToString();
            m_purchaseButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// The object is activated before the texts are filled. A full tank wins over
        /// isFromEnergyConsumtion, so a caller that was spending energy still gets the full layout
        /// when energy is full.
        /// </summary>
        public void OpenPopup(bool isFromEnergyConsumtion = false)
        {
            gameObject.SetActive(true);
            EnergyManager energyManager = EnergyManager.Instance;
            
            if (energyManager.IsFull())
            {
                SetupFull();
            }
            else
            {
                if(isFromEnergyConsumtion)
                {
                    SetupNotEnoughtEnergy();
                }
                else
                {
                    SetupSimple();
                }
            }
        }
        public void ClosePopup()
        {
            gameObject.SetActive(false);
        }

        public void CloseButton()
        {
            ClosePopup();
        }

        public void RequestRefill()
        {
           
            MightyResourcesPack resourcesPack = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources;
            // The refill cost is cast to uint for the currency check. With enough hard currency
            // the request goes out, and the waiting popup stays up until one of the callbacks
            // hides it.
            if ( resourcesPack.HasEnoughCurrency(MightyCurrencyType.Hard, (uint)EnergyManager.Instance.GetRefillCost() ) )
            {
                EnergyManager.Instance.RequestRefillEnergy( RefillSuccess,RefillFail );
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.WaitingPopup.ShowPopup();
            }
            else
            {
                // Not enough currency: no request is made; this popup is closed and the footer's
                // Shop menu is shown instead.
                ClosePopup();                
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowMenuFromFooterButton( "Shop" );
            }

        }

        private void RefillSuccess()
        {
            MightyMenuSystem mightyMenuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            mightyMenuSystem.WaitingPopup.HidePopup();
            // Menus are refreshed from the player profile once the refill has succeeded, before
            // this popup closes.
            mightyMenuSystem.UpdateFromPlayerProfile();
            ClosePopup();
        }

        private void RefillFail(EnergyManager.EnergyError error)
        {
            MightyMenuSystem mightyMenuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            mightyMenuSystem.WaitingPopup.HidePopup();
            // The error value is not inspected; every failure shows the same generic message.
            mightyMenuSystem.ErrorPopup.Show("Could not refill energy", "Something went wrong", MightyErrorPopup.AdditionalModulesMask.None);

            ClosePopup();
        }
    }
}
