/*
 * Displays current and maximum energy plus a countdown to the next refill. While enabled, it
 * subscribes Refresh to EnergyManager's refresh listeners, and Update ticks the countdown every
 * frame. When the countdown runs out, it calls Refresh to read fresh values from the player
 * profile.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    public class EnergyWidgetHolder : MonoBehaviour
    {
        [SerializeField]
        private Text m_quantityDisplayed;

        [SerializeField]
        private Image m_icone;

        [SerializeField]
        private Text m_timeLeft;

        private const string c_energyDisplayPattern = "{0}/{1}";

        private DateTime m_nextRefillDate;


        /// <summary>
        /// The same delegate instance is passed to both register and unregister.
        /// </summary>
        private Action m_refreshAction;

        private void OnEnable()
        {
            m_refreshAction = Refresh;

            // If EnergyManager does not exist yet, nothing is registered and the widget gets no
            // refresh notifications until it is enabled again.
            if (EnergyManager.IsCreated())
            {
                EnergyManager.Instance.RegisterEnergyRefreshListener(m_refreshAction);
            }
        }

        private void OnDisable()
        {
            if (EnergyManager.IsCreated())
            {
                EnergyManager.Instance.UnregisterEnergyRefreshListener(m_refreshAction);
            }
        }
        void Update()
        {
          
            RefreshTimer();
        }

        public void Refresh()
        {
         
            EnergyManager mEnergy = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Energy;
            int currentEnergy = mEnergy.CurrentEnergy;
            int maxEnergy = mEnergy.MaxEnergy;

            // For example, 3 energy out of 10 is shown as "3/10".
            m_quantityDisplayed.text = string.Format(c_energyDisplayPattern, currentEnergy, maxEnergy);
            // The countdown is shown only while below maximum; RefreshTimer does nothing while the
            // countdown text is disabled.
            if (currentEnergy < maxEnergy)
            {
                m_timeLeft.enabled = true;
                m_nextRefillDate = mEnergy.NextRefill;
                RefreshTimer();
            }
            else
            {
                m_timeLeft.enabled = false;
            }
        }

        private void RefreshTimer()
        {
            if (m_timeLeft.enabled)
            {
                TimeSpan diff = m_nextRefillDate.Subtract(DateTime.UtcNow);
                if (diff.TotalSeconds > 0f)
                {
                    // Minutes and seconds components with two digits each: 125 seconds left gives
                    // "02:05".
                    string value = string.Format("{0:00}:{1:00}", diff.Minutes, diff.Seconds);
                    // Skips reassigning an identical string every frame, so the text changes about
                    // once per second.
                    if( m_timeLeft.text != value )
                    {
                        m_timeLeft.text = value;
                    }
                }
                else
                {
                    // Countdown reached zero: energy and the next refill time are read again.
                    Refresh();
                }
            }
        }

        public void OnWidgetPressed()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnergyPopup.OpenPopup();
        }
    }
}
