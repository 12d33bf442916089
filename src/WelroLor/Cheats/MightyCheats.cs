/*
 * Each code that has an action is mapped to a validity check and that action, and CreateBundles
 * builds this list once, when the class is first used. The checks test whether the global data
 * with a profile exists, whether the game and entities singletons exist, and whether the cheat
 * data asset loads. Profile cheats change the player's profile. Fight cheats kill the current
 * monsters or give buffs to the human player or to the monsters. The energy switch is a static
 * flag flipped by its cheat and read through SR_IsEnergyCheckDisabled.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor.Cheats
{
	/// <summary>
	/// The debug panel's cheats: CheatCodeBundleList holds one bundle per MightyCheatCode, in the
	/// enum's order. A bundle is valid when what it acts on exists (the profile, the game scene,
	/// the cheat buffs asset); cheats with no action here are never valid. The energy check
	/// switch is read by EnergyManager.
	/// </summary>
	public static class MightyCheats
	{
		/// <summary>
		/// Path under Resources that CheatsData loads from on first use.
		/// </summary>
		public const string c_cheatsDataPath = "Data/Cheats/MightyCheatsData";

		public const uint c_largeSoftCurrency		= 1000000;
		public const uint c_largeHardCurrency		= 10000;
		/// <summary>
		/// Added to every material type and element cell at once.
		/// </summary>
		public const uint c_largeMaterialQuantity	= 100;

		public sealed class CheatCodeBundle
		{
			public readonly MightyCheatCode				Code;
			private readonly Func<bool>					m_isValid;
			private readonly Action						m_activate;

			public CheatCodeBundle(MightyCheatCode code, Func<bool> isValid, Action activate)
			{
				Code			= code;
				m_isValid		= isValid;
				m_activate		= activate;
			}

			public bool IsValid()
			{
				// A bundle with no action is never valid, and its check is then never called.
				// Activate does not test this itself, so callers check IsValid first.
				return m_activate != null && m_isValid();
			}

			public void Activate()
			{
				m_activate();
			}
		}

		/// <summary>
		/// Shared by the whole process; it starts false and each toggle flips it.
		/// </summary>
		private static bool s_isEnergyCheckDisabled = false;

		public static readonly List<CheatCodeBundle> CheatCodeBundleList = CreateBundles();

		public static bool SR_IsEnergyCheckDisabled()
		{
			return s_isEnergyCheckDisabled;
		}

		public static void SR_ToggleEnergyCheck()
		{
			s_isEnergyCheckDisabled = !s_isEnergyCheckDisabled;
		}

		private static List<CheatCodeBundle> CreateBundles()
		{
			var actions = new Dictionary<MightyCheatCode, CheatCodeBundle>();
			// The indexer is used, so adding a code a second time replaces its bundle instead of
			// throwing.
			Action<MightyCheatCode, Func<bool>, Action> add = (code, isValid, activate) =>
				actions[code] = new CheatCodeBundle(code, isValid, activate);

			add(MightyCheatCode.UnlockAllCastleAllQuestAllDifficulty, HasProfile, UnlockAllCastleAllQuestAllDifficulty);
			add(MightyCheatCode.AddAllStuffVisualsToStash, HasProfile, MightyPlayerProfileTools.GenerateAllStuffVisuals);
			add(MightyCheatCode.AddAffixesStuffToStash, HasProfile, AddAffixesStuffToStash);
			// The lambdas read Profile when they run, not when the list is built, so they act on
			// the current profile.
			add(MightyCheatCode.AddLargeQuantityOfSoftCurrency, HasProfile, () => Profile.Resources.AddCurrency(MightyCurrencyType.Soft, c_largeSoftCurrency));
			add(MightyCheatCode.AddLargeQuantityOfHardCurrency, HasProfile, () => Profile.Resources.AddCurrency(MightyCurrencyType.Hard, c_largeHardCurrency));
			add(MightyCheatCode.AddLargeRangeOfMaterials, HasProfile, AddLargeRangeOfMaterials);
			add(MightyCheatCode.ResetFreeChest, HasProfile, () => Profile.GachaProgression.ResetSavedData(GachaType.Free));
			// Always valid, because it touches only the static flag.
			add(MightyCheatCode.EnergyCheckDisable, () => true, SR_ToggleEnergyCheck);

			add(MightyCheatCode.CompleteFloor, IsInGame, () => SingletonMonoBehaviour<MightyBaseGame>.Instance.GoToNextFloor());
			add(MightyCheatCode.CompleteStage, IsInGame, () => SingletonMonoBehaviour<MightyBaseGame>.Instance.LevelComplete(null));
			add(MightyCheatCode.KillFloorEnemies, IsInGame, KillFloorEnemies);
			// The CheatsData test also triggers the lazy load of the asset.
			add(MightyCheatCode.PlayerInvincible, () => IsInGame() && CheatsData != null, () => BuffPlayer(CheatsData.InvincibilityBuffData));
			add(MightyCheatCode.PlayerOneShotAttack, () => IsInGame() && CheatsData != null, () => BuffPlayer(CheatsData.OneShotAttackBuffData));
			add(MightyCheatCode.PlayerMaxCHC, () => IsInGame() && CheatsData != null, () => BuffPlayer(CheatsData.MaxCHCBuffData));
			add(MightyCheatCode.PlayerMaxCHD, () => IsInGame() && CheatsData != null, () => BuffPlayer(CheatsData.MaxCHDBuffData));
			add(MightyCheatCode.EnemiesInvincible, () => IsInGame() && CheatsData != null, () => BuffEnemies(CheatsData.InvincibilityBuffData));

			var list = new List<CheatCodeBundle>();
			// Enum.GetValues yields the codes in ascending value order, which gives the list its
			// order.
			foreach (MightyCheatCode code in Enum.GetValues(typeof(MightyCheatCode)))
			{
				CheatCodeBundle bundle;
				if (!actions.TryGetValue(code, out bundle))
					bundle = new CheatCodeBundle(code, () => false, null);
				list.Add(bundle);
			}
			return list;
		}

		#region Conditions
		private static MightyPlayerProfile Profile
		{
			get { return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile; }
		}

		private static bool HasProfile()
		{
			// IsCreated is tested first so Instance is never read when the singleton does not
			// exist.
			return SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && Profile != null;
		}

		private static bool IsInGame()
		{
			return SingletonMonoBehaviour<MightyBaseGame>.IsCreated() && SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}

		private static MightyCheatsData s_cheatsData = null;

		private static MightyCheatsData CheatsData
		{
			get
			{
				// A failed load leaves null and is retried on the next access.
				if (s_cheatsData == null)
					s_cheatsData = Resources.Load<MightyCheatsData>(c_cheatsDataPath);
				return s_cheatsData;
			}
		}
		#endregion

		#region Profile cheats
		private static void UnlockAllCastleAllQuestAllDifficulty()
		{
			MightyPlayerProfile profile = Profile;
			foreach (CastleData castle in SingletonMonoBehaviour<MightyGlobalData>.Instance.StoryData.CastleList)
			{
				// Only locked castles are unlocked, but every quest index is unlocked at every
				// difficulty from NORMAL up to COUNT, exclusive.
				if (!profile.IsStoryCastleUnlocked(castle.CastleId))
					profile.UnlockStoryCastle(castle);
				for (StoryCastleDifficulty difficulty = StoryCastleDifficulty.NORMAL; difficulty < StoryCastleDifficulty.COUNT; difficulty++)
				{
					for (int quest = 0; quest < castle.Quests.Count; quest++)
						profile.UnlockStoryQuest(castle.CastleId, difficulty, quest);
				}
			}
		}

		/// <summary>
		/// One gear of each type at the best rank and full quality, with an affix when one fits.
		/// </summary>
		private static void AddAffixesStuffToStash()
		{
			var rng = new System.Random();
			GearSystemData gearSystem = GearSystemData.Instance;
			foreach (GearType type in Enum.GetValues(typeof(GearType)))
			{
				// Skips weapons and the Max sentinel, plus any value after it.
				if (type == GearType.WEAPONS || type >= GearType.Max)
					continue;
				var drop = new GearDrop(type, gearSystem.BestRankMax, gearSystem.AffixLevelMax, GearElement.Neutral, DropRarity.Common);
				// One Random serves all the gears generated in the loop.
				Gear gear = GearGenerator.Instance.GenerateNewGear(drop, rng, null);
				// Stats are raised before the scores are recomputed, so the scores match the final
				// stats.
				GearSystemData.UpgradeGearToBestOverallStatsLevel(ref gear);
				gear.UpdateGearScores();
				Profile.Stash.AddStuffToStash(gear);
			}
		}

		private static void AddLargeRangeOfMaterials()
		{
			uint[,] materials = Profile.Resources.Materials;
			// Every material type and element gets c_largeMaterialQuantity, so each cell grows by
			// 100.
			for (int type = 0; type < MightyResourcesPack.MaterialCount; type++)
				for (int element = 0; element < MightyResourcesPack.MaterialElementCount; element++)
					materials[type, element] += c_largeMaterialQuantity;
		}
		#endregion

		#region Fight cheats
		/// <summary>
		/// Builds a new list each call, holding every targetable on the Monster side.
		/// </summary>
		private static List<Targetable> Monsters()
		{
			var monsters = new List<Targetable>();
			MightyTargetManager.AppendTargetableEntities(TargetableSide.Monster, monsters);
			return monsters;
		}

		private static void KillFloorEnemies()
		{
			foreach (Targetable monster in Monsters())
			{
				// Targetables with no GameCharacter are left alive.
				GameCharacter character = monster.GetComponent<GameCharacter>();
				if (character != null)
					character.StartDeath(true);
			}
		}

		/// <summary>
		/// The buff asset's effects for as long as the character lives.
		/// </summary>
		private static BuffData CreateBuff(BuffEffect buff)
		{
			// The buff is named after the asset with a "Cheat_" prefix and uses its effects,
			// visual effects, silence flag and custom type.
			return new BuffData("Cheat_" + buff.name, buff.m_buffEffectsData, 0f, buff.m_buffVfxArray, 0,
				true, BuffDurationType.Infinite, buff.m_isSilent, buff.m_customBuffType);
		}

		private static void BuffPlayer(BuffEffect buff)
		{
			SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer.StartBuff(CreateBuff(buff));
		}

		private static void BuffEnemies(BuffEffect buff)
		{
			foreach (Targetable monster in Monsters())
				monster.Buff(CreateBuff(buff));
		}
		#endregion
	}
}
