/*
 * Holds the serializable settings for one pooled composed effect plus the runtime link to the
 * instance it borrows. Attach takes a free pool element the first time, hooks the instance's
 * completion, and watches for its return to the pool; after that, activation, ending, color and
 * timers are forwarded to that instance. On completion it calls its own callback and returns the
 * instance, and OnReturnToPool clears the references so the next Attach borrows a new one. The
 * forwarding methods use m_Vfx, so Attach must come first.
 */
using System;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public delegate void PoolableComposedVfxCompleteFunc(PoolableComposedVfx timedVfx);
    public delegate void PoolableComposedVfxTimerFunc(PoolableComposedVfx timedVfx);
    [Serializable]
    public class PoolableComposedVfx : VfxComponentBase
    {
        #region Fields

        #region Settings
        [SerializeField]
        private GameObject m_VfxPoolElementPrefab;

        [SerializeField]
        private bool m_useCustomStartColor;
        #endregion Settings

        #region Runtime
        private PoolElement m_VfxPoolElement;
        private ComposedVfx m_Vfx;
        private ComposedVfxCompleteFunc m_CompletionCallback;
        private ComposedVfxTimedFunc m_CompletionTimerCallback;
        private ComposedVfxTimedFunc m_FadeStartedCallback;
        #endregion Runtime

        /// <summary>
        /// Point on the effect's timeline, as a fraction of MaximumDuration, where the fade
        /// callback fires; 1 means the longest system's full duration.
        /// </summary>
        [SerializeField, Range(0f,1f)]
        private float m_VfxFadeTimeRatio = 1f;

        [SerializeField]
        private Color m_startColor = Color.white;

        #endregion Fields

        #region Properties
        public GameObject VfxPoolElementPrefab { get { return m_VfxPoolElementPrefab; } }
        #endregion Properties

        /// <summary>
        /// Copies only the settings; the runtime instance and callbacks start empty.
        /// </summary>
        public void Initialize(PoolableComposedVfx poolableComposedVfx)
        {
            m_VfxPoolElementPrefab = poolableComposedVfx.VfxPoolElementPrefab;
            m_VfxFadeTimeRatio = poolableComposedVfx.m_VfxFadeTimeRatio;
            m_useCustomStartColor = poolableComposedVfx.m_useCustomStartColor;
            m_startColor = poolableComposedVfx.m_startColor;
        }

        public bool HasMandatoryData()
        {
            return m_VfxPoolElementPrefab != null;
        }

        public bool IsRunning()
        {
            // Unity's bool conversion makes a missing or destroyed instance count as not running.
            return m_Vfx && m_Vfx.IsRunning();
        }

        public bool CanLoop()
        {
            return m_Vfx && m_Vfx.CanLoop;
        }

        public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
        {
            if (m_VfxPoolElement == null)
            {
                // Get the element, now.
                m_VfxPoolElement = WelroLorPoolManager.GetFreeElement<PoolElement>(m_VfxPoolElementPrefab);

                // Get Callback wrappers.
                m_Vfx = m_VfxPoolElement.GetComponent<ComposedVfx>();
                // The instance reports completion to this object, which then returns it to the
                // pool.
                m_Vfx.SetCompletionDelegate(OnCompleted);
                WatchReturnToPool(OnReturnToPool);
            }

            // Attach
            m_Vfx.Attach(attachmentTransform, attachmentWorldBounds, attachmentOffsetFactor);
        }

        public void Detach()
        {
            m_Vfx.Detach();
        }

        public bool IsDeviceSupported()
        {
            return m_Vfx.LodLevel <= SingletonMonoBehaviour<MightyDeviceParams>.Instance.VfxLodLevel;
        }

        public bool CanBeDetached()
        {
            return m_Vfx != null;
        }

        /// <summary>
        /// Clearing callbacks and calling ResetVFX before EndVfx means any watcher that EndVfx
        /// starts finds no completion delegate and cannot call back into OnCompleted.
        /// </summary>
        void ReturnToPool()
        {
            if (m_VfxPoolElement == null)
            {
                return;
            }

            m_CompletionCallback = null;
            m_CompletionTimerCallback = null;
            m_Vfx.ResetVFX();
            m_Vfx.EndVfx();

            m_VfxPoolElement.ReturnToPool();
        }

        public void WatchReturnToPool(PoolElement.PoolElementCallback callback)
        {
            m_VfxPoolElement.ReturnToPoolWatcher.Add(callback);
        }

        void OnReturnToPool(PoolElement poolElement)
        {
            m_CompletionCallback = null;
            m_CompletionTimerCallback = null;
            m_Vfx.ResetVFX(); // ensure all callbacks are reset up before being pooled again.
            // Clearing both references makes the next Attach borrow a fresh element and
            // CanBeDetached return false.
            m_Vfx = null;
            m_VfxPoolElement = null;
        }

        public void SetCompletionCallback(ComposedVfxCompleteFunc completionCallback)
        {
            m_CompletionCallback = completionCallback;
        }

        public void OnCompleted(ComposedVfx completedVfx)
        {
            if (m_CompletionCallback != null)
            {
                m_CompletionCallback(completedVfx);
            }
            
            ReturnToPool();
        }

        /// <summary>
        /// Requires Attach. Only one outer timer callback is kept, though each call queues another
        /// timed delegate on the instance.
        /// </summary>
        public void SetCompletionTimer(float completionTimer, ComposedVfxTimedFunc completionTimerCallback)
        {
            m_CompletionTimerCallback = completionTimerCallback;
            m_Vfx.SetTimedDelegate(completionTimer, OnTimerCompleted);
        }

        public void OnTimerCompleted(ComposedVfx completedVfx)
        {
            if (m_CompletionTimerCallback != null)
            {
                m_CompletionTimerCallback(completedVfx);
            }
        }

        /// <summary>
        /// Ratio 0.8 with MaximumDuration 5 targets 4 s of playback, minus the time already played
        /// when this is called.
        /// </summary>
        public void SetFadeCallback(ComposedVfxTimedFunc completionTimerCallback)
        {
            m_FadeStartedCallback = completionTimerCallback;
            m_Vfx.SetAbsoluteTimedDelegate(m_VfxFadeTimeRatio,OnFadeStarted);
        }

        public void OnFadeStarted(ComposedVfx completedVfx)
        {
            if (m_FadeStartedCallback != null)
            {
                m_FadeStartedCallback(completedVfx);
            }
        }

        /// <summary>
        /// The color argument is not applied; only the configured start color is, and only when
        /// m_useCustomStartColor is set.
        /// </summary>
        public void SetColor(Color color)
        {
            if ( m_useCustomStartColor )
            {
                m_Vfx.SetColor(m_startColor);
            }
        }

        public void ActivateVFX()
        {
            // Unsupported devices return before the instance is asked to play.
            if (!IsDeviceSupported())
            {
                return;
            }
            m_Vfx.ActivateVFX();
        }

        public void EndVfx()
        {
            m_Vfx.EndVfx();
        }

        public GameObject GetGameObject()
        {
            return m_Vfx.GetGameObject();
        }
    }
}
