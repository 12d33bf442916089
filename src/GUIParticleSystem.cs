/*
 * Lets a UI effect be driven as one unit. The particle systems below the object are collected once
 * and played or stopped together, while showing and hiding toggle the whole object.
 */
using UnityEngine;

/// <summary>
/// Plays, stops, shows and hides together the particle systems under its object (UI effects).
/// </summary>
public class GUIParticleSystem : MonoBehaviour
{
    private ParticleSystem[] m_particleSystems;

    public ParticleSystem[] ParticleSystems
    {
        get
        {
            if (m_particleSystems == null)
            {
                // Includes inactive children. The array is never refreshed, so systems added later
                // are not controlled.
                m_particleSystems = GetComponentsInChildren<ParticleSystem>(true);
            }

            return m_particleSystems;
        }
    }

    public void PlayParticles()
    {
        foreach (ParticleSystem particleSystem in ParticleSystems)
        {
            particleSystem.Play();
        }
    }

    public void StopParticles()
    {
        foreach (ParticleSystem particleSystem in ParticleSystems)
        {
            particleSystem.Stop();
        }
    }

    public void ShowParticles()
    {
        gameObject.SetActive(true);
    }

    public void HideParticles()
    {
        gameObject.SetActive(false);
    }
}
