using System;
using System.Collections.Generic;
using System.Globalization;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Enemy stats by level, from MightyGlobalData's EnemyStats CSV: "Stat,Base,PerLevel" rows, a
	/// stat at level L being Base + PerLevel * (L - 1). Read once, on the first Initialize.
	/// </summary>
	public static class EnemyGenerator
	{
		private static Dictionary<GameStats, float[]> s_statRules = null;

		public static void Initialize()
		{
			if (s_statRules != null)
				return;

			var rules = new Dictionary<GameStats, float[]>();
			foreach (string[] words in CSVParser.ParseCSVFileToStringArray(SingletonMonoBehaviour<MightyGlobalData>.Instance.EnemyStats))
			{
				if (words.Length < 3)
					continue;
				GameStats stat = StatsComponent.GetStatFromName(words[0].Trim());
				rules[stat] = new float[]
				{
					float.Parse(words[1].Trim(), CultureInfo.InvariantCulture),
					float.Parse(words[2].Trim(), CultureInfo.InvariantCulture),
				};
			}
			s_statRules = rules;
		}

		/// <summary>
		/// 0 for a stat the table does not list.
		/// </summary>
		public static float GetStat(GameStats stat, int level)
		{
			Initialize();
			float[] rule;
			if (!s_statRules.TryGetValue(stat, out rule))
				return 0f;
			return rule[0] + rule[1] * (level - 1);
		}
	}
}
