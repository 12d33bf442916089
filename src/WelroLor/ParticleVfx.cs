using UnityEngine;
using Rendavio;
using WelroLor;

namespace WelroLor
{
    /// <summary>
    /// Drives a single child ParticleSystem; EndVfx leaves it to finish on its own.
    /// </summary>
    public class ParticleVfx : MonoBehaviourExtended, VfxComponentBase
    {
        #region Serialized
        public bool ResetOnPlay = true;

        public int LodLevel = 0;
        #endregion Serialized
    
        private ParticleSystem m_particleSystem;

        // Use this for initialization
        public void Start()
        {
            // Found in Start, or on first use when called before Start.
            m_particleSystem = GetComponentInChildren<ParticleSystem>();
        }

        public void SetColor(Color color)
        {
            if (m_particleSystem == null) m_particleSystem = GetComponentInChildren<ParticleSystem>();
            var main = m_particleSystem.main;
            main.startColor = color;
        }

        public void ActivateVFX()
        {
            if(!IsDeviceSupported())
            {
                return;
            }
            if (m_particleSystem == null) m_particleSystem = GetComponentInChildren<ParticleSystem>();
            // With ResetOnPlay, a system that is still playing is wiped and restarted so that old
            // particles do not mix with the new run.
            if (m_particleSystem.isPlaying && ResetOnPlay)
            {
                m_particleSystem.Clear(); // keep the particle system explicitly clean, just to be sure (for charge attacks levels for instance)
                m_particleSystem.Stop();
            }
            m_particleSystem.Play();
        }

        public void EndVfx()
        {
        }

        public bool IsDeviceSupported()
        {
            return LodLevel <= MightyDeviceParams.Instance.VfxLodLevel;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
        {
            // snap right away so that the subsequent update call isn't glitched (light passthrough)
            transform.localPosition = Vector3.zero;
            transform.SetParent(attachmentTransform, false);
        }

        public void Detach()
        {
            transform.SetParent(WelroLorEntitiesManager.Instance.transform, true);
        }
    }
}
