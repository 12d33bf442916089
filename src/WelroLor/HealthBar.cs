/*
 * Shows the player's health on one or two progress bars and plays a damage or heal animation on
 * each change. OnHealthProgressChanged only stores the latest value, and ManualUpdate hands it to
 * Refresh. Refresh compares it with the last shown value, picks the trigger and advances the
 * Animator by hand with GUI delta time.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(Animator))]
    public class HealthBar : MonoBehaviourExtended
    {
        protected static class HealthBarConstants
        {
            public static int ANIMATOR_PARAMETER_ONDAMAGE = Animator.StringToHash("OnDamage");
            public static int ANIMATOR_PARAMETER_ONHEAL = Animator.StringToHash("OnHeal");
        }

        public ProgressBar m_MainBar;
        public ProgressBar m_SecondaryBar;
        private Animator m_Animator;
        private float m_ProgressLatest;
        private float m_Progress;

        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
        }

        private void Start()
        {
            m_Animator.speed = 0.0f;
        }

        public void OnHealthProgressChanged(float healthProgress)
        {
            m_ProgressLatest = healthProgress;
        }

        public override void ManualUpdate()
        {
            Refresh(m_ProgressLatest);
        }

        public void Refresh(float progressValue)
        {
            float dt = TimeManager.GUIDeltaTime;
            if (dt == 0f || !gameObject.activeInHierarchy)
            {
                return;
            }

            // The previous shown value picks the animation: going from 0.8 to 0.6 triggers
            // OnDamage, going from 0.6 to 0.8 triggers OnHeal, and no change triggers neither.
            if (m_Progress > progressValue)
                m_Animator.SetTrigger(HealthBarConstants.ANIMATOR_PARAMETER_ONDAMAGE);
            else if (m_Progress < progressValue)
                m_Animator.SetTrigger(HealthBarConstants.ANIMATOR_PARAMETER_ONHEAL);

            m_Progress = progressValue;
            m_MainBar.Update(m_Progress);
            // The secondary bar is optional.
            if (m_SecondaryBar != null)
            {
                m_SecondaryBar.Update(m_Progress);
            }

            // Speed is held at 0 outside this call, so the animation advances only here and not at
            // all while GUI delta time is zero.
            m_Animator.speed = 1.0f;
            m_Animator.Update(dt);
            m_Animator.speed = 0.0f;
        }
    }
}
