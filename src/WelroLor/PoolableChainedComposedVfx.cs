/*
 * Plays a list of pooled composed effects one after another as a single effect. Initialize builds
 * one wrapper per entry, each holding its own PoolableComposedVfx and its index, so callbacks
 * raised by an entry come back to the chain tagged with their position. Attach takes every entry's
 * pool instance and, for non-looping entries, registers a fade callback; when an entry reaches its
 * fade point OnFadeStarted activates the next one. Looping entries get their fade callback only
 * when EndVfx is called. Only the last entry's completion raises the chain's own completion
 * callback.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public delegate void PoolableChainedComposedVfxCompleteFunc(PoolableChainedComposedVfx timedVfx);
    public delegate void PoolableChainedComposedVfxTimerFunc(PoolableChainedComposedVfx timedVfx);
    // simplification of a composed VFX, allowing a seamless chain (new VFX entities activated as soon as the old complete)
    [Serializable]
    public sealed class PoolableChainedComposedVfx : VfxComponentBase
    {
        #region Variables

        #region Settings
        /// <summary>
        /// Per-entry settings edited in the inspector; Initialize copies this list reference from a
        /// template.
        /// </summary>
        [SerializeField]
        private List<PoolableComposedVfx> m_ChainedVfxData = new List<PoolableComposedVfx>();
        #endregion Settings

        #region Runtime
        /// <summary>
        /// Runtime wrappers built by Initialize, in the same order as m_ChainedVfxData.
        /// </summary>
        private List<PoolableComposedVfxWrapper> m_ChainedVfx;
        /// <summary>
        /// Index of the entry currently playing; reset to 0 by ActivateVFX and advanced by
        /// OnFadeStarted.
        /// </summary>
        private int m_ChainedVfxIndex;
        private PoolableChainedComposedVfxCompleteFunc m_CompletionCallback;
        private ComposedVfxTimedFunc m_CompletionTimerCallback;
        
        #endregion Runtime
        #endregion Variables

        /// <summary>
        /// Must run before the other runtime methods, which use m_ChainedVfx. The settings list is
        /// shared with the template by reference, while each entry gets a new PoolableComposedVfx
        /// with copied settings.
        /// </summary>
        public void Initialize(PoolableChainedComposedVfx poolableChainedComposedVfx)
        {
            m_ChainedVfxData = poolableChainedComposedVfx.m_ChainedVfxData;
            var nbVfx = m_ChainedVfxData.Count;
            m_ChainedVfx = new List<PoolableComposedVfxWrapper>(nbVfx);
            for (int i = 0; i < nbVfx; ++i)
            {
                var vfxDataWrapper = new PoolableComposedVfxWrapper();
                vfxDataWrapper.ChainedVfxRef = this;
                vfxDataWrapper.Index = i;
                vfxDataWrapper.Vfx = new PoolableComposedVfx();
                vfxDataWrapper.Vfx.Initialize(m_ChainedVfxData[i]);

                m_ChainedVfx.Add(vfxDataWrapper);
            }
        }

        /// <summary>
        /// False for an empty chain or when any entry has no pool prefab.
        /// </summary>
        public bool HasMandatoryData()
        {
            var nbVfxData = m_ChainedVfx.Count;
            if (nbVfxData == 0)
            {
                return false;
            }

            for (int i = 0; i < nbVfxData; ++i)
            {
                if (!m_ChainedVfx[i].Vfx.HasMandatoryData())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only the current entry is checked; the bounds tests cover an empty list or an index past
        /// the end.
        /// </summary>
        public bool IsRunning()
        {
            var nbVfxEntities = m_ChainedVfx.Count;
            return nbVfxEntities > 0 
                && nbVfxEntities > m_ChainedVfxIndex 
                && m_ChainedVfx[m_ChainedVfxIndex].Vfx.IsRunning();
        }

        /// <summary>
        /// Each entry's Attach borrows its pooled instance the first time, so this must come before
        /// activation.
        /// </summary>
        public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
        {
            var nbVfxWrappers = m_ChainedVfx.Count;
            for (var i = 0; i < nbVfxWrappers; ++i)
            {
                var vfxWrapper = m_ChainedVfx[i];
                // Attach
                vfxWrapper.Vfx.Attach(attachmentTransform, attachmentWorldBounds, attachmentOffsetFactor);
                vfxWrapper.Vfx.SetCompletionCallback(vfxWrapper.OnCompleted);

                // if the vfx is not looping on its own, chain the callback.
                if (!vfxWrapper.Vfx.CanLoop())
                {
                    // Non-looping entries hand over to the next at their fade point; looping
                    // entries keep playing until EndVfx registers theirs.
                    vfxWrapper.Vfx.SetFadeCallback(vfxWrapper.OnFadeStarted);
                }
            }
        }

        public void Detach()
        {
            var nbVfxWrappers = m_ChainedVfx.Count;
            for (var i = 0; i < nbVfxWrappers; ++i)
            {
                var vfxWrapper = m_ChainedVfx[i];
                // Entries that never got an instance are skipped, since there is nothing to move.
                if (vfxWrapper.Vfx.CanBeDetached())
                {
                    // Detach
                    vfxWrapper.Vfx.Detach();
                }
            }
        }

        /// <summary>
        /// Device support is checked by each entry when it is activated instead.
        /// </summary>
        public bool IsDeviceSupported()
        {
            return true;
        }

        // CreatePools any missing pool.
        public void CreatePools(PoolEmptyStrategy poolEmptyStrategy = PoolEmptyStrategy.Extend_Double, int poolSize = 10)
        {
            // Reads the template data, not the wrappers, so it works before Initialize; the
            // defaults are the Extend_Double strategy and a size of 10.
            var nbVfxEntities = m_ChainedVfxData.Count;
            for (var i = 0; i < nbVfxEntities; ++i)
            {
                var vfxPoolElement = m_ChainedVfxData[i].VfxPoolElementPrefab;
                WelroLorPoolManager._CreatePoolIfNeeded(vfxPoolElement, null, poolEmptyStrategy, poolSize);
            }
        }

        /// <summary>
        /// With 3 entries, the fade of entry 0 activates entry 1 and the fade of entry 2 does
        /// nothing, so the last entry plays out alone.
        /// </summary>
        public void OnFadeStarted(int completedVfxIndex, ComposedVfx completedVfx)
        {
            var nbVfxEntities = m_ChainedVfx.Count;
            if (nbVfxEntities == completedVfxIndex + 1)
            {
                return;
            }

            m_ChainedVfxIndex = ++completedVfxIndex;
            m_ChainedVfx[m_ChainedVfxIndex].Vfx.ActivateVFX();
        }

        public void SetCompletionCallback(PoolableChainedComposedVfxCompleteFunc completionCallback)
        {
            m_CompletionCallback = completionCallback;
        }

        /// <summary>
        /// Completions of earlier entries are ignored here; each entry still returns its own
        /// instance to the pool.
        /// </summary>
        public void OnCompleted(int completedVfxIndex, ComposedVfx completedVfx)
        {
            // if we are the last callback in the chained vfx entities, call our completion
            var nbVfxEntities = m_ChainedVfx.Count;
            if (nbVfxEntities == completedVfxIndex + 1
              && m_CompletionCallback != null)
            {
                m_CompletionCallback(this);
            }
        }

        public void SetCompletionTimer(float completionTimer, ComposedVfxCompleteFunc completionTimerCallback)
        {
        }

        public void OnTimerCompleted(int completedVfxIndex, ComposedVfx completedVfx)
        {
        }

        public void SetColor(Color color)
        {
            foreach (var poolableComposedVfx in m_ChainedVfx)
            {
                poolableComposedVfx.Vfx.SetColor(color);
            }
        }

        public void ActivateVFX()
        {
            m_ChainedVfxIndex = 0;
            // activate the first VFX, it will chained to the second one when the timer will arrive etc.
            m_ChainedVfx[m_ChainedVfxIndex].Vfx.ActivateVFX();
        }

        /// <summary>
        /// For looping entries not yet playing, GetMaximumTimer is 0, so their fade delay is the
        /// whole fade point of their timeline.
        /// </summary>
        public void EndVfx()
        {
            // stop the current Vfx.
            m_ChainedVfx[m_ChainedVfxIndex].Vfx.EndVfx();
            
            // and chain the looping vfx as soon as their timer is elapsed.
            for (int i = m_ChainedVfx.Count, j = m_ChainedVfxIndex; j< i; ++j)
            {
                var cur = m_ChainedVfx[j];
                if (cur.Vfx.CanLoop())
                {
                    cur.Vfx.SetFadeCallback(cur.OnFadeStarted);
                }
            }
        }

        /// <summary>
        /// Returns the current entry's object, so the result changes as the chain advances.
        /// </summary>
        public GameObject GetGameObject()
        {
            return m_ChainedVfx[m_ChainedVfxIndex].Vfx.GetGameObject();
        }

        /// <summary>
        /// Binds an entry's index to the chain so the single-argument callbacks of
        /// PoolableComposedVfx can report which entry fired.
        /// </summary>
        private class PoolableComposedVfxWrapper
        { 
            public PoolableChainedComposedVfx ChainedVfxRef;
            public int Index;
            public PoolableComposedVfx Vfx;

            public void OnCompleted(ComposedVfx completedVfx)
            {
                ChainedVfxRef.OnCompleted(Index, completedVfx);
            }

            public void OnTimerCompleted(ComposedVfx timedVfx)
            {
                ChainedVfxRef.OnTimerCompleted(Index, timedVfx);
            }
            public void OnFadeStarted(ComposedVfx timedVfx)
            {
                ChainedVfxRef.OnFadeStarted(Index, timedVfx);
            }
        }
    }
}
