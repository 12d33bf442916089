/*
 * Gathers the contracts and callback types that connect characters, AI, animation, commands,
 * actions, shields, spawning, drops and UI. Three interfaces split character access into AI
 * queries, commands and animation notifications. The delegates carry hit, heal, shield, spawn,
 * alteration, progress and pickup events between components. Start and stop pairs share the same
 * data and ushort source id parameters.
 */
using SimpleJSON;
using Rendavio.Online;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// AI-side view of a character: its command receiver, current target and own Targetable, plus
	/// checks for alive, acting, charging and preparing a skill.
	/// </summary>
	public interface ICharacterAIAccessor
	{
		CommandsReceiver GetCommandsReceiver();

		Targetable GetTarget();

		Targetable GetTargetable();

		bool IsAlive();

		bool IsActing();

		bool IsCharging();

		bool IsPreparingSkill();
	}

	public interface ICharacterAnimatorCallbacks
	{
		void ActionUpdateFunction(float normalizedTime);

		void ActionCompleteFunction();

		void AnimLengthFunction(float animDuration);

		void DeathCompleteFunction();

		void ReviveCompleteFunction();

        void SpawnCompleteFunction();
	}

	public interface ICharacterCommandsCallbacks
	{
		/// <summary>
		/// StartAction, StartSkill, StartRoll and StartRevive take ActionParams by ref, so an
		/// implementation may assign to the caller's variable, and the caller sees that change
		/// after the call.
		/// </summary>
		bool StartAction(ref ActionParams actionParams);

		bool StartSkill(ref ActionParams actionParams);

		bool StartRoll(ref ActionParams actionParams, Vector3 worldDirection);

		void StartRevive(ref ActionParams actionParams);

        void StartDeath(bool playDeathAnimation);

		/// <summary>
		/// The prepare calls take a precharge duration, a loop duration, whether a precharge
		/// animation exists, and damageNeededToCancel; StartPrepareTeleport also takes a
		/// teleportPosition.
		/// </summary>
		bool StartPrepareAction(PrepareActionType actionType, int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation, float damageNeededToCancel);

		bool StartPrepareTeleport(int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation, float damageNeededToCancel, Vector3 teleportPosition);

		bool StartCharge(int skillIndex, float loopDuration, float speedMultiplier);

		void SetTarget(Targetable target);

		bool MoveAction(Vector3 direction, float speed);

		void StopMovement();

		void TurnToTarget(Targetable target);

		bool TurnAction(Vector3 direction);

		void AbortAction();

		void PlayComposedVfx(GameObject prefab, string boneName, float customDuration);
	}

	public interface ICharacterConsumableEventData
	{
		bool HasVisual(GameCharacter character);

		void StartVisual(GameCharacter character);

		void StopVisual(GameCharacter character);
	}

	/// <summary>
	/// Extends consumable event data with ModifyAction, which receives a MightyAction.
	/// </summary>
	public interface ICharacterConsumableEventData_MightyActionModifier : ICharacterConsumableEventData
	{
		void ModifyAction(MightyAction action);
	}

	public interface IMightyActionSource
	{
		Transform GetTransform();

		Transform GetMainHandTransform();

		Targetable GetTargetable();

		/// <summary>
		/// Maps a TargetTypes value to a TargetableSide for this source.
		/// </summary>
		TargetableSide GetTargetSideFromTargetType(TargetTypes targetType);

		TargetableSide GetCharacterSide();

		TargetableSide GetCharacterAttackingSide();

		StatsComponent GetCurrentStats();

		AudioComponent GetAudioComponent();

		ushort GetCharacterId();
	}

	public delegate AudioComponent GetAudioComponentDelegate();

	public delegate void GetCurrencyReward(int level, MightyCurrencyType currencyType, uint currencyQuantity);

	public delegate void GetGameModeReward(int level, GameModeId gameModeId);

	public delegate void GetSkillReward(int level, SkillData skillData);

	public delegate float GetScaleDelegate();

	public delegate string GetFamilyIdDelegate();

	public delegate float GetHitTimeStampDelegate();

	public delegate void SignalFunction();

	public delegate void StateCompleteFunction();

	public delegate void StatePrecentageNotifier();

	public delegate void NormTimeUpdateDelegate(float normalizedTime);

	public delegate void GoToNextMenuDelegate();

	public delegate bool IsTargetableDelegate();

	public delegate bool RefreshTargetDelegate(Targetable targetable);

	public delegate void UnregisterTargetableDelegate(Targetable targetable);

	/// <summary>
	/// HitDelegate takes an ActionEffectTypes value, an amount, a critical flag, a ushort source
	/// id, a shake factor and an escape flag, and takes AttackReport by ref so the handler can
	/// assign into the caller's report.
	/// </summary>
	public delegate void HitDelegate(ActionEffectTypes damageType, float damage, bool isCritical, ushort sourceId, float shakeFactor, bool canBeEscaped, ref AttackReport attackReport);

	public delegate void HealDelegate(float heal);

	/// <summary>
	/// ShieldDelegate passes an UnregisterShieldTargetable callback along with the shield data and
	/// source id; StopShieldDelegate takes the same data and id pair.
	/// </summary>
	public delegate void ShieldDelegate(ShieldData shieldData, ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate);

	public delegate void StopShieldDelegate(ShieldData shieldData, ushort sourceId);

	public delegate void UnregisterShieldTargetable();

	public delegate void StopShield();

	/// <summary>
	/// The death callback given to SpawnDelegate takes a single int, the same type as
	/// spawnDataIndex.
	/// </summary>
	public delegate void SpawnDelegate(GameObject enemy, Vector3 position, int spawnDataIndex, SpawnedCharacterDeathDelegate deathDelegate);

	public delegate void SpawnedCharacterDeathDelegate(int spawnDataIndex);

	/// <summary>
	/// Each Stop delegate below takes the same data type and ushort source id as its Start
	/// counterpart.
	/// </summary>
	public delegate void StartActionAlterationDelegate(ActionAlterationEffectData actionAlterationData, ushort sourceId);

	public delegate void StopActionAlterationDelegate(ActionAlterationEffectData actionAlterationData, ushort sourceId);

	public delegate void StartMovementAlterationDelegate(MovementEffectData movementAlterationData, ushort sourceId);

	public delegate void StopMovementAlterationDelegate(MovementEffectData movementAlterationData, ushort sourceId);

	public delegate void StopBuffDelegate(BuffEffectsData buffEffectsData, ushort sourceId);

	/// <summary>
	/// RegisterBuffWatchers takes two BuffActionWatcher callbacks, the start watcher first and the
	/// stop watcher second.
	/// </summary>
	public interface IBuffComponent
	{
		 void RegisterBuffWatchers(BuffActionWatcher startBuffWatcher, BuffActionWatcher stopBuffWatcher);
	}

	public delegate void OnActionActivityChanged(bool isActive);

	public delegate void OnActionCooldownProgressChanged();

	public delegate void OnActionEffectProgressChanged(bool isActive, float progress);

	public delegate void OnHealthChanged(float newHealthPercentag);

	public delegate void OnIndexedSkillActivityChanged(int skillIndex, bool isActive);

	public delegate void OnIndexedSkillCooldownProgressChanged(int skillIndex);

	public delegate void OnIndexedSkillEffectProgressChanged(int skillIndex, bool isActive, float progress);

	public delegate void OnPlayerHitLanded(float damage);

	public delegate void OnSkillCooldownProgressChanged(float progress);

	public delegate void OnSkillEffectProgressChanged(bool isActive, float progress);

	public delegate void OnSkillFettersChanged(bool isFettered);

	public delegate void OnTimerProgressChanged(float timerProgress);

	/// <summary>
	/// stackSize defaults to 1, so a caller that invokes the delegate without it passes 1.
	/// </summary>
	public delegate void OnAlterationProgressChanged(float alterationProgress, byte stackSize = 1);

	/// <summary>
	/// A handler must assign both out parameters before it returns, which hands the caller progress
	/// and stop callbacks for this one alteration.
	/// </summary>
	public delegate void OnAlterationStarted(Sprite alterationIcon, out OnAlterationProgressChanged onAlterationProgressChanged, out OnAlterationStopped onAlterationStopped);

	public delegate void OnAlterationStopped();

	/// <summary>
	/// Tracked objects report a float progression, expose a linked transform, and are told which
	/// MightySpawnerWave spawned them.
	/// </summary>
	public interface ITrackedObject
	{
		float GetTrackedProgression();

		Transform GetLinkedTransform();

        void OnSpawnedBySpawnerWave(MightySpawnerWave wave);
	}

	public delegate void OnCompletionProgressChanged(float completionProgress);

	public delegate void OnCurrencyGathered(int currencyAmount);

	public delegate void OnExperienceGathered(int experienceAmount);

	public delegate void OnGearDropGathered(int gearDropIndex);

	public delegate void OnMaterialDropGathered(int materialDropIndex);

	public delegate void OnLevelUpMenuTransitionCompleted();

	public delegate void InputMoveCallback();

	public delegate void OnProjectedZoneEffectEnd(Vector3 position);

	public delegate void OnTutorialMilestoneReached();

	/// <summary>
	/// Gives a drop chance and a minimum drop count for each DropType.
	/// </summary>
	public interface IPickingChance
	{
		float GetDropChance(DropType dropType);

		int GetMinDrop(DropType dropType);
	}

	public delegate void SelectSkill(int skillIndex);

	public delegate void IsSkillDisabledChanged(bool isDisabled);
}
