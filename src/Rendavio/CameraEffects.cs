/*
 * Keeps one reusable instance per effect type, keyed by the enum's integer value, plus a list of
 * the effects that are running. StartCameraEffect looks the instance up, appends it to the running
 * list and starts it. UpdateCameraEffects advances every running effect and removes those that
 * report they are finished. Only the shake type is registered, so any other type fails the
 * dictionary lookup.
 */
namespace Rendavio
{
    using System.Collections.Generic;
    using UnityEngine;

    public class CameraEffects
    {
        private CameraManager m_cameraRef;

        /// <summary>
        /// Keyed by (int)CameraEffectType; each effect object is created once here and reused every
        /// time it is started.
        /// </summary>
        private Dictionary<int, BaseCameraEffect> m_effects;

        private List<BaseCameraEffect> m_currentEffects;

        public CameraEffects(CameraManager cameraRef)
        {
            this.m_cameraRef = cameraRef;
            this.m_currentEffects = new List<BaseCameraEffect>();
            this.m_effects = new Dictionary<int, BaseCameraEffect>();
            this.m_effects.Add((int)CameraEffectType.Shake, new ShakeCameraEffect(this.m_cameraRef));
        }

        public bool IsShaking()
        {
            // True while the shake instance is in the running list, that is, from
            // StartCameraEffect until an update reports it finished or the list is cleared.
            return this.m_currentEffects.Contains(this.m_effects[(int)CameraEffectType.Shake]);
        }

        public void StartCameraEffect(CameraEffectType effectType, ICameraEffectData data)
        {
            BaseCameraEffect camEffect = this.m_effects[(int)effectType];
            // List.Add does not check for duplicates, so starting a type that is already running
            // adds it a second time, and it is then advanced twice per update.
            this.m_currentEffects.Add(this.m_effects[(int)effectType]);
            camEffect.Start(data);
        }

        public void StopCameraEffect(BaseCameraEffect effect)
        {
            this.m_currentEffects.Remove(effect);
        }

        public void ClearCameraEffects()
        {
            int nbElements = this.m_currentEffects.Count;

            for (int i = nbElements - 1; i >= 0; --i)
            {
                this.StopCameraEffect(this.m_currentEffects[i]);
            }

            this.m_currentEffects.Clear();
        }

        public void UpdateCameraEffects()
        {
            int nbElements = this.m_currentEffects.Count;

            // Iterates backwards so that removing the current element does not shift the entries
            // that have not been visited yet.
            for (int i = nbElements - 1; i >= 0; --i)
            {
                BaseCameraEffect effect = this.m_currentEffects[i];
                bool finished = effect.ManualUpdate();

                if (finished == true)
                {
                    this.StopCameraEffect(effect);
                }
            }
        }
    }
}
