/*
 * A pooled effect that returns itself to its pool once none of the particle systems found under it
 * at Awake is alive; the check runs every frame. With no particle systems, it goes back on its
 * first Update.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public class VFXPoolElement : PoolElement
	{		
		private ParticleSystem[] m_particleSystems;

		void Awake()
		{
			m_particleSystems = GetComponentsInChildren<ParticleSystem>();
		}

		private bool IsPlaying()
		{
			if (m_particleSystems == null) { return false; }

			for (int i = 0; i < m_particleSystems.Length; i++)
			{
				if (m_particleSystems[i].IsAlive())
				{ return true; }
			}

			return false;
		}

		private void Update()
		{
			if (!IsPlaying()) { ReturnToPool(); }
		}
	}
}
