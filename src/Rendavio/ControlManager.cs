/*
 * Dispatches touch input to registered receivers; the owner must call ManualUpdate once each
 * frame. A touch's phase picks the notification. A touch that began over the UI is remembered by
 * finger id until it ends, so receivers without IgnoreUI never see any part of it. Initialize
 * empties the receivers and the remembered touches and unlocks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rendavio
{
    /// <summary>
    /// Reads the touches once per ManualUpdate and passes each one to every registered
    /// IControllable: pressed when it starts, moved or held while it lasts, released when it ends.
    /// While locked, nothing is passed on and the controllables forget their touches.
    /// </summary>
    public class ControlManager : Singleton<ControlManager>
    {
        private const float c_centimetersPerInch = 2.54f;

        private readonly List<IControllable> m_controllables = new List<IControllable>();

        /// <summary>
        /// Touches that started on the UI, by id: not sent to controllables that do not ignore UI.
        /// </summary>
        private readonly HashSet<int> m_touchesOnUI = new HashSet<int>();

        private bool m_lock;

        public bool Lock
        {
            get { return m_lock; }
            set
            {
                // Resets only on the change from unlocked to locked. Setting true while already
                // locked does nothing more, and unlocking does not replay touches skipped
                // meanwhile.
                if (value && !m_lock)
                {
                    ResetAllInputs();
                }

                m_lock = value;
            }
        }

        public void Initialize()
        {
            m_controllables.Clear();
            m_touchesOnUI.Clear();
            m_lock = false;
        }

        public void AddControllable(IControllable controllable)
        {
            // A duplicate add is ignored, so a receiver never gets the same touch twice in one
            // frame.
            if (!m_controllables.Contains(controllable))
            {
                m_controllables.Add(controllable);
            }
        }

        public void RemoveControllable(IControllable controllable)
        {
            m_controllables.Remove(controllable);
        }

        /// <summary>
        /// A distance on screen, in centimetres.
        /// </summary>
        public static Vector2 GetCmPosition(Vector2 pixels)
        {
            // Falls back to 160 dpi when the screen reports 0 or less. Example: 320 pixels at 160
            // dpi is 2 inches, and 2 × 2.54 gives 5.08 cm.
            float dpi = Screen.dpi > 0.0f ? Screen.dpi : 160.0f;
            return pixels / dpi * c_centimetersPerInch;
        }

        public void ManualUpdate()
        {
            if (m_lock)
            {
                return;
            }

            // One unscaled timestamp is shared by every touch of this frame.
            float timeStamp = Time.realtimeSinceStartup;

            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);

                if (touch.phase == TouchPhase.Began)
                {
                    // The UI verdict is made only at Began and kept for the whole touch. A finger
                    // that later slides onto or off the UI keeps its first verdict.
                    if (IsOnUI(touch.fingerId))
                    {
                        m_touchesOnUI.Add(touch.fingerId);
                    }
                    else
                    {
                        // Removing here clears a stale entry when a finger id is reused without
                        // its end having been seen.
                        m_touchesOnUI.Remove(touch.fingerId);
                    }
                }

                bool onUI = m_touchesOnUI.Contains(touch.fingerId);

                // Iterates a copy, so a receiver may add or remove controllables from inside its
                // notification.
                foreach (IControllable controllable in m_controllables.ToArray())
                {
                    if (onUI && !controllable.IgnoreUI)
                    {
                        continue;
                    }

                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            controllable.NotifyInputPressed(touch.fingerId, touch.position, timeStamp);
                            break;
                        case TouchPhase.Moved:
                            controllable.NotifyInputMoved(touch.fingerId, touch.position, timeStamp);
                            break;
                        case TouchPhase.Stationary:
                            controllable.NotifyInputHeld(touch.fingerId, touch.position, timeStamp);
                            break;
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                            controllable.NotifyInputReleased(touch.fingerId, touch.position, timeStamp);
                            break;
                    }
                }

                // The id is dropped only after dispatch, so the release is filtered the same way
                // as the rest of the touch.
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    m_touchesOnUI.Remove(touch.fingerId);
                }
            }
        }

        private static bool IsOnUI(int fingerId)
        {
            EventSystem eventSystem = EventSystem.current;
            return eventSystem != null && eventSystem.IsPointerOverGameObject(fingerId);
        }

        private void ResetAllInputs()
        {
            m_touchesOnUI.Clear();

            foreach (IControllable controllable in m_controllables.ToArray())
            {
                controllable.ResetInputs();
            }
        }
    }
}
