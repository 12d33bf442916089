using System;
using System.Collections.Generic;
using System.Globalization;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Creates gear from drops and scores it. Built on first use from the CSV tables held by
	/// MightyGlobalData:
	///  - GearVariables: "Name,Value" rows; CHC (the player's base critical chance) and CHD.
	///  - GearStats: "Slot,Stat,Base,PerLevel,Side" rows; a stat of a slot's gear is
	///    Base + PerLevel * (statsLevel - 1), scaled by 2*alignment when Side is Aligned, by
	///    2*(1-alignment) when Opposed, unscaled when None.
	///  - PlayerWeaponsData: "GearType,AttacksPerSecond" rows (gear types not listed attack once
	///    a second).
	/// </summary>
	public class GearGenerator : Singleton<GearGenerator>
	{
		private enum AlignmentSide
		{
			None,
			Aligned,
			Opposed,
		}

		private struct StatRule
		{
			public GameStats		Stat;
			public float			Base;
			public float			PerLevel;
			public AlignmentSide	Side;
		}

		private float m_chc = 0f;
		private float m_chd = 0f;

		private readonly Dictionary<GearSlot, List<StatRule>> m_statRules = new Dictionary<GearSlot, List<StatRule>>();
		private readonly Dictionary<GearType, float> m_attacksPerSecond = new Dictionary<GearType, float>();

		public GearGenerator()
		{
			MightyGlobalData globalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;
			LoadVariables(globalData.GearVariables);
			LoadStats(globalData.GearStats);
			LoadWeapons(globalData.PlayerWeaponsData);
		}

		#region Loading
		private static float ParseFloat(string text)
		{
			return float.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		private void LoadVariables(TextAsset csv)
		{
			foreach (string[] words in CSVParser.ParseCSVFileToStringArray(csv))
			{
				if (words.Length < 2)
					continue;
				switch (words[0].Trim())
				{
				case "CHC": m_chc = ParseFloat(words[1]); break;
				case "CHD": m_chd = ParseFloat(words[1]); break;
				}
			}
		}

		private void LoadStats(TextAsset csv)
		{
			foreach (string[] words in CSVParser.ParseCSVFileToStringArray(csv))
			{
				if (words.Length < 5)
					continue;
				GearSlot slot = (GearSlot)Enum.Parse(typeof(GearSlot), words[0].Trim());
				StatRule rule;
				rule.Stat		= StatsComponent.GetStatFromName(words[1].Trim());
				rule.Base		= ParseFloat(words[2]);
				rule.PerLevel	= ParseFloat(words[3]);
				rule.Side		= (AlignmentSide)Enum.Parse(typeof(AlignmentSide), words[4].Trim());

				List<StatRule> rules;
				if (!m_statRules.TryGetValue(slot, out rules))
				{
					rules = new List<StatRule>();
					m_statRules.Add(slot, rules);
				}
				rules.Add(rule);
			}
		}

		private void LoadWeapons(TextAsset csv)
		{
			foreach (string[] words in CSVParser.ParseCSVFileToStringArray(csv))
			{
				if (words.Length < 2)
					continue;
				GearType type = (GearType)Enum.Parse(typeof(GearType), words[0].Trim());
				m_attacksPerSecond[type] = ParseFloat(words[1]);
			}
		}
		#endregion

		#region Generation
		/// <summary>
		/// A new gear for a drop: a visual matching the drop (and the reward source, if any), a
		/// random alignment, an affix matching the drop when it has quality, then the reward
		/// source's post-generation process.
		/// </summary>
		public Gear GenerateNewGear(GearDrop drop, System.Random rng, RewardSource rewardSource)
		{
			List<string> visuals = GetStuffVisualGUIDsInRange(drop.GearType, drop.RankLevelMax, drop.AffixLevelMax, drop.Element, rewardSource);
			if (visuals == null || visuals.Count == 0)
				throw new Exception("No stuff visual for " + drop.ToString());

			string visualGuid = visuals[rng.Next(visuals.Count)];
			float alignment = (float)rng.NextDouble();

			Gear gear = CreateGear(alignment, drop.RankLevelMax, drop.AffixLevelMax, drop.GearType, visualGuid, drop.Element);

			if (gear.AffixLevelMax > 0)
			{
				List<string> affixes = GetAffixGUIDs(drop);
				if (affixes.Count > 0)
					gear.AffixGUID = affixes[rng.Next(affixes.Count)];
			}

			if (rewardSource != null && rewardSource.m_postGearGenerationProcessParameters != null)
				rewardSource.m_postGearGenerationProcessParameters.Apply(ref gear);

			gear.UpdateGearScores();
			return gear;
		}

		/// <summary>
		/// A gear with the given visual at its first rank, not upgraded and with no quality yet.
		/// </summary>
		public static Gear GenerateNewGear(float alignment, byte rankLevelMax, int affixLevelMax, GearType gearType, string visualGuid, GearElement element)
		{
			Gear gear = CreateGear(alignment, rankLevelMax, (byte)affixLevelMax, gearType, visualGuid, element);
			gear.UpdateGearScores();
			return gear;
		}

		private static Gear CreateGear(float alignment, byte rankLevelMax, byte affixLevelMax, GearType gearType, string visualGuid, GearElement element)
		{
			Gear gear = new Gear();
			gear.VisualGUID		= visualGuid;
			gear.Element		= element;
			gear.EquipmentType	= gearType;
			gear.Alignment		= Mathf.Clamp01(alignment);
			gear.RankLevelMax	= rankLevelMax;
			gear.RankLevel		= 1;
			gear.UpgradeLevel	= 0;
			gear.AffixLevelMax	= affixLevelMax;
			gear.AffixLevel		= 0;
			return gear;
		}

		/// <summary>
		/// The visuals of a gear type whose rank and quality ranges, element and reward sources
		/// match; null when the stuff database has no entry for the type.
		/// </summary>
		public List<string> GetStuffVisualGUIDsInRange(GearType gearType, byte rankLevelMax, byte affixLevelMax, GearElement element, RewardSource rewardSource = null)
		{
			MightyStuffDataDictionary stuffs = MightyDatabase<GearType, StuffVisual, MightyStuffDataDictionary>.GetAsset(gearType, MightyStuffDatabase.c_objectResourcePath);
			if (stuffs == null)
				return null;

			List<string> result = new List<string>();
			foreach (KeyValuePair<string, MightyStuffData> entry in stuffs)
			{
				if (entry.Value.Matches(rankLevelMax, affixLevelMax, element, rewardSource))
					result.Add(entry.Key);
			}
			result.Sort(StringComparer.Ordinal);
			return result;
		}

		private static List<string> GetAffixGUIDs(IAffixMatchComparable drop)
		{
			List<string> result = new List<string>();
			MightyAffixDataDictionary affixes = MightyDatabase<int, AffixDefinition, MightyAffixDataDictionary>.GetAsset(0, MightyAffixDatabase.c_objectResourcePath);
			if (affixes == null)
				return result;

			foreach (KeyValuePair<string, MightyAffixData> entry in affixes)
			{
				if (entry.Value.Matches(drop))
					result.Add(entry.Key);
			}
			result.Sort(StringComparer.Ordinal);
			return result;
		}
		#endregion

		#region Scoring
		public void GetItemInfo(Gear gear, out float metascore, out StatsComponent stats)
		{
			GetItemInfo(gear.StatsLevel, gear.EquipmentType, gear.Alignment, out metascore, out stats);
		}

		/// <summary>
		/// The stats a gear type gives at a stats level and alignment; the metascore is their sum.
		/// </summary>
		public void GetItemInfo(int statsLevel, GearType gearType, float alignment, out float metascore, out StatsComponent stats)
		{
			stats = new StatsComponent();
			List<StatRule> rules;
			if (m_statRules.TryGetValue(GearSystemData.GetSlotFromGearType(gearType), out rules))
			{
				foreach (StatRule rule in rules)
				{
					float value = rule.Base + rule.PerLevel * (statsLevel - 1);
					if (rule.Side == AlignmentSide.Aligned)
						value *= 2f * alignment;
					else if (rule.Side == AlignmentSide.Opposed)
						value *= 2f * (1f - alignment);
					stats.SetStatFromType(rule.Stat, stats.GetStat(rule.Stat) + value);
				}
			}
			metascore = stats.Sum();
		}

		/// <summary>
		/// The player's base critical hit chance.
		/// </summary>
		public static float GetCHC()
		{
			return Instance.m_chc;
		}

		private float GetAttacksPerSecond(GearType gearType)
		{
			float attacks;
			return m_attacksPerSecond.TryGetValue(gearType, out attacks) ? attacks : 1f;
		}

		/// <summary>
		/// Damage per second of the stats used with a gear type: the expected hit (base critical
		/// chance and damage added when the stats have none) times the type's attack rate.
		/// </summary>
		public static float ComputeDPS(StatsComponent stats, GearType gearType)
		{
			GearGenerator generator = Instance;
			StatsComponent withCritical = new StatsComponent(stats);
			withCritical.CHC += generator.m_chc;
			if (withCritical.CHD == 0f)
				withCritical.CHD = generator.m_chd;
			return withCritical.ComputeDPS() * generator.GetAttacksPerSecond(gearType);
		}

		/// <summary>
		/// DPS of a gear type's stats; when no stats are given, those of the type at the stats
		/// level with an even alignment.
		/// </summary>
		public static float ComputeGearDPS(GearType gearType, int statsLevel, StatsComponent stats)
		{
			if (stats == null)
			{
				float metascore;
				Instance.GetItemInfo(statsLevel, gearType, GearSystemData.DefaultAlignment, out metascore, out stats);
			}
			return ComputeDPS(stats, gearType);
		}

		/// <summary>
		/// DPS of a one-hand sword of even alignment at a stats level: the reference for weapons.
		/// </summary>
		public float ComputeWeaponDPS(int statsLevel)
		{
			return ComputeGearDPS(GearType.OneHandSword, statsLevel, null);
		}
		#endregion
	}
}
