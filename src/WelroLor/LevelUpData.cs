/*
 * Holds reward tables keyed by level. A LevelUpData is a list of rewards that are granted
 * together. LevelUpsData is an array of those lists indexed by level, and its GetRewards falls
 * back to an earlier filled slot when the requested one is empty. The serializable classes are
 * list containers; the element-specific one holds currency, game-mode and skill reward lists.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class LevelUpData<T> where T : LevelUpRewardData
	{
		[SerializeField]
		public List<T> Rewards = new List<T>();

		public void GetRewards(int level)
		{
			for (int i = 0, n = this.Rewards.Count; i < n; ++i)
			{
				this.Rewards[i].GetReward(level);
			}
		}
	}

	[Serializable]
	public abstract class LevelUpDataSerializable { }

	public class LevelUpsData<T> where T : LevelUpRewardData
	{
		public LevelUpsData(int levelUpCount)
		{
			this.LevelUps = new LevelUpData<T>[levelUpCount];
		}

		/// <summary>
		/// Because of the fallback in GetRewards, an empty slot repeats the rewards of the nearest
		/// earlier non-null slot.
		/// </summary>
		public void GetAllRewards()
		{
			for (int i = 0; i < this.LevelUps.Length; ++i)
			{
				this.GetRewards(i);
			}
		}

		/// <summary>
		/// Out-of-range levels are clamped, so with 5 slots a request for level 7 grants slot 4. If
		/// the slot is null or empty, the search walks back to the closest earlier non-null slot
		/// and passes that slot's own index as the level. For example, if slots 3 and 4 are null
		/// and slot 2 is set, level 4 grants slot 2 with level 2. The walk checks only for null, so
		/// an empty earlier slot ends it with nothing granted.
		/// </summary>
		public void GetRewards(int level)
		{
			level = Mathf.Clamp(level, 0, LevelUps.Length - 1);

			LevelUpData<T> data = LevelUps[level];
			if (data != null && data.Rewards.Count > 0)
			{
				data.GetRewards(level);
			}
			else
			{
				for (int prevLevel = level - 1; prevLevel >= 0; --prevLevel)
				{
					data = LevelUps[prevLevel];
					if (data != null)
					{
						data.GetRewards(prevLevel);
						break;
					}
				}
			}
		}
		public LevelUpData<T>[] LevelUps;
	}

	[Serializable]
	public abstract class LevelUpsDataSerializable<T> where T : LevelUpDataSerializable
	{
		public LevelUpsDataSerializable()
		{
			this.LevelUps = new List<T>();
		}
		public List<T> LevelUps;
	}

	/*
	 * Mighty Data
	 */

	[Serializable]
	public sealed class MightyLevelUpDataSerializable : LevelUpDataSerializable
	{
		public MightyLevelUpDataSerializable()
		{
			this.CurrencyRewardsData = new List<MightyCurrencyRewardData>();
			this.GameModeRewardsData = new List<WelroLorModeRewardData>();
			this.SkillRewardsData = new List<MightySkillRewardData>();
		}
		public List<MightyCurrencyRewardData> CurrencyRewardsData;
		public List<WelroLorModeRewardData> GameModeRewardsData;
		public List<MightySkillRewardData> SkillRewardsData;
	}
}
