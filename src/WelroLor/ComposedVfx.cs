/*
 * Drives a group of child particle systems and trail renderers as one visual effect, with
 * callbacks fired at set times and on completion. Awake gathers the children, records the longest
 * duration, whether any system loops, and the starting transform, then deactivates the object.
 * ActivateVFX plays everything and, for timed or non-looping effects, starts the
 * DisableParticleSystems coroutine; for looping untimed effects EndVfx starts it instead. That
 * coroutine is the only place where timed callbacks count down and fire, and once the active
 * systems have died it calls the completion delegate and deactivates the object. Attach places and
 * scales the effect against a bounding box, and ResetTransform restores the recorded local
 * transform.
 */
using System.Collections;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Receives the effect whose run has finished; stored by SetCompletionDelegate.
    /// </summary>
    public delegate void ComposedVfxCompleteFunc(ComposedVfx timedVfx);

    #region Vfx Implementation
    /// <summary>
    /// Effect component whose state is built in Awake; the particle and trail arrays filled there
    /// are used by most other methods.
    /// </summary>
    public class ComposedVfx : MonoBehaviourExtended, VfxComponentBase
    {
        #region Variables

        #region Settings
        /// <summary>
        /// Minimum device VFX level: the effect plays only where this is at most the device's
        /// VfxLodLevel, so a value of 2 is skipped on a level-1 device.
        /// </summary>
        [SerializeField]
        public int LodLevel = 0;

        /// <summary>
        /// Reference size of the effect; a zero size turns off the scaling in Attach.
        /// </summary>
        [SerializeField, Header("Custom bounding box")]
        private Bounds m_Bounds = new Bounds(Vector3.zero, Vector3.zero);

        #endregion Settings

        #region Runtime
        ParticleSystem[] m_ParticleSystems;

        private TrailRenderer[] m_Trails;

        /// <summary>
        /// Number of systems the watcher coroutine scans; 0 until ActivateVFX sets it to the full
        /// array length, so the watcher started from Awake ends at once.
        /// </summary>
        private int m_nbActiveSystems = 0;
        /// <summary>
        /// True if any child system loops, ORed together in Awake.
        /// </summary>
        private bool m_canLoop;

        private ComposedVfxCompleteFunc m_isCompleteFunction;

        /// <summary>
        /// A pending callback and the seconds left before it fires; the watcher coroutine subtracts
        /// elapsed game time from RemainingTime.
        /// </summary>
        private class TimedCallback
        {
            public ComposedVfxTimedFunc Callback;
            public float RemainingTime;
        }

        private List<TimedCallback> m_timedCallbacks = null;

        /// <summary>
        /// Local transform captured in Awake, restored by ResetTransform and used as the base scale
        /// in Attach.
        /// </summary>
        private Vector3 m_BackupLocalPosition = Vector3.zero;
        private Quaternion m_BackupLocalRotation = Quaternion.identity;
        private Vector3 m_BackupLocalScale = Vector3.one;
        #endregion Runtime

        // Time precised to the activation.
        private float m_ActivationTime = 0;

        #endregion Variables

        #region Properties
        public bool CanLoop { get { return m_canLoop; } }

        /// <summary>
        /// Longest main-module duration among the child systems, in seconds; 0 until Awake runs.
        /// </summary>
        public float MaximumDuration { get; private set; }
        #endregion Properties

        public ComposedVfx()
        {
            MaximumDuration = 0f;
        }

        // Use this for initialization
        public void Awake()
        {
            // cleanup wrongly added component (used by animation for instance.)
            var legacyPS = gameObject.GetComponent<ParticleSystem>();
            if (legacyPS != null)
            {
                DestroyImmediate(legacyPS);
            }

            // The root system was destroyed immediately rather than at frame end, so it is not
            // collected here.
            m_ParticleSystems = GetComponentsInChildren<ParticleSystem>();
            m_Trails = GetComponentsInChildren<TrailRenderer>();
            foreach (ParticleSystem particleSystem in m_ParticleSystems)
            {
                var main = particleSystem.main;
                // Playback is started only by ActivateVFX, so systems must not start by themselves
                // when enabled.
                main.playOnAwake = false;

                m_canLoop |= main.loop;
                MaximumDuration = Mathf.Max(MaximumDuration, main.duration);
            }

            m_timedCallbacks = new List<TimedCallback>();

            m_BackupLocalPosition = transform.localPosition;
            m_BackupLocalRotation = transform.localRotation;
            m_BackupLocalScale = transform.localScale;

            // With m_nbActiveSystems still 0, the started coroutine runs to its end synchronously;
            // no completion delegate is set yet, so it just deactivates the object, leaving it
            // idle until ActivateVFX.
            EndVfxForced();
        }

        /// <summary>
        /// Instantiates the prefab under the given transform, keeps the prefab's own local position
        /// and rotation as the offset, and returns its ComposedVfx, which the prefab must carry. A
        /// non-null fct is queued to fire completionTimer seconds into the watcher's countdown.
        /// </summary>
        public static void AttachComposedVFX(GameObject originalPrefab, Transform attachedTransform, ComposedVfxTimedFunc fct, float completionTimer,
            out ComposedVfx resultingVFX)
        {
            var vfx_go = Instantiate(originalPrefab);
            vfx_go.transform.SetParent(attachedTransform);
            vfx_go.transform.localPosition = originalPrefab.transform.localPosition;
            vfx_go.transform.localRotation = originalPrefab.transform.localRotation;

            resultingVFX = vfx_go.GetComponent<ComposedVfx>();
            if (fct != null)
            {
                // timer goes before, to avoid having the complete function called before the timer for that VFX.
                resultingVFX.SetTimedDelegate(completionTimer, fct);
            }
        }

        public static void AttachComposedVFX(GameObject originalPrefab, Transform attachedTransform,
            out ComposedVfx resultingVFX)
        {
            AttachComposedVFX(originalPrefab, attachedTransform, null, 0, out resultingVFX);
        }

        /// <summary>
        /// Returns the effect's PoolElement to its pool; the effect must have that component.
        /// </summary>
        private static void ReturnToPoolCompleteFunction(ComposedVfx vfx)
        {
            var poolElement = vfx.GetComponent<PoolElement>();
            poolElement.ReturnToPool();
        }
        /// <summary>
        /// Shared delegate instance that callers can pass to SetCompletionDelegate to recycle the
        /// effect on completion.
        /// </summary>
        public static ComposedVfxCompleteFunc s_ReturnToPoolCompleteFunc = ReturnToPoolCompleteFunction;

        /// <summary>
        /// Only one completion delegate is kept; a new call replaces the previous one, and ResetVFX
        /// clears it.
        /// </summary>
        public void SetCompletionDelegate(ComposedVfxCompleteFunc fct)
        {
            m_isCompleteFunction = fct;
        }

        /// <summary>
        /// Several callbacks can be queued; each delay counts from the watcher's steps, not from
        /// activation. The callback is invoked without a null check, so timedFunc needs a value.
        /// </summary>
        public void SetTimedDelegate(float timer = 0f, ComposedVfxTimedFunc timedFunc = null)
        {
            var cb = new TimedCallback
            {
                Callback = timedFunc,
                RemainingTime = timer
            };
            m_timedCallbacks.Add(cb);
        }

        /// <summary>
        /// Turns a point on the effect's timeline into a delay from now: with MaximumDuration 4 and
        /// ratio 0.75 the target is 3 s; if the furthest playing system is at 1.2 s the callback
        /// waits 1.8 s, and past 3 s the delay clamps to 0 so it fires on the next watcher step.
        /// </summary>
        public void SetAbsoluteTimedDelegate(float vfxMaximumDurationRatio = 0f, ComposedVfxTimedFunc timedFunc = null)
        {
            var vfxTimer = GetMaximumTimer();
            var vfxMaximumDuration = MaximumDuration * vfxMaximumDurationRatio;
            var effectiveDuration = vfxMaximumDuration - vfxTimer;
            if (effectiveDuration < 0)
            {
                effectiveDuration = 0;
            }
            var cb = new TimedCallback
            {
                Callback = timedFunc,
                RemainingTime = effectiveDuration
            };
            m_timedCallbacks.Add(cb);
        }

        /// <summary>
        /// Drops the completion delegate and all pending timed callbacks and restores the Awake
        /// transform, so a reused instance starts without stale callbacks.
        /// </summary>
        public void ResetVFX()
        {
            m_isCompleteFunction = null;
            m_timedCallbacks.Clear();
            ResetTransform();
        }

        public bool IsTimed()
        {
            return m_timedCallbacks.Count > 0;
        }

        /// <summary>
        /// Counts the effect as running while any particle or trail object is active, whether or
        /// not it still emits; the watcher deactivates dead child systems and StopTrails
        /// deactivates trails.
        /// </summary>
        public bool IsRunning()
        {
            for (int i = 0; i < m_ParticleSystems.Length; ++i)
            {
                if (m_ParticleSystems[i].gameObject.activeSelf)
                {
                    return true;
                }
            }

            for (int i = 0; i < m_Trails.Length; ++i)
            {
                if (m_Trails[i].gameObject.activeSelf)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets only the start color, so particles already emitted keep theirs.
        /// </summary>
        public void SetColor(Color color)
        {
            foreach (ParticleSystem particleSystem in m_ParticleSystems)
            {
                var main = particleSystem.main;
                main.startColor = color;
            }
        }

        /// <summary>
        /// On an unsupported device the completion delegate is still called at once, so owners that
        /// recycle on completion get the effect back without it playing.
        /// </summary>
        public void ActivateVFX()
        {
            if (!IsDeviceSupported())
            {
                if (m_isCompleteFunction != null)
                {
                    m_isCompleteFunction(this);
                }

                return;
            }

            m_nbActiveSystems = m_ParticleSystems.Length;
            m_ActivationTime = TimeManager.GameTimeSinceStartup;

            foreach (ParticleSystem particleSystem in m_ParticleSystems)
            {
                // Child objects deactivated by a previous run's watcher are re-enabled before
                // playing.
                particleSystem.gameObject.SetActive(true);
            }

            gameObject.SetActive(true);

            StartParticleSystems();
            StartTrails();

            // A coroutine cannot start on an inactive object; if a parent is inactive, no watcher
            // is started here.
            if (gameObject.activeInHierarchy)
            {
                // watch until the completion
                if ( IsTimed() == true
                    || CanLoop == false)
                {
                    // Timed or non-looping effects are watched from the start; a looping untimed
                    // one waits for EndVfx, which tests exactly the opposite condition, so one of
                    // the two starts the watcher.
                    StartCoroutine(DisableParticleSystems());
                }
            }
        }

        /// <summary>
        /// Stops emission and deactivates trails, then always starts a watcher so the completion
        /// delegate fires once the remaining particles die.
        /// </summary>
        public void EndVfxForced()
        {
            StopParticleSystems();
            StopTrails();
            StartCoroutine(DisableParticleSystems());
        }

        /// <summary>
        /// Stops emitting while letting live particles finish, and deactivates trails.
        /// </summary>
        public void EndVfx()
        {
            StopParticleSystems_Soft();
            StopTrails();
            //if we don't wait until the VFX is done, the completion callback is sent immediately and the VFX position is reset too.
            if (gameObject.activeInHierarchy
                && IsTimed() == false
                && CanLoop == true)
            {
                StartCoroutine(DisableParticleSystems());
            }
        }

        /// <summary>
        /// Watcher coroutine: counts down systems that are active and no longer alive, deactivating
        /// child system objects, and drives the timed callbacks; it ends by calling the completion
        /// delegate and deactivating the root.
        /// </summary>
        IEnumerator DisableParticleSystems()
        {
            var timeStart = TimeManager.GameTimeSinceStartup;
            int nbSystemsAlive = m_nbActiveSystems;
            while (nbSystemsAlive > 0)
            {
                // The inner loop yields after each index, so one system is tested per frame; with
                // 3 systems a full pass takes 3 frames.
                for (int i = 0; i < m_nbActiveSystems; ++i)
                {
                    if (m_ParticleSystems[i].gameObject.activeInHierarchy && !m_ParticleSystems[i].IsAlive())
                    {
                        // dont disable the object just yet, as the timers
                        // might still need to potentially work
                        if(m_ParticleSystems[i].gameObject != this.gameObject)
                        {
                            // A deactivated child fails the active test on later passes, so it is
                            // not counted again.
                            m_ParticleSystems[i].gameObject.SetActive(false);
                        }
                        --nbSystemsAlive;
                    }

                    // delta is the game time since the previous step, so each callback loses
                    // exactly the time that passed between frames.
                    var delta = TimeManager.GameTimeSinceStartup - timeStart;
                    timeStart = TimeManager.GameTimeSinceStartup;

                    var timedCallbackCount = m_timedCallbacks.Count;
                    // Walking backwards keeps RemoveAt from shifting entries still to be visited.
                    for (int callbackIndex = timedCallbackCount - 1; callbackIndex >= 0; --callbackIndex)
                    {
                        TimedCallback timedCallback = m_timedCallbacks[callbackIndex];
                        timedCallback.RemainingTime -= delta;

                        // A callback fires on the first step where its remaining time is at most
                        // zero per FloatLessOrEquals, then is removed so it fires only once.
                        if (ExtendedMath.FloatLessOrEquals(timedCallback.RemainingTime, 0f))
                        {
                            timedCallback.Callback(this);
                            m_timedCallbacks.RemoveAt(callbackIndex);
                        }
                    }

                    yield return null;
                }
            }

            // Completion runs before deactivation, so the delegate still sees an active object.
            if (m_isCompleteFunction != null)
            {
                m_isCompleteFunction(this);
            }
            gameObject.SetActive(false); // disable our object at the very end now that the timers are done
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public bool IsDeviceSupported()
        {
            return LodLevel <= MightyDeviceParams.Instance.VfxLodLevel;
        }

        /// <summary>
        /// Parents the effect and places it relative to a world-space box: the box center and
        /// extents are converted into the parent's local space, and attachmentOffsetFactor picks a
        /// point across the box, e.g. (0,1,0) gives center plus the local half-height.
        /// </summary>
        public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
        {
            var localLocatorCenter = attachmentTransform.InverseTransformPoint(attachmentWorldBounds.center);
            // Adding the parent's position before InverseTransformPoint turns the extents into a
            // local-space vector instead of a point.
            var localLocatorExt = attachmentTransform.InverseTransformPoint(attachmentWorldBounds.extents + attachmentTransform.position);
            var localLocatorVFXPos = localLocatorCenter + Vector3.Scale(attachmentOffsetFactor, localLocatorExt);

            // worldPositionStays is false, so the local values set next are used as given.
            transform.SetParent(attachmentTransform, false);
            transform.localPosition = localLocatorVFXPos;

            // scale according to locator size
            if (m_Bounds.size != Vector3.zero)
            {
                // Scales the custom bounds to the box height: box half-height 2, custom
                // half-height 1 and parent lossy Y scale 0.5 give 2 / (1 × 0.5) = 4 times the
                // Awake scale.
                transform.localScale = attachmentWorldBounds.extents.y / (m_Bounds.extents.y * attachmentTransform.lossyScale.y) * m_BackupLocalScale;
            }
            else
            {
                transform.localScale = m_BackupLocalScale;
            }
        }

        public void Detach()
        {
            // Moves the effect under the entities manager, keeping its world pose as SetParent
            // does by default.
            transform.SetParent(WelroLorEntitiesManager.Instance.transform);
        }

        public void ResetTransform()
        {
            transform.localPosition = m_BackupLocalPosition;
            transform.localRotation = m_BackupLocalRotation;
            transform.localScale = m_BackupLocalScale;
        }

        void StartParticleSystems()
        {
            for (int i = 0; i < m_ParticleSystems.Length; ++i)
            {
                StartParticleSystem(i);
            }
        }

        void StopParticleSystems()
        {
            for (int i = 0; i < m_ParticleSystems.Length; ++i)
            {
                StopParticleSystem(i);
            }
        }
        void StopParticleSystems_Soft()
        {
            for (int i = 0; i < m_ParticleSystems.Length; ++i)
            {
                StopParticleSystem_Soft(i);
            }
        }

        void StartParticleSystem(int particleSystemIndex)
        {
            m_ParticleSystems[particleSystemIndex].Play();
        }

        void StopParticleSystem(int particleSystemIndex)
        {
            m_ParticleSystems[particleSystemIndex].Stop();
        }

        void StopParticleSystem_Soft(int particleSystemIndex)
        {
            m_ParticleSystems[particleSystemIndex].Stop(false, ParticleSystemStopBehavior.StopEmitting);

        }

        /// <summary>
        /// Playback time of the furthest-along playing system, or 0 when none plays;
        /// SetAbsoluteTimedDelegate subtracts it to get a delay.
        /// </summary>
        public float GetMaximumTimer()
        {
            float maxTimer = 0.0f;

            foreach(var partSys in m_ParticleSystems)
            {
                if (partSys.isPlaying)
                {
                    maxTimer = Mathf.Max(maxTimer, partSys.time);
                }
            }

            return maxTimer;
        }

        /// <summary>
        /// Trails are switched by activating their objects, not by a play call.
        /// </summary>
        public void StartTrails()
        {
            for (int i = 0; i < m_Trails.Length; ++i)
            {
                StartTrail(i);
            }
        }

        public void StopTrails()
        {
            for (int i = 0; i < m_Trails.Length; ++i)
            {
                StopTrail(i);
            }
        }

        public void StartTrail(int trailIndex)
        {
            // Skips trails destroyed since Awake collected them.
            if (m_Trails[trailIndex] == null)
            {
                return;
            }

            m_Trails[trailIndex].gameObject.SetActive(true);
        }

        public void StopTrail(int trailIndex)
        {
            if (m_Trails[trailIndex] == null)
            {
                return;
            }

            m_Trails[trailIndex].gameObject.SetActive(false);
        }

        #region EditorDebug
        /// <summary>
        /// Draws the custom bounds in yellow when selected, as a guide for sizing m_Bounds.
        /// </summary>
        [ExecuteInEditMode]
        public void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(transform.position + m_Bounds.center, m_Bounds.size);
        }
        #endregion EditorDebug
    }
    #endregion Vfx Implementation
}
