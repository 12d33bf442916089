/*
 * Designer asset for one enemy type: its actions, affliction liabilities, flags, AI ranges and
 * cooldowns, audio, death fade and optional boss intro. Stat levels default to 1 for every
 * GameStats value. GenerateStats turns those levels plus a level offset into concrete STR, CHC,
 * CHD, HP and DEF values through EnemyGenerator and sets BLOCK to 0. EnemyBossIntroParameters
 * holds the timing and curve settings for a boss intro.
 */
using UnityEngine;
using System;

namespace WelroLor
{
	public class EnemyData : MightyScriptableObject
	{
	    #region Fields

		public MightyActionData[] m_basicAttacks;
		public MightyActionData[] m_skills;

		public AfflictionLiabilitiesComponent m_AfflictionLiabilities;
		public EnemyFlag[] m_EnemyFlags;

		public EnemyStatsLevelDictionary m_statLevels;

		[Header("Game variables")]
	    public float m_targetPriority = 1.0f;
		[Header("Optional")]
		public float m_reflectionFactor = 0.0f;
		public float m_maxMovementSpeed = 4.0f;
		public float m_hitVFXScale = 1.0f;
		/// <summary>
		/// A normalized curve falling from 1 at time 0 to 0 at time 1, eased at both ends.
		/// </summary>
		public AnimationCurve m_deathFadeAnimCurve = AnimationCurve.EaseInOut(0.0f, 1.0f, 1.0f, 0.0f);
		public float m_deathFadeDuration = 0.75f;

		public bool m_isBoss = false;
		public EnemyBossIntroParameters m_introBossParameters;

		[Header("AI Variables")]
		public float m_minMoveDistance = 2.0f;
		public float m_detectRange = 10.0f;
		public float m_loseTargetRange = 12.0f;
		public float m_attackRange = 3.0f;
		public float m_attackCooldown = 0.0f;
		public float m_skillCooldown = 0.0f;

		[Header("Audio")]
		public SoundData m_SoundDeath;
		public SoundData m_SoundSpawn;
		public SoundData m_SoundAlert;

	    #endregion
	    
	    #region Enemy Stat Generation

	    /// <summary>
	    /// Filling every GameStats value gives each stat that GenerateStats reads an entry at level
	    /// 1.
	    /// </summary>
	    public EnemyData()
	    {
		    m_statLevels = new EnemyStatsLevelDictionary();
		    foreach (GameStats stat in Enum.GetValues(typeof(GameStats)))
		    {
				m_statLevels.Add(stat, 1);
		    }
	    }

		/// <summary>
		/// Uses this asset's levels; the static overload lets callers supply another level table.
		/// </summary>
		public void GenerateStats(int levelOffset, ref StatsComponent statComponent)
		{
			GenerateStats(levelOffset, m_statLevels, ref statComponent);
		}
		public static void GenerateStats(int levelOffset, EnemyStatsLevelDictionary statLevels, ref StatsComponent statComponent)
		{
			EnemyGenerator.Initialize();
			// Each stat's level is shifted by levelOffset; e.g. STR level 1 with offset 4 asks the
			// generator for level 5.
			statComponent.STR = EnemyGenerator.GetStat(GameStats.STR, statLevels[GameStats.STR] + levelOffset);
			statComponent.CHC = EnemyGenerator.GetStat(GameStats.CHC, statLevels[GameStats.CHC] + levelOffset);
			statComponent.CHD = EnemyGenerator.GetStat(GameStats.CHD, statLevels[GameStats.CHD] + levelOffset);
			statComponent.HP = EnemyGenerator.GetStat(GameStats.HP, statLevels[GameStats.HP] + levelOffset);
			statComponent.DEF = EnemyGenerator.GetStat(GameStats.DEF, statLevels[GameStats.DEF] + levelOffset);
			// BLOCK is not driven by level and is always set to 0.
			statComponent.BLOCK = 0.0f;
		}

		#endregion        
	}

    [Serializable]
    public class EnemyBossIntroParameters
    {
        public string BossName;
        public EpicBossIntroAnimation EpicBossIntroAnimation;
        public float IntroDuration;
        public AnimationCurve TimeFactorCurve;
        /// <summary>
        /// Range only limits these to 0 to 1 in the Unity inspector.
        /// </summary>
        [Range(0, 1)]
        public float DisplayNameTimeStamp;
        [Range(0, 1)]
        public float FadeOutTime;

        public EnemyBossIntroParameters(string bossName, EpicBossIntroAnimation epicBossIntroAnimation, float introDuration, AnimationCurve timeFactorCurve, float displayNameTimeStamp, float fadeOutTime)
        {
            BossName = bossName;
            EpicBossIntroAnimation = epicBossIntroAnimation;
            IntroDuration = introDuration;
            TimeFactorCurve = timeFactorCurve;
            DisplayNameTimeStamp = displayNameTimeStamp;
            FadeOutTime = fadeOutTime;
        }

        /// <summary>
        /// Defaults are an empty name, the default animation, a duration of 4, a flat curve holding
        /// 1, the name shown at 0.5 and the fade at 0.9.
        /// </summary>
        public EnemyBossIntroParameters()
            : this(string.Empty, EpicBossIntroAnimation.Default, 4f, AnimationCurve.Linear(0, 1, 1, 1), 0.5f, 0.9f) { }
    }
}
