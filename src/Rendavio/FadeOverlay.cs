using System;
using UnityEngine;

namespace Rendavio
{
    public delegate void FadeCallback();

    /// <summary>
    /// One fade: to dark in fadeInTime, held dark for freezeTime (or until SkipFreeze when
    /// manualFreezeSkip is set), back in fadeOutTime, with a callback at the start of each step
    /// and at the end.
    /// </summary>
    public class FadeData
    {
        public float fadeInTime;
        public float freezeTime;
        public float fadeOutTime;

        public FadeCallback startFadeInCallback;
        public FadeCallback startFreezeCallback;
        public FadeCallback startFadeOutCallback;
        public FadeCallback endFadeCallback;

        /// <summary>
        /// The freeze lasts until FadeOverlay.SkipFreeze is called.
        /// </summary>
        public bool manualFreezeSkip;

        public FadeData(float fadeInTime, float freezeTime, float fadeOutTime)
        {
            this.fadeInTime = fadeInTime;
            this.freezeTime = freezeTime;
            this.fadeOutTime = fadeOutTime;
        }

        /// <summary>
        /// The callbacks, in order: the fade to dark starts, the freeze starts, the freeze ends
        /// (fade back starts), the fade is over.
        /// </summary>
        public FadeData(float fadeInTime, float freezeTime, float fadeOutTime, FadeCallback fromDark, FadeCallback onFreezeStart, FadeCallback onFreezeWatch, FadeCallback onFadeEnd)
            : this(fadeInTime, freezeTime, fadeOutTime)
        {
            startFadeInCallback = fromDark;
            startFreezeCallback = onFreezeStart;
            startFadeOutCallback = onFreezeWatch;
            endFadeCallback = onFadeEnd;
        }
    }

    /// <summary>
    /// Full-screen fade to dark and back, run on the GUI clock so it goes on while the game is
    /// paused. The overlay's CanvasGroup (if any) follows the darkness and blocks input while dark.
    /// </summary>
    public class FadeOverlay : MonoBehaviour
    {
        private enum FadeStep
        {
            Stopped,
            FadeIn,
            Freeze,
            FadeOut
        }

        /// <summary>
        /// Called whenever a fade to dark starts, whatever the fade data.
        /// </summary>
        public Action UnconditionalFadeInAction;

        /// <summary>
        /// Called whenever the fade back starts, whatever the fade data.
        /// </summary>
        public Action UnconditionalFadeOutAction;

        [SerializeField]
        private CanvasGroup m_canvasGroup;

        private FadeData m_fadeData;

        private FadeStep m_step = FadeStep.Stopped;

        private float m_timer;

        private bool m_skipFreeze;

        public void StartFade(FadeData fadeData)
        {
            m_fadeData = fadeData;
            m_skipFreeze = false;
            EnterStep(FadeStep.FadeIn);
        }

        /// <summary>
        /// Ends a freeze held by manualFreezeSkip (at once, or as soon as the freeze starts).
        /// </summary>
        public void SkipFreeze()
        {
            m_skipFreeze = true;
        }

        void Update()
        {
            if (m_step == FadeStep.Stopped)
            {
                return;
            }

            m_timer += TimeManager.GUIDeltaTime;

            switch (m_step)
            {
                case FadeStep.FadeIn:
                    SetDarkness(m_fadeData.fadeInTime > 0.0f ? Mathf.Clamp01(m_timer / m_fadeData.fadeInTime) : 1.0f);
                    if (m_timer >= m_fadeData.fadeInTime)
                    {
                        EnterStep(FadeStep.Freeze);
                    }
                    break;

                case FadeStep.Freeze:
                    if (m_fadeData.manualFreezeSkip ? m_skipFreeze : m_timer >= m_fadeData.freezeTime)
                    {
                        EnterStep(FadeStep.FadeOut);
                    }
                    break;

                case FadeStep.FadeOut:
                    SetDarkness(m_fadeData.fadeOutTime > 0.0f ? 1.0f - Mathf.Clamp01(m_timer / m_fadeData.fadeOutTime) : 0.0f);
                    if (m_timer >= m_fadeData.fadeOutTime)
                    {
                        EnterStep(FadeStep.Stopped);
                    }
                    break;
            }
        }

        private void EnterStep(FadeStep step)
        {
            m_step = step;
            m_timer = 0.0f;

            // The step is set before the callbacks, so a callback may start a new fade.
            FadeData data = m_fadeData;

            switch (step)
            {
                case FadeStep.FadeIn:
                    if (UnconditionalFadeInAction != null)
                    {
                        UnconditionalFadeInAction();
                    }
                    Call(data.startFadeInCallback);
                    break;

                case FadeStep.Freeze:
                    SetDarkness(1.0f);
                    Call(data.startFreezeCallback);
                    break;

                case FadeStep.FadeOut:
                    if (UnconditionalFadeOutAction != null)
                    {
                        UnconditionalFadeOutAction();
                    }
                    Call(data.startFadeOutCallback);
                    break;

                case FadeStep.Stopped:
                    SetDarkness(0.0f);
                    Call(data.endFadeCallback);
                    break;
            }
        }

        private static void Call(FadeCallback callback)
        {
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// 0 clear, 1 fully dark.
        /// </summary>
        private void SetDarkness(float darkness)
        {
            if (m_canvasGroup != null)
            {
                m_canvasGroup.alpha = darkness;
                m_canvasGroup.blocksRaycasts = darkness > 0.0f;
            }
        }
    }
}
