using System;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// The player's level (starting at 1) and the experience gathered towards the next one. The
	/// experience a level needs comes from MightyGlobalData.ExperiencePerLevel (entry level-1);
	/// past the end of the table the player cannot level up any more.
	/// </summary>
	[Serializable]
	public class MightyPlayerExperience
	{
		public const ushort c_firstLevel = 1;

		private ushort	m_currentLevel		= c_firstLevel;
		private uint	m_currentExperience	= 0;

		public ushort CurrentLevel
		{
			get { return m_currentLevel; }
		}

		public uint CurrentExperience
		{
			get { return m_currentExperience; }
		}

		public uint ExperienceToNextLevel
		{
			get { return GetExperienceRequiredToLevelUp(m_currentLevel); }
		}

		public void Reset()
		{
			m_currentLevel		= c_firstLevel;
			m_currentExperience	= 0;
		}

		/// <summary>
		/// uint.MaxValue at the last level of the table (or when the table is not loaded).
		/// </summary>
		public uint GetExperienceRequiredToLevelUp(ushort level)
		{
			uint[] table = null;
			if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
				table = SingletonMonoBehaviour<MightyGlobalData>.Instance.ExperiencePerLevel;

			int index = level - c_firstLevel;
			if (table == null || index < 0 || index >= table.Length || table[index] == 0)
				return uint.MaxValue;
			return table[index];
		}

		/// <summary>
		/// Adds experience and crosses as many levels as it pays for; the rest stays as the current
		/// experience.
		/// </summary>
		public void RewardExperience(uint experience)
		{
			ulong total = (ulong)m_currentExperience + experience;
			uint required = GetExperienceRequiredToLevelUp(m_currentLevel);
			while (total >= required && m_currentLevel < ushort.MaxValue)
			{
				total -= required;
				m_currentLevel++;
				required = GetExperienceRequiredToLevelUp(m_currentLevel);
			}
			m_currentExperience = (uint)Math.Min(total, uint.MaxValue);
		}
	}
}
