/*
 * Abstract base for timed camera effects. Subclasses take start data in Start, advance once per
 * ManualUpdate call (returning true when finished) and reset in Stop, sharing the camera manager
 * reference and a time value.
 */
namespace Rendavio
{
    using UnityEngine;

    public abstract class BaseCameraEffect
    {
        protected float m_currentTime;

        protected CameraManager m_cameraRef;

        public BaseCameraEffect(CameraManager cameraRef)
        {
            this.m_cameraRef = cameraRef;
            this.m_currentTime = 0.0f;
        }

        public abstract void Start(ICameraEffectData data);

        public abstract bool ManualUpdate();

        public abstract void Stop();
    }
}
