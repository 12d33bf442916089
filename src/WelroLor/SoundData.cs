/*
 * Settings for one sound: candidate clips, a delay, an instance cap (3 by default) with a runtime
 * count that is not serialized, and player and source data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public class SoundData : MightyScriptableObject
	{
		public List<AudioClip>	m_Sounds					= null;
		public float			m_SoundDelay				= 0;
		public int  			m_SoundInstanceCountMax		= 3;
		[System.NonSerialized] public int	m_SoundInstanceCountCurrent	= 0;
		public SoundPlayerData	m_SoundPlayerData			= null;
		public SoundSourceData	m_SoundSourceData			= null;
	}
}
