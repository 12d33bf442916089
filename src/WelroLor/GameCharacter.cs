/*
 * Base combat character that owns its per-character components (targeting, movement, afflictions,
 * buffs, shields, action alterations and consumable events) and drives them from ManualUpdate each
 * frame. Commands arrive through ICharacterCommandsCallbacks and animation events through
 * ICharacterAnimatorCallbacks. Together they run a single current action plus two side state
 * machines: prepare (Idle, Starting, Looping, Executing) and charge (Idle, Prepare, Movement,
 * Hit), whose last step re-enters StartAction through the commands receiver. Actions refused while
 * the character is busy are buffered and retried for part of the current animation length. Hit
 * applies defense, shields, HP clamping and reflection to a source found by character id, while
 * buffs rebuild current stats from base stats with relative then flat modifiers. Awake must run
 * before Initialize, and the character can neither act nor turn until SpawnCompleteFunction marks
 * it spawned.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// In the Unity editor, clicking any child in the Scene view selects this object.
	/// RequireComponent guarantees the CharacterController that Awake fetches and that Radius and
	/// GetCharacterScale read.
	/// </summary>
	[SelectionBaseAttribute]
	[RequireComponent(typeof(CharacterController))]
	public abstract class GameCharacter : BaseCharacter, ICharacterAnimatorCallbacks, IMightyActionSource, ICharacterCommandsCallbacks, ICharacterAIAccessor
	{
		/// <summary>
		/// Upper end of the power level produced by SetupPowerFactor; a power factor at
		/// MAX_ENEMY_POWER_SCALE maps to exactly this level.
		/// </summary>
		private const int MAX_ENEMY_POWER_LEVEL = 30;

		//Max difficulty = fullS Anger
		private const float MAX_ENEMY_POWER_SCALE = 2f;
		/// <summary>
		/// Together with MAX_ENEMY_POWER_SCALE this sets the span that SetupPowerFactor maps
		/// linearly onto 0..MAX_ENEMY_POWER_LEVEL, so a factor of 1 gives level 0 and a factor of 2
		/// gives level 30.
		/// </summary>
		private const float MIN_ENEMY_POWER_SCALE = 1f;

		/// <summary>
		/// Every character component below is created in Awake with this character as owner;
		/// accessors and ManualUpdate assume they are non-null.
		/// </summary>
		protected CharacterTargetComponent m_targetComponent;
		protected CharacterMovementComponent m_movementComponent;

		protected CharacterAfflictionComponent m_afflictionComponent;
		protected CharacterBuffComponent m_buffComponent;
		protected CharacterShieldComponent m_shieldComponent;
		protected CharacterActionAlterationComponent m_actionAlterationComponent;	// Stat alterations of MightyCharacterAction
		private CharacterConsumableEventsComponent m_characterConsumableEventsComponent;

		// Two ways of doing things, the first : A player is done with a fight with 0 basic attack between fights - can cast skills right away.
		// Player can choose to cast an attack before or during 'm_comboDelayDuration' after the end of the last attack, thus starting a new combo.
		// So the simplest component a character need to hold combo tracking (timing + index)
		// The other way is the player can cast an attack right when the previous attack is doing 'ActivationFrame', and the next attack will be combo index+1
		// This require the character to know 'MightyAction' (MightyCharacterAction is good enough cause only attacks can have combo)
		// So it can remember what attack was cast recently - last attack cast and the action timing
		protected float m_lastAtkTimeStamp;
		/// <summary>
		/// Index in m_attacks of the next combo attack; after each combo attack StartAction wraps
		/// it modulo the attack count.
		/// </summary>
		protected int m_comboIndex;
		/// <summary>
		/// Seconds allowed between two attacks before StartAction restarts the combo at index 0.
		/// </summary>
		protected float m_comboDelayDuration = 1f;

		/// <summary>
		/// Stays false until SpawnCompleteFunction runs; while false, CanAct and CanTurn return
		/// false, so commands and buffered actions are refused.
		/// </summary>
		private bool m_hasSpawned;
		/// <summary>
		/// While true, ManualUpdate skips all gameplay updates, Hit and OnHitReflected do nothing,
		/// and StartBuff and StartShield are ignored. StartDeath sets it and DeathCompleteFunction
		/// clears it.
		/// </summary>
		protected bool m_isDying;
		protected bool m_isAlerted;
		protected bool m_canDespawn;

		/// <summary>
		/// Callback handed to VisualComponent.StartDeath when a death animation is played.
		/// </summary>
		protected EndFadeDelegate m_endDeathFadeFct;

		/// <summary>
		/// The last command refused by StartAction or StartRoll. Its m_customAction equal to m_roll
		/// marks a buffered roll, and for rolls m_teleportPosition holds the roll direction.
		/// </summary>
		private ActionParams m_bufferedParams;
		/// <summary>
		/// Seconds left in the buffer window; UpdateBufferedActions retries the buffered command
		/// only while this is above zero, and any successful start, move or turn sets it to zero.
		/// </summary>
		private float m_bufferedActionTime = 0f;
		/// <summary>
		/// Game time of the last successful action or roll start. It blocks a second start at the
		/// same timestamp and makes ActionCompleteFunction ignore completions that arrive within
		/// 0.1 s of a start.
		/// </summary>
		private float m_lastActionStartedTimer = 0f;

		/// <summary>
		/// Filled by the out parameter of MightyCharacterAction.StartAction; when true,
		/// AnimLengthFunction asks the target component to recompute the follow for the new
		/// animation length.
		/// </summary>
		private bool m_isFollowingTarget;
		/// <summary>
		/// The new modifier hides the base class field with a typed one; every read and write in
		/// this class goes through this field.
		/// </summary>
		protected new MightyCharacterAction m_currentAction;
		protected List<MightyCharacterAction> m_attacks;
		protected List<MightyCharacterAction> m_specificActions;
		protected List<MightySkill> m_skills;
		/// <summary>
		/// Watcher lists keyed by skill index, created lazily by the Register methods.
		/// </summary>
		private Dictionary<int, SkillWatchers> m_skillWatchers;
		protected MightyCharacterAction m_roll;
		protected MightyCharacterAction m_revive;

		#region Prepare Action
		/// <summary>
		/// Idle until StartPrepareAction. Starting lasts while a precharge animation plays, Looping
		/// counts m_prepareActionLoopTimer, and Executing lasts until the triggered action
		/// completes, when ActionCompleteFunction resets to Idle.
		/// </summary>
		private PrepareActionState m_prepareActionState = PrepareActionState.Idle;
		/// <summary>
		/// Index into m_attacks for BasicAttack or into m_skills otherwise. While Executing,
		/// StartAction uses it as the forced combo index.
		/// </summary>
		private int m_preparedActionIndex;
		private float m_prepareActionLoopTimer = 0f;
		private float m_prepareActionLoopDuration = 0f;
		/// <summary>
		/// A value of zero or less disables damage cancellation. Otherwise the prepare is aborted
		/// once m_damageReceivedDuringPrepare reaches it.
		/// </summary>
		private float m_damageNeededToCancelPrepare;
		/// <summary>
		/// Accumulates lost HP as a fraction of base HP (see Hit), so m_damageNeededToCancelPrepare
		/// is compared in the same 0..1 units.
		/// </summary>
		private float m_damageReceivedDuringPrepare;
		private PrepareActionType m_prepareActionType = PrepareActionType.BasicAttack;

		private MightyCharacterAction m_prepareAction;

		private enum PrepareActionState
		{
			Idle = 0,
			Starting,
			Looping,
			Executing,
		}
		#endregion

		#region Charge Action
		/// <summary>
		/// Idle until StartCharge. Prepare turns toward the target for m_chargePrepareDuration,
		/// Movement runs in a fixed direction, and Hit is entered on a forward collision and ends
		/// when the skill action completes.
		/// </summary>
		private ChargeActionState m_chargeActionState = ChargeActionState.Idle;
		private int m_chargeSkillIndex;
		private Targetable m_chargeTarget;
		private float m_chargePrepareTimer;
		private float m_chargePrepareDuration;
		private float m_chargeSpeedMultiplier;
		/// <summary>
		/// Set once when Movement starts and never updated, so the charge runs in a straight line
		/// even if the target moves.
		/// </summary>
		private Vector3 m_chargeDirection;

		private MightyCharacterAction m_chargeAction;

		private enum ChargeActionState
		{
			Idle = 0,
			Prepare,
			Movement,
			Hit,
		}
		#endregion

		/// <summary>
		/// Stored by StartPrepareTeleport and sent with NotifyTeleport when a Teleport prepare
		/// finishes its loop.
		/// </summary>
		private Vector3 m_prepareTeleportPosition = Vector3.zero;

		// Custom mana-based cooldown will go through this
		protected Dictionary<int, List<MightyAction>> m_Cooldowns;

		protected Color m_hitColor;
		/// <summary>
		/// One builder shared by all popup texts; it is cleared before each use so no new string
		/// builder is needed per popup.
		/// </summary>
		private StringBuilder m_damageString = new StringBuilder(16);
		protected Color m_criticalHitColor = new Color(0.9882353f, 0.8039216f, 0.15686275f);
		protected Color m_healColor = new Color(0.23529412f, 255f, 0f);

		/// <summary>
		/// Local-space box relative to the transform. Its max.y sets the height of popup texts, and
		/// it is offset by the position for VFX attachment and drawn as a gizmo.
		/// </summary>
		[SerializeField]
		protected Bounds m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
		protected Vector3 m_originalScale;

		/// <summary>
		/// Multiplier on the original scale set by SetupPowerFactor; it also scales movement in
		/// Initialize and GetCharacterScale.
		/// </summary>
		public float m_powerFactor = 1f;

		/// <summary>
		/// Unmodified stats; ApplyStatModifiers rebuilds m_currentStats from them, and SetHP clamps
		/// HP to this HP.
		/// </summary>
		protected StatsComponent m_baseStats = new StatsComponent();
		protected StatsComponent m_currentStats = new StatsComponent();

		/// <summary>
		/// Flat buff modifiers start at zero and relative ones at one, so with no buffs
		/// ApplyStatModifiers leaves base stats unchanged.
		/// </summary>
		protected StatsComponent m_flatModifiers = new StatsComponent(0f, 0f, 0f, 0f, 0f, 0f);
		protected StatsComponent m_relativeModifiers = new StatsComponent(1f, 1f, 1f, 1f, 1f, 1f);
		/// <summary>
		/// Keyed by the int value of AfflictionType and refilled by ResetAfflictionDataModifiers on
		/// each Initialize.
		/// </summary>
		private Dictionary<int, AfflictionDataModifiers> m_afflictionDataModifiers = new Dictionary<int, AfflictionDataModifiers>();

		protected CharacterController m_characterController;
		protected CommandsReceiver m_commandsReceiver;
		/// <summary>
		/// int.MinValue means no skill has been recorded by RecordRageSkill, which turns off the
		/// check in GetCooldownDecreaseFactor.
		/// </summary>
		private int m_rageSkillIndex = int.MinValue;
		/// <summary>
		/// Last length reported by AnimLengthFunction; the buffering methods use it to size the
		/// buffer window.
		/// </summary>
		private float m_currentAnimationLength = 0.0f;

		/// <summary>
		/// Holds only VFX started attached to a bone, keyed by the data that started them, so
		/// EndAnimationVfxOnBone can find and end them.
		/// </summary>
		private Dictionary<AnimationVfxInfo, ComposedVfx> m_attachedAnimationVfx = new Dictionary<AnimationVfxInfo, ComposedVfx>();

		public abstract MightyActionTrackingSourceType ActionTrackingSourceType { get; }

		public override bool HasShadow { get { return true; } }
		public override Material CharacterMaterial { get { return SingletonMonoBehaviour<MightyDataManager>.Instance.CharacterMaterial; } }

		protected GameCharacter()
		{
		}
		public InGameVisualComponent VisualComponent { get { return (InGameVisualComponent)m_characterVisual; } }
		public CharacterTargetComponent TargetComponent { get { return m_targetComponent; } }
		public CharacterMovementComponent MovementComponent { get { return m_movementComponent; } }
		public CharacterAfflictionComponent AfflictionComponent { get { return m_afflictionComponent; } }
		public CharacterBuffComponent BuffComponent { get { return m_buffComponent; } }
		public CharacterShieldComponent ShieldComponent { get { return m_shieldComponent; } }
		public CharacterActionAlterationComponent ActionAlterationComponent { get { return m_actionAlterationComponent; } }
		public CharacterConsumableEventsComponent CharacterConsumableEventsComponent { get { return m_characterConsumableEventsComponent; } }

		/// <summary>
		/// Fills keys 0 through 8 with fresh modifiers built from 1f, overwriting existing entries.
		/// Get and Set below throw for any affliction type whose int value is outside these keys.
		/// </summary>
		private void ResetAfflictionDataModifiers()
		{
			for (int i = 0; i < 9; i++)
			{
				AfflictionDataModifiers dataModifiers = new AfflictionDataModifiers(1f);
				if (!m_afflictionDataModifiers.ContainsKey(i))
				{
					m_afflictionDataModifiers.Add(i, dataModifiers);
				}
				else
				{
					m_afflictionDataModifiers[i] = dataModifiers;
				}
			}
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException instead of returning a default when the key is
		/// absent, so callers must pass a type filled by ResetAfflictionDataModifiers.
		/// </summary>
		public AfflictionDataModifiers GetAfflictionDataModifiers(AfflictionType afflictionType)
		{
			int index = (int)afflictionType;
			if (!m_afflictionDataModifiers.ContainsKey(index))
			{
				throw new ArgumentOutOfRangeException("No AfflictionDataModifiers for affliction type " + afflictionType);
			}
			return m_afflictionDataModifiers[index];
		}

		public void SetAfflictionDataModifiers(AfflictionType afflictionType, AfflictionDataModifiers afflictionDataModifiers)
		{
			int index = (int)afflictionType;
			if (!m_afflictionDataModifiers.ContainsKey(index))
			{
				throw new ArgumentOutOfRangeException("No AfflictionDataModifiers for affliction type " + afflictionType);
			}
			m_afflictionDataModifiers[index] = afflictionDataModifiers;
		}

		public StatsComponent BaseStats { get { return m_baseStats; } }
		public StatsComponent CurrentStats { get { return m_currentStats; } }

		protected virtual float TargetingPriority { get { return 1f; } }

		// Health watchers
		private List<OnHealthChanged> m_healthWatcher;
		public List<OnHealthChanged> HealthWatcher { get { return m_healthWatcher; } }
		/// <summary>
		/// Current HP divided by base HP, for example 250 of 1000 gives 0.25. Hit uses it to
		/// measure damage taken during a prepare.
		/// </summary>
		protected float CurrentHPNormalized { get { return m_currentStats.HP / m_baseStats.HP; } }

		// Buffs
		private BuffData m_automaticCritBuff;

		/// <summary>
		/// Created in Awake and handed to the current stats in CreateStats, so critical rolls share
		/// this one generator.
		/// </summary>
		protected System.Random m_criticalRNG;

		/// <summary>
		/// Set to Time.time on every damaging hit and cleared to 0 by OnReset and Despawn.
		/// </summary>
		protected float m_lastHitTimeStamp;

		public ushort CharacterId { get; private set; }
		/// <summary>
		/// Result of SetupPowerFactor, passed to ResetAllStats; factors 1 to 2 map to 0 to 30.
		/// </summary>
		protected float m_convertedPowerLevel = 0f;
		protected float m_reflectionFactor = 0f;
		/// <summary>
		/// The factor actually applied in Hit. StartReflect copies it from m_reflectionFactor and
		/// StopReflect zeroes it, for example during a prepare or after death.
		/// </summary>
		protected float m_currentReflectionFactor = 0f;

		protected AudioComponent m_audioComponent;

		protected override void CreateVisualComponent()
		{
			m_characterVisual = new InGameVisualComponent(this);
		}

		public override void Awake()
		{
			// m_originalScale will be used at Initialize so we have to fill it before
			m_originalScale = transform.localScale;
			base.Awake();

			// Components are created after base.Awake and each receives this character, so none of
			// them exists before this point.
			m_afflictionComponent = new CharacterAfflictionComponent(this);
			m_buffComponent = new CharacterBuffComponent(this);
			m_movementComponent = new CharacterMovementComponent(this);
			m_shieldComponent = new CharacterShieldComponent(this);
			m_actionAlterationComponent = new CharacterActionAlterationComponent(this);
			m_targetComponent = new CharacterTargetComponent(this);
			m_characterConsumableEventsComponent = new CharacterConsumableEventsComponent(this);
			m_commandsReceiver = new CommandsReceiver(this);
			m_attacks = new List<MightyCharacterAction>();
			m_skills = new List<MightySkill>();
			m_Cooldowns = new Dictionary<int, List<MightyAction>>();
			m_specificActions = new List<MightyCharacterAction>();
			m_criticalRNG = new System.Random();
			m_healthWatcher = new List<OnHealthChanged>();
			m_skillWatchers = new Dictionary<int, SkillWatchers>();
			m_characterController = GetComponent<CharacterController>();
			// Runs after m_criticalRNG is created because it passes that generator into the new
			// current stats.
			CreateStats(m_criticalRNG);
			m_audioComponent = new GameAudioComponent(transform);

			// Buff started on the final hit of a combo; StartAction sets its Duration to 1 before
			// each start.
			m_automaticCritBuff = new BuffData("automaticCritBuff",
				GameStats.CHC,
				10000000,
				false,
				1,
				null,
				false,
				BuffDurationType.NbAttacks,
				true,
				BuffType.Undefined
			);
		}

		/// <summary>
		/// Pooled characters pass backFromPool so the visual is reset before it is initialized
		/// again. SetupPowerFactor must run before the movement component is initialized, because
		/// movement takes the resulting power factor times the original x scale.
		/// </summary>
		public virtual void Initialize(bool backFromPool = false)
		{
			//If back from pool
			if (backFromPool)
			{
				VisualComponent.Reset();
			}

			VisualComponent.Initialize();

			//Reset affliction data
			ResetAfflictionDataModifiers();

			CreatePoolsForReflectVfx();

			SetupPowerFactor(1f);
			
			m_targetComponent.Initialize(TargetingPriority);

			m_movementComponent.Initialize(m_powerFactor * m_originalScale.x);

			VisualComponent.SetAnimatorBehaviourData(this);

			CharacterConsumableEventsComponent.Reset();
			// Registers with the entities manager, which supplies the ushort id that Hit and
			// OnHitReflected use to find the source character.
			AttachCharacterId();
			m_isDying = false;
			m_hasSpawned = false;
		}

		/// <summary>
		/// Maps the factor linearly onto a power level and rescales the character. For example 1.5
		/// gives difficulty 0.5 over a range of 1, so the level is 0.5 × 30 = 15, and the local
		/// scale becomes 1.5 times the original.
		/// </summary>
		public void SetupPowerFactor(float powerFactor)
		{
			m_powerFactor = powerFactor;
			float sizeRange = MAX_ENEMY_POWER_SCALE - MIN_ENEMY_POWER_SCALE;
			float difficulty = powerFactor - MIN_ENEMY_POWER_SCALE;
			m_convertedPowerLevel = (difficulty / sizeRange) * MAX_ENEMY_POWER_LEVEL;
			transform.localScale = m_originalScale * m_powerFactor;
			// The base implementation only copies base stats into current stats; subclasses can
			// use the level.
			ResetAllStats(m_convertedPowerLevel);

			// Re-applies m_reflectionFactor and, if it is positive, attaches the reflect VFX when
			// none is attached yet.
			StartReflect();
		}

		// Resetting CharacterComponents
		public virtual void OnReset()
		{
			// Clears the spawned flag so the character cannot act again until its next spawn
			// completes.
			m_hasSpawned = false;
			m_afflictionComponent.Reset();
			m_actionAlterationComponent.Reset();
			m_buffComponent.Reset();
			m_movementComponent.Reset();
			m_shieldComponent.Reset();

			m_lastHitTimeStamp = 0f;
			ResetActions();
			ResetPrepareAction();
			ResetChargeAction();
		}

		// Two Phased initialization after constructors and "stats set" we have to pass speed to movementComponent
		// If we were relying on unity Awake calls, "stats set" wouldn't be done yet cause character are pooled

		// Can be useful to know when the Character "states" change, for example calling AbortAction when the character is facing immobilized
		public override void ManualUpdate()
		{
			if (!m_isDying)
			{
				// Order matters: commands and components update first, then cooldowns, the current
				// action, the charge and prepare machines, buffered actions, and finally the
				// fetter check, which sees this frame's new state.
				m_commandsReceiver.ManualUpdate();
				m_targetComponent.ManualUpdate();
				m_afflictionComponent.ManualUpdate();
				m_actionAlterationComponent.ManualUpdate();
				m_buffComponent.ManualUpdate();
				m_shieldComponent.ManualUpdate();
				m_movementComponent.ManualUpdate();

				// Only Timer cooldowns advance per frame, by game delta time scaled by
				// GetCooldownDecreaseFactor.
				DecreaseActionCooldowns(CooldownType.Timer, TimeManager.GameDeltaTime);

				bool isCurrentActionDone = false;

				if (m_currentAction != null)
				{
					isCurrentActionDone = UpdateCurrentAction();
				}

				if (isCurrentActionDone)
				{
					ResetAction();
				}

				// Only Prepare and Movement need per-frame work; Hit waits for
				// ActionCompleteFunction.
				switch (m_chargeActionState)
				{
					case ChargeActionState.Prepare:
						UpdateCharge_Prepare();
						break;
					case ChargeActionState.Movement:
						UpdateCharge_Movement();
						break;
					default:
						break;
				}

				// Starting needs no update because it advances when the precharge animation
				// completes.
				if (m_prepareActionState == PrepareActionState.Looping)
				{
					UpdatePrepareAction_Loop();
				}

				UpdateBufferedActions();

				// A fettered current action is aborted entirely; otherwise immobilization only
				// stops movement, and the action continues.
				if (IsCurrentActionFettered())
				{
					((ICharacterCommandsCallbacks)this).AbortAction();
				}
				else if (IsImmobilized)
				{
					m_movementComponent.StopMovement();
				}
			}

			// The visual updates even while dying, so the death animation keeps playing.
			VisualComponent.ManualUpdate();
		}

		protected virtual void LateUpdate()
		{
			VisualComponent.LateUpdate();
		}

		public bool IsDying { get { return m_isDying; } }
		public bool IsAlerted { get { return m_isAlerted; } }
		public bool CanDespawn { get { return m_canDespawn; } }
		public bool IsActing
		{
			get
			{
				// Dying counts as acting, so CanAct, CanTurn and CanRoll treat a dying character
				// as busy.
				return m_isDying ||
					   m_currentAction != null ||
					   IsPreparingSkill ||
					   IsCharging == true;
			}
		}

		public bool IsImmobilized { get { return IsFettered(ActionEffectTypes.Movement); } }
		/// <summary>
		/// Stunned means every action effect type is fettered, while immobilized only checks the
		/// Movement type.
		/// </summary>
		public bool IsStunned { get { return m_afflictionComponent.AfflictionActionFettersComponent.IsFetteredAll(); } }
		public bool IsPreparingSkill { get { return m_prepareActionState != PrepareActionState.Idle; } }
		public bool IsCharging { get { return m_chargeActionState != ChargeActionState.Idle; } }

		public float Radius { get { return m_characterController.radius; } }

		public float CurrentAnimationLength { get { return m_currentAnimationLength;  } }

		public Bounds Bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void AttachCharacterId()
		{
			// The id is kept until DetachCharacterId, which resets it to 0.
			CharacterId = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.RegisterCharacter(this);
		}
		public void DetachCharacterId()
		{
			SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.UnregisterCharacter(this);
			CharacterId = 0;
		}

		public virtual string GetFamilyId()
		{
			return string.Empty;
		}

		// Cooldown tracking 
		public void RegisterSkillCooldownProgressWatcher(int skillIndex, OnSkillCooldownProgressChanged onSkillCooldownProgressChanged)
		{
			// Creates the per-skill holder and the list on first use; the same delegate can be
			// added more than once and is then invoked once per registration.
			if (!m_skillWatchers.ContainsKey(skillIndex))
			{
				m_skillWatchers.Add(skillIndex, new SkillWatchers());
			}
			SkillWatchers skillWatchers = m_skillWatchers[skillIndex];

			if (skillWatchers.SkillCooldownProgressWatchers == null)
			{
				skillWatchers.SkillCooldownProgressWatchers = new List<OnSkillCooldownProgressChanged>();
			}

			skillWatchers.SkillCooldownProgressWatchers.Add(onSkillCooldownProgressChanged);
			// Called immediately so the new watcher starts with the current progress instead of
			// waiting for the next change.
			onSkillCooldownProgressChanged.Invoke(GetSkillProgress(skillIndex));
		}

		public void UnregisterSkillCooldownProgressWatcher(int skillIndex, OnSkillCooldownProgressChanged onSkillCooldownProgressChanged)
		{
			// Requires an earlier registration for this skill index; otherwise the dictionary
			// lookup throws.
			m_skillWatchers[skillIndex].SkillCooldownProgressWatchers.Remove(onSkillCooldownProgressChanged);
		}

		protected void NoticeSkillCooldownProgressChanged(int skillIndex)
		{
			// Nothing is sent for skills without registered cooldown watchers.
			if (!m_skillWatchers.ContainsKey(skillIndex) || m_skillWatchers[skillIndex].SkillCooldownProgressWatchers == null)
			{
				return;
			}
			float progress = GetSkillProgress(skillIndex);
			List<OnSkillCooldownProgressChanged> skillCooldownProgressWatchers = m_skillWatchers[skillIndex].SkillCooldownProgressWatchers;
			for (int i = 0; i < skillCooldownProgressWatchers.Count; i ++)
			{
				skillCooldownProgressWatchers[i].Invoke(progress);
			}
		}

		// Effect tracking
		public void RegisterSkillEffectProgressWatcher(int skillIndex, OnSkillEffectProgressChanged onSkillEffectProgressChanged)
		{
			if (!m_skillWatchers.ContainsKey(skillIndex))
			{
				m_skillWatchers.Add(skillIndex, new SkillWatchers());
			}
			SkillWatchers skillWatchers = m_skillWatchers[skillIndex];

			if (skillWatchers.SkillEffectProgressWatchers == null)
			{
				skillWatchers.SkillEffectProgressWatchers = new List<OnSkillEffectProgressChanged>();
			}
			skillWatchers.SkillEffectProgressWatchers.Add(onSkillEffectProgressChanged);
		}

		/// <summary>
		/// Notifies every skill, with only the calling skill shown as active. For example with
		/// three skills and skill 1 in progress at 0.4, skill 1 gets (true, 0.4) and skills 0 and 2
		/// get (false, 0), then the disabled state is updated.
		/// </summary>
		protected void NoticeSkillsEffectProgressChanged(int callingSkillIndex, bool isCallingSkillEffectInProgress, float callingSkillEffectProgress)
		{
			int skillCount = m_skills.Count;
			for (int skillIndex = 0; skillIndex < skillCount; skillIndex++)
			{
				bool isSkillInProgress = isCallingSkillEffectInProgress && skillIndex == callingSkillIndex;
				float progress = isSkillInProgress ? callingSkillEffectProgress : 0;
				NoticeSkillEffectProgressChanged(skillIndex, isSkillInProgress, progress);
			}
			NoticeSkillsDisabledChanged(callingSkillIndex, isCallingSkillEffectInProgress);
		}

		protected void NoticeSkillEffectProgressChanged(int skillIndex, bool isActive, float progress)
		{
			if (!m_skillWatchers.ContainsKey(skillIndex) || m_skillWatchers[skillIndex].SkillEffectProgressWatchers == null)
			{
				return;
			}
			List<OnSkillEffectProgressChanged> skillEffectProgressWatchers = m_skillWatchers[skillIndex].SkillEffectProgressWatchers;
			for (int i = 0; i < skillEffectProgressWatchers.Count; i ++)
			{
				skillEffectProgressWatchers[i].Invoke(isActive, progress);
			}
		}

		// Can cast tracking
		public void RegisterSkillDisabledWatcher(int skillIndex, IsSkillDisabledChanged isSkillDisabledChanged)
		{
			if (!m_skillWatchers.ContainsKey(skillIndex))
			{
				m_skillWatchers.Add(skillIndex, new SkillWatchers());
			}
			SkillWatchers skillWatchers = m_skillWatchers[skillIndex];

			if (skillWatchers.SkillDisabledWatchers == null)
			{
				skillWatchers.SkillDisabledWatchers = new List<IsSkillDisabledChanged>();
			}
			skillWatchers.SkillDisabledWatchers.Add(isSkillDisabledChanged);
		}

		/// <summary>
		/// While the calling skill is in progress every other skill is reported disabled and the
		/// calling one enabled; when it is not in progress, all skills are reported enabled.
		/// </summary>
		protected void NoticeSkillsDisabledChanged(int callingSkillIndex, bool isCallingSkillInProgress)
		{
			int skillCount = m_skills.Count;
			for (int skillIndex = 0 ; skillIndex < skillCount ; skillIndex++)
			{
				NoticeSkillDisabledChanged(skillIndex, isCallingSkillInProgress && skillIndex != callingSkillIndex);
			}
		}

		protected void NoticeSkillDisabledChanged(int skillIndex, bool isSkillDisabled)
		{
			if (!m_skillWatchers.ContainsKey(skillIndex) || m_skillWatchers[skillIndex].SkillDisabledWatchers == null)
			{
				return;
			}
			List<IsSkillDisabledChanged> skillDisabledWatchers = m_skillWatchers[skillIndex].SkillDisabledWatchers;
			for (int i = 0; i < skillDisabledWatchers.Count; i ++)
			{
				skillDisabledWatchers[i].Invoke(isSkillDisabled);
			}
		}

		/// <summary>
		/// Defaults report a full cooldown and an active skill; subclasses override them.
		/// </summary>
		protected virtual float GetSkillProgress(int skillIndex)
		{
			return 1f;
		}

		protected virtual bool IsSkillActive(int skillIndex)
		{
			return true;
		}

		// Action cooldown tracking
		public void RegisterActionCooldown(MightyAction action)
		{
			// Actions are grouped by cooldown type; registering the same action twice adds it
			// twice, and it is then decreased twice per call.
			if (action.ActionCooldownType == CooldownType.None)
			{
				return;
			}
			int cooldownType = (int)action.ActionCooldownType;
			if (!m_Cooldowns.ContainsKey(cooldownType))
			{
				m_Cooldowns[cooldownType] = new List<MightyAction>();
			}
			m_Cooldowns[cooldownType].Add(action);
		}

		/// <summary>
		/// Types with no registered action are ignored. Each action's decrease is multiplied by
		/// GetCooldownDecreaseFactor, so a factor of 0 freezes that action's cooldown.
		/// </summary>
		public void DecreaseActionCooldowns(CooldownType cooldownType, float value)
		{
			List<MightyAction> cooldowns;
			if (!m_Cooldowns.TryGetValue((int)cooldownType, out cooldowns))
			{
				return;
			}
			for (int i = 0; i < cooldowns.Count; ++i)
			{
				MightyAction action = cooldowns[i];
				action.DecreaseCooldown(value * GetCooldownDecreaseFactor(action));
			}
		}

		/// <summary>
		/// Stores the index of the skill whose action is current; the loop does not break, so the
		/// last match wins, and nothing changes when no skill matches.
		/// </summary>
		public void RecordRageSkill()
		{
			int skillCount = m_skills.Count;
			for (int i = 0; i < skillCount; i++)
			{
				if (m_skills[i].SkillAction == m_currentAction)
				{
					m_rageSkillIndex = i;
				}
			}
		}

		private float GetCooldownDecreaseFactor(MightyAction mightyAction)
		{
			// While the action time factor is above 1, the skill recorded by
			// RecordRageSkill gets no cooldown progress. Every other action gets full
			// progress.
			if(m_rageSkillIndex != int.MinValue && m_skills[m_rageSkillIndex].SkillAction == mightyAction && ActionAlterationComponent.GetActionTimeFactor() > 1f)
			{
				return 0f;
			}
			return 1f;
		}

		/// <summary>
		/// Resets every registered cooldown, whatever its type; StartRevive uses it.
		/// </summary>
		protected void ResetCooldowns()
		{
			foreach (KeyValuePair<int, List<MightyAction>> kvp in m_Cooldowns)
			{
				List<MightyAction> cooldowns = kvp.Value;
				for (int i = 0, j = cooldowns.Count; i < j; i++)
				{
					cooldowns[i].ResetCooldown();
				}
			}
		}

		public void ModifyAllSkillCooldown(float value, bool isValueRelative)
		{
			int skillCount = m_skills.Count;
			for (int i = 0; i < skillCount; i++)
			{
				ModifySkillCooldown(i, value, isValueRelative);
			}
		}

		/// <summary>
		/// Indexes outside the skill list are ignored.
		/// </summary>
		public void ModifySkillCooldown(int skillIndex, float value, bool isValueRelative)
		{
			if (skillIndex >= 0 && skillIndex < m_skills.Count)
			{
				m_skills[skillIndex].SkillAction.ModifyCooldown(value, isValueRelative);
			}
		}
		/// <summary>
		/// Only the first-floor spawn clears the spawned flag and plays the spawn visual;
		/// m_hasSpawned is set back to true only in SpawnCompleteFunction.
		/// </summary>
		public void Spawn(bool isFirstFloor)
		{
			if (isFirstFloor)
			{
				m_hasSpawned = false;
				VisualComponent.StartSpawn(false);
			}
		}

		private bool CanAct()
		{
			// A busy character can still start an action if the current animation reports a cancel
			// window for actions.
			return m_hasSpawned && (!IsActing || CanCancelWithAction());
		}

		protected bool IsCurrentActionFettered()
		{
			if (m_currentAction == null)
			{
				return false;
			}
			return IsFettered(m_currentAction);
		}

		protected bool IsFettered(MightyAction action)
		{
			return IsFettered(action.ActionEffectTypes);
		}

		private bool IsFettered(ActionEffectTypes actionEffectType)
		{
			return m_afflictionComponent.AfflictionActionFettersComponent.IsFettered(actionEffectType);
		}

		private bool IsFettered(List<ActionEffectTypes> actionEffectTypes)
		{
			// Returns on the first fettered type; an empty list is never fettered.
			for (int i = actionEffectTypes.Count, j = 0; j < i; ++j)
			{
				if (IsFettered(actionEffectTypes[j]))
				{
					return true;
				}
			}
			return false;
		}

		private bool CanMoveWhileActing()
		{
			// With no current action this is false, and CanTurn then depends on IsActing and the
			// move cancel window.
			return m_currentAction != null ? m_currentAction.AreMovementsAllowed : false;
		}

		private bool CanTurn()
		{
			// Turning needs a spawned, non-stunned character that is idle, inside a move cancel
			// window, or running an action that allows movement.
			return m_hasSpawned && (!IsActing || CanCancelWithMove() || CanMoveWhileActing()) && !IsStunned;
		}
		
		private bool CanMove()
		{
			// Moving needs the turning conditions plus no Movement fetter, so an immobilized
			// character can still turn.
			return CanTurn() && !IsImmobilized;
		}

		protected bool CanRoll()
		{
			// Requires m_roll to be set; the fetter check reads its effect types.
			return (!IsActing || CanCancelWithRoll()) && !IsFettered(m_roll.ActionEffectTypes);
		}

		protected bool CanCastSkill()
		{
			// Uses the same roll cancel window and blocks casting while Magical effects are
			// fettered.
			return (!IsActing || CanCancelWithRoll()) && !IsFettered(ActionEffectTypes.Magical);
		}

		private bool CanCancelWithAction()
		{
			return VisualComponent.CanCancelWithAction();
		}

		private bool CanCancelWithMove()
		{
			return VisualComponent.CanCancelWithMove();
		}

		private bool CanCancelWithRoll()
		{
			return VisualComponent.CanCancelWithRoll();
		}

		public MightyCharacterAction CreateDerivedAction(MightyActionData actionData)
		{
			return new MightyCharacterAction(actionData);
		}

		private bool IsActionAnAutoAttack()
		{
			if (m_currentAction == null)
			{
				return false;
			}
			return IsActionAnAutoAttack(m_currentAction);
		}

		/// <summary>
		/// Auto attacks are the entries of m_attacks; UpdateCurrentAction uses this to apply the
		/// action time factor to snapping.
		/// </summary>
		private bool IsActionAnAutoAttack(MightyCharacterAction action)
		{
			return m_attacks.Contains(action);
		}

		// Bufferized actions things - atm, only rolls - for smoother user input action transition
		public void StartBufferingRoll(ActionParams actionParams, Vector3 worldDirection)
		{
			m_bufferedParams.m_actionType = ActionType.Custom;
			m_bufferedParams.m_customAction = m_roll;
			m_bufferedParams.m_teleportPosition = worldDirection;
			m_bufferedActionTime = m_currentAnimationLength;
		}

		/// <summary>
		/// Keeps the command for a part of the animation, for example 0.78 × 1.2 s = 0.936 s, and
		/// clears m_customAction so it is not taken for a buffered roll.
		/// </summary>
		public void StartBufferingAction(ActionParams actionParams, float bufferRatio = 0.78f)
		{
			m_bufferedParams = actionParams;
			m_bufferedActionTime = m_currentAnimationLength * bufferRatio;
			m_bufferedParams.m_customAction = null;
		}

		private void UpdateBufferedActions()
		{
			// Counts down with Unity's frame delta time; once the window runs out the buffered
			// command is dropped.
			m_bufferedActionTime -= UnityEngine.Time.deltaTime;
			if (m_bufferedActionTime > 0f)
			{
				// A buffered roll is retried each frame of the window without CanAct; a buffered
				// action waits for CanAct and clears the window once started.
				if (m_roll != null && m_bufferedParams.m_customAction == m_roll)
				{
					StartBufferedRoll();
				}
				else if (CanAct())
				{
					((ICharacterCommandsCallbacks)this).StartAction(ref m_bufferedParams);
					m_bufferedActionTime = 0f;
				}
			}
		}

		private bool StartBufferedRoll()
		{
			// On success the buffer window is closed, so the roll is not replayed on the next
			// frame.
			if (CanRoll() && !m_roll.IsInCooldown())
			{
				((ICharacterCommandsCallbacks)this).StartRoll(ref m_bufferedParams, m_bufferedParams.m_teleportPosition);
				m_bufferedActionTime = 0f;
				return true;
			}
			return false;
		}

		protected virtual void OnSkillUsed(int skillIndex)
		{

		}

		/// <summary>
		/// The outgoing action is reset on this character before being replaced, so an action is
		/// never left started after it stops being current.
		/// </summary>
		private void SetCurrentAction(MightyCharacterAction act)
		{
			if (m_currentAction != null)
			{
				m_currentAction.ResetAction(this);
			}
			m_currentAction = act;
		}

		protected void ResetAction()
		{
			SetCurrentAction(null);
			// Clearing the action also stops any movement it was driving.
			m_movementComponent.StopMovement();
		}

		/// <summary>
		/// Resets every attack and skill action, not only the current one.
		/// </summary>
		protected void ResetActions()
		{
			foreach (MightyCharacterAction attack in m_attacks)
			{
				attack.ResetAction(this);
			}
			foreach (MightySkill skill in m_skills)
			{
				skill.SkillAction.ResetAction(this);
			}
		}

		protected virtual void StartAttack()
		{ //Do nothing, useful for player because of weapon effect but not essential for game character
		}

		public virtual void NotifyActionEffectActivation(ActionEffect effect)
		{ //Do nothing, useful for player because of weapon effect but not essential for game character
		}

		/// <summary>
		/// Fails without side effects when the character is dead or cannot act or turn. Failure
		/// after that point (no AI target, fettered skill) goes through ResetChargeAction, so
		/// charge state never stays half set.
		/// </summary>
		public bool StartCharge(int skillIndex, float loopDuration, float speedMultiplier)
		{
			if (!this.IsAlive() || !CanAct() || !CanTurn())
			{
				return false;
			}

			m_chargeTarget = m_targetComponent.AITarget;
			if (m_chargeTarget == null)
			{
				//Can't start Charge, terminate all action here
				ResetChargeAction();
				return false;
			}

			m_chargeActionState = ChargeActionState.Prepare;
			m_chargePrepareTimer = 0f;
			m_chargePrepareDuration = loopDuration;
			m_chargeSpeedMultiplier = speedMultiplier;
			m_chargeSkillIndex = skillIndex;

			// skillIndex must be a valid index in m_skills; it is not range checked here.
			m_chargeAction = m_skills[skillIndex].SkillAction;

			if (IsFettered(m_chargeAction))
			{
				ResetChargeAction();
				return false;
			}

			m_chargeAction.OnPrepareActionStart(this, loopDuration);

			// The prepare animation is given m_chargePrepareDuration so its length matches the
			// time UpdateCharge_Prepare waits.
			VisualComponent.StartAnimation(ActionAnimationAlias.Charge_Prepare, true, 1f, 0f, 1f, 0f, m_chargePrepareDuration, 0f, 1f, true, false, 0f, 1f, 0f);
			return true;
		}

		/// <summary>
		/// Aborts on a fetter; otherwise keeps facing the stored target and switches to Movement
		/// once the prepare time has passed.
		/// </summary>
		private void UpdateCharge_Prepare()
		{
			if (IsFettered(m_chargeAction))
			{
				m_chargeAction.OnPrepareActionAbort(this);
				ResetChargeAction();
				return;
			}

			m_movementComponent.TurnToTarget(m_chargeTarget);

			m_chargePrepareTimer += TimeManager.GameDeltaTime;
			if (m_chargePrepareTimer >= m_chargePrepareDuration)
			{
				StartCharge_Movement();
			}
		}

		private void StartCharge_Movement()
		{
			// An immobilized or stunned character drops the charge instead of starting to move.
			if (IsImmobilized || IsStunned)
			{
				ResetChargeAction();
				return;
			}

			// The direction is taken before the target reference is cleared and is not recomputed
			// later.
			m_chargeDirection = (m_chargeTarget.transform.position - transform.position).normalized;

			m_chargeActionState = ChargeActionState.Movement;
			m_chargeTarget = null;

			m_chargeAction.OnPrepareActionEnd(this);
			m_chargeAction.OnChargeActionLoop(this);

			// The movement animation is given float.MaxValue so it runs until a collision or an
			// abort ends the charge.
			VisualComponent.StartAnimation(ActionAnimationAlias.Charge_Movement, true, 1f, 0f, 0f, 1f, float.MaxValue, 0f, 1f, true, false, 0f, 1f, 0f);
		}

		private void UpdateCharge_Movement()
		{
			if (IsImmobilized || IsStunned)
			{
				ResetChargeAction();
				return;
			}

			// Moves at the movement component's max speed times the charge multiplier; for example
			// 6 × 2.5 = 15.
			m_movementComponent.Move(m_chargeDirection, 1f, m_movementComponent.MaxSpeed*m_chargeSpeedMultiplier);
		}

		/// <summary>
		/// Unity calls this when the CharacterController collides while moving; it only ends a
		/// charge in its Movement state.
		/// </summary>
		private void OnControllerColliderHit(ControllerColliderHit hit)
		{
			if (m_chargeActionState == ChargeActionState.Movement)
			{
				Vector3 wallDir = (hit.point - transform.position).normalized;
				float dot = Vector3.Dot(m_chargeDirection, wallDir);

				// A contact point behind or beside the charge direction (dot at most 0) does not
				// stop the charge, so grazing a wall keeps the character moving.
				if (dot <= 0f)
				{
					return;
				}

				// The Hit state makes the next StartAction receive the prepared flag; the skill is
				// then sent through the commands receiver as the follow-up action.
				m_chargeActionState = ChargeActionState.Hit;
				VisualComponent.DisableCurrentNotifiers();
				m_chargeAction.OnChargeActionEnd(this);
				m_chargeAction = null;
				m_commandsReceiver.NotifySkill(m_chargeSkillIndex, false);
			}
		}

		/// <summary>
		/// Refused when dead or unable to act. Reflection stops for the whole prepare and comes
		/// back in ResetPrepareAction; a fettered action resets the state at once and returns
		/// false.
		/// </summary>
		public bool StartPrepareAction(PrepareActionType actionType, int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation, float damageNeededToCancel)
		{
			if (!this.IsAlive() || !CanAct())
			{
				return false;
			}
			m_prepareActionType = actionType;
			m_prepareActionState = PrepareActionState.Starting;
			m_preparedActionIndex = skillIndex;
			m_prepareActionLoopDuration = loopDuration;
			m_damageNeededToCancelPrepare = damageNeededToCancel;
			m_damageReceivedDuringPrepare = 0f;
			StopReflect();

			if (actionType == PrepareActionType.BasicAttack)
			{
				// skillIndex indexes m_attacks for BasicAttack and m_skills otherwise, with no
				// range check.
				m_prepareAction = m_attacks[skillIndex];
			}
			else
			{
				m_prepareAction = m_skills[skillIndex].SkillAction;
			}

			if (IsFettered(m_prepareAction))
			{
				ResetPrepareAction();
				return false;
			}

			// The action is told the total wind-up, for example 0.5 s precharge plus 1.5 s loop
			// gives 2 s; without a precharge animation only the loop counts.
			float duration = hasPrechargeAnimation ? prechargeDuration + loopDuration : loopDuration;
			m_prepareAction.OnPrepareActionStart(this, duration);

			if (hasPrechargeAnimation)
			{
				// When the precharge animation completes, ActionCompleteFunction sees the Starting
				// state and calls StartPrepareAction_Loop.
				VisualComponent.StartAnimation(ActionAnimationAlias.PrepareAttack_Precharge, true, 1f, 1f, 0f, 1f, 0f, prechargeDuration, 1f, false, false, 0f, 1f, 0f);
			}
			else
			{
				StartPrepareAction_Loop();
			}

			return true;
		}

		public bool StartPrepareTeleport(int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation, float damageNeededToCancel, Vector3 teleportPosition)
		{
			m_prepareTeleportPosition = teleportPosition;
			return StartPrepareAction(PrepareActionType.Teleport, skillIndex, prechargeDuration, loopDuration, hasPrechargeAnimation, damageNeededToCancel);
		}

		/// <summary>
		/// Re-checks fetters because an affliction may have arrived during the precharge.
		/// </summary>
		private void StartPrepareAction_Loop()
		{
			if (IsFettered(m_prepareAction))
			{
				m_prepareAction.OnPrepareActionAbort(this);
				ResetPrepareAction();
				return;
			}

			m_prepareActionState = PrepareActionState.Looping;
			m_prepareActionLoopTimer = 0f;
			// A preparing teleport is removed from targeting until ResetPrepareAction registers it
			// again.
			TryUnregisterTeleportTargetable();
			m_prepareAction.OnPrepareActionLoop(this);

			VisualComponent.StartAnimation(ActionAnimationAlias.PrepareAttack_Loop, true, 1f, 0f, 0f, 1f, m_prepareActionLoopDuration, 0f, 1f, true, false, 0f, 1f, 0f);
		}

		private void UpdatePrepareAction_Loop()
		{
			// A threshold of zero or less never cancels by damage.
			bool takeTooMuchDamage = m_damageNeededToCancelPrepare > 0f && m_damageReceivedDuringPrepare >= m_damageNeededToCancelPrepare;
			if (IsFettered(m_prepareAction) || takeTooMuchDamage)
			{
				m_prepareAction.OnPrepareActionAbort(this);
				ResetPrepareAction();

				if (takeTooMuchDamage)
				{
					// On a damage cancel, the first skill whose animation is PrepareAttack_Cancel
					// is run as a reaction; if there is none, the visual action is aborted.
					int actionIndex = -1;
					for (int i = 0; i < m_skills.Count; ++i)
					{
						if (m_skills[i].SkillAction.AnimationName == ActionAnimationAlias.PrepareAttack_Cancel)
						{
							actionIndex = i;
							break;
						}
					}

					if (actionIndex >= 0)
					{
						// Executing is set after ResetPrepareAction so the reaction skill starts
						// with the prepared flag and ActionCompleteFunction clears the state when
						// it ends.
						m_prepareActionState = PrepareActionState.Executing;
						m_commandsReceiver.NotifySkill(actionIndex, false);
					}
					else
					{
						VisualComponent.AbortAction();
					}
				}
				else
				{
					VisualComponent.AbortAction();
				}
				return;
			}

			m_prepareActionLoopTimer += TimeManager.GameDeltaTime;
			if (m_prepareActionLoopTimer >= m_prepareActionLoopDuration)
			{
				// Executing stays set until the triggered action completes, which makes
				// StartAction pass the prepared flag and, for attacks, use m_preparedActionIndex
				// as the combo index.
				m_prepareActionState = PrepareActionState.Executing;
				m_prepareAction.OnPrepareActionEnd(this);
				m_prepareAction = null;

				switch (m_prepareActionType)
				{
					case PrepareActionType.BasicAttack:
						m_commandsReceiver.NotifyAttack();
						break;
					case PrepareActionType.Skill:
						m_commandsReceiver.NotifySkill(m_preparedActionIndex, false);
						break;
					case PrepareActionType.Teleport:
						m_commandsReceiver.NotifyTeleport(m_preparedActionIndex, m_prepareTeleportPosition);
						break;
					default:
						break;
				}
			}
		}

		private void TryRegisterTeleportTargetable()
		{
			// Not registered again while dying, so a dead character stays untargetable.
			if (m_prepareActionType == PrepareActionType.Teleport && !m_isDying)
			{
				m_targetComponent.RegisterTargetable();
			}
		}

		private void TryUnregisterTeleportTargetable()
		{
			if (m_prepareActionType == PrepareActionType.Teleport)
			{
				m_targetComponent.UnregisterTargetable();
			}
		}

		/// <summary>
		/// Also restarts reflection and re-registers a teleporting character; the prepared action
		/// is ended before it is cleared.
		/// </summary>
		private void ResetPrepareAction()
		{
			m_prepareActionState = PrepareActionState.Idle;
			StartReflect();
			TryRegisterTeleportTargetable();
			if (m_prepareAction != null)
			{
				m_prepareAction.OnPrepareActionEnd(this);
				m_prepareAction = null;
			}
		}

		/// <summary>
		/// Ends the charge action if one is set, so callers in any charge state can use it.
		/// </summary>
		private void ResetChargeAction()
		{
			m_chargeActionState = ChargeActionState.Idle;
			m_chargeTarget = null;
			if (m_chargeAction != null)
			{
				m_chargeAction.OnChargeActionEnd(this);
				m_chargeAction = null;
			}
		}

		/// <summary>
		/// Per-frame work for the current action: snapping, turning and the roll update; it returns
		/// false.
		/// </summary>
		private bool UpdateCurrentAction()
		{
			// Snap to target if possible
			if (m_movementComponent.IsSnappingToTarget(m_currentAction, m_targetComponent.CurrentTarget) && !IsStunned)
			{
				// Snap time factor (action time or immobilized)
				float snapTimeFactor = 1.0f;
				// Auto attacks snap at the action time factor, while other actions use 1.
				if (IsActionAnAutoAttack())
				{
					snapTimeFactor = ActionAlterationComponent.GetActionTimeFactor();
				}
				if (IsImmobilized)
				{
					// Immobilization overrides the time factor with 0.
					snapTimeFactor = 0f;
				}
				m_movementComponent.SnapToTarget(m_targetComponent.CurrentTarget, snapTimeFactor);
			}

			// Turn if possible
			if (VisualComponent.CanTurnToTarget())
			{
				m_movementComponent.TurnToTarget(m_targetComponent.CurrentTarget);
			}

			// Only rolls need per-frame movement here.
			switch (m_currentAction.AnimationName)
			{
				case ActionAnimationAlias.Roll:
					m_movementComponent.UpdateRoll();
					break;
				default:
					break;
			}

			return false;
		}

		public virtual void Spawn(GameObject enemy, Vector3 spawnPosition, int spawnDataIndex, SpawnedCharacterDeathDelegate deathDelegate)
		{

		}

		public virtual void SpawnCompleteFunction()
		{
			m_hasSpawned = true;
		}

		public virtual void OnHitSustained(ushort sourceId)
		{

		}

		/// <summary>
		/// Lets the buff component count landed hits; subclasses extend it.
		/// </summary>
		public virtual void OnHitLanded(float damage, int hitCount, bool isCritical, bool isOpponentDead, float shakeFactor, GameCharacter hitTarget, AttackReport attackReport)
		{
			m_buffComponent.OnHitLanded();
		}

		/// <summary>
		/// Reflected damage bypasses defense and shields and does not reflect again, because it
		/// never goes through Hit.
		/// </summary>
		public void OnHitReflected(float damage, ushort sourceId)
		{
			if (m_isDying)
			{
				return;
			}
			UpdateHP(-damage);
			ShowDamageText(damage, false);
			VisualComponent.HitReflect(GetHitVFXScale());

			GameCharacter otherCharacter = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(sourceId);
			if (otherCharacter != null)
			{
				// When the reflection kills this character, it is turned toward the source.
				bool isDead = m_currentStats.HP <= 0f;
				if (isDead)
				{
					m_commandsReceiver.NotifyTurnToTarget(otherCharacter.m_targetComponent.Targetable);
				}
			}
		}

		public bool IsAlive()
		{
			// HP above zero counts as alive; StartDeath sets HP to exactly 0.
			return m_currentStats.HP > 0;
		}

		protected virtual void CreateStats(System.Random criticalRNG)
		{
			m_currentStats = new StatsComponent();
			m_currentStats.SetCriticalRNG(criticalRNG);
		}

		protected virtual void ResetAllStats(float currentPowerLevel)
		{
			m_currentStats.Reset(m_baseStats);
		}

		public float ComputeReceivedDamage(float baseDamage, bool isCritical)
		{
			// Defense is clamped to 0..1 and taken as a fraction of damage removed; for example
			// 200 base damage with DEF 0.25 gives 150.
			return baseDamage * (1 - Mathf.Clamp01(m_currentStats.DEF));
		}

		private bool HasEscaped(bool canBeEscaped)
		{
			// Only hits marked escapable can be dodged, and only while the visual reports an
			// escape.
			return canBeEscaped && VisualComponent.IsEscaping();
		}

		public virtual void Hit(ActionEffectTypes damageType, float baseDamage, bool isCritical, ushort sourceId, float shakeFactor, bool canBeEscaped, ref AttackReport attackReport)
		{
			// A dying target reports nothing and takes no damage.
			if (m_isDying)
			{
				attackReport.ClearReport();
				return;
			}

			float hitAmount = ComputeReceivedDamage(baseDamage, isCritical);
			float finalAmount = m_shieldComponent.ApplyDamageReduction(damageType, hitAmount);

			// A positive hit fully absorbed by shields shows a zero popup in shield color.
			if(hitAmount > 0f && finalAmount == 0f)
			{
				ShowShieldText();
			}

			// A fully absorbed or escaped hit clears the report and changes neither HP nor
			// watchers.
			if (finalAmount == 0f || HasEscaped(canBeEscaped))
			{
				attackReport.ClearReport();
				attackReport.Damages = finalAmount;
				return;
			}

			// The reported damage is capped at remaining HP, for example 40 HP and a 100 hit
			// reports 40 while HP clamps to 0.
			attackReport.Damages = Mathf.Min(m_currentStats.HP, finalAmount);
			attackReport.IsCritical = isCritical;

			float previousHP = CurrentHPNormalized;
			OnHitSustained(sourceId);
			UpdateHP(-finalAmount);
			// Adds the drop in normalized HP only while a cancel threshold is set; for example 150
			// damage at 1000 base HP adds 0.15.
			m_damageReceivedDuringPrepare = m_damageNeededToCancelPrepare > 0 ? m_damageReceivedDuringPrepare + previousHP - CurrentHPNormalized : m_damageReceivedDuringPrepare;

			m_lastHitTimeStamp = Time.time;
			ShowDamageText(finalAmount, isCritical);

			VisualComponent.Hit();

			bool isDead = m_currentStats.HP <= 0;
			attackReport.IsKillingBlow = isDead;

			// Sources are looked up by character id. When no character is found, landed, kill-turn
			// and reflect steps are skipped, but OnHitReceived still runs with null.
			GameCharacter othenCharacter = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(sourceId);
			if (othenCharacter != null)
			{
				othenCharacter.OnHitLanded(finalAmount, 1, isCritical, isDead, shakeFactor, this, attackReport);

				if (isDead)
				{
					m_commandsReceiver.NotifyTurnToTarget(othenCharacter.m_targetComponent.Targetable);
				}
				// Reflection uses the amount after shields; for example 200 with a factor of 0.25
				// sends 50 back to the source.
				float reflectedAmount = finalAmount * m_currentReflectionFactor;
				if (reflectedAmount > 0)
				{
					othenCharacter.OnHitReflected(reflectedAmount, GetCharacterId());
				}
			}
			OnHitReceived(attackReport, othenCharacter);
		}

		protected virtual void OnHitReceived(AttackReport attackReport, GameCharacter characterSource)
		{

		}

		public void ShowDamageText(float damage, bool isCritical)
		{
			PopingText damageText = WelroLorPoolManager.GetFreeElement<PopingText>("PoppingText");
			m_damageString.Remove(0, m_damageString.Length);
			// Damage is rounded up before display, so 12.2 shows as 13; critical hits pop at 1.75
			// times size above the top of m_Bounds.
			float displayedDamage = (float)Math.Ceiling(damage);
			NumberFormatter.AppendNumberFormat(m_damageString, (ulong)displayedDamage, NumberFormatter.NumberFormat.BigFloatingNumber);
			Color damageColor = GetHitColor(isCritical);
			damageText.StartPoping(transform.position + new Vector3(0f, m_Bounds.max.y, 0f), m_damageString, damageColor, isCritical ? 1.75f : 1f);
		}

		public void ShowShieldText()
		{
			PopingText damageText = WelroLorPoolManager.GetFreeElement<PopingText>("PoppingText");
			m_damageString.Remove(0, m_damageString.Length);
			// Always shows 0, for shield-absorbed hits.
			m_damageString.AppendFormat("{0:F0}", 0);
			Color shieldColor = new Color(0.2f, 0.75f, 1f);
			damageText.StartPoping(transform.position + new Vector3(0f, m_Bounds.max.y, 0f), m_damageString, shieldColor, 1f);
		}

		public float GetHitTimeStamp()
		{
			return m_lastHitTimeStamp;
		}

		protected virtual void UpdateHP(float hpToAdd)
		{
			SetHP(m_currentStats.HP + hpToAdd);
		}

		protected virtual void SetHP(float hp)
		{
			// HP is clamped to 0..base HP, for example 950 + 100 with base 1000 gives 1000;
			// watchers are notified every time, even when HP is unchanged.
			m_currentStats.HP = Mathf.Clamp(hp, 0f, m_baseStats.HP);
			HealthChanged();
		}

		protected virtual Color GetHitColor(bool isCritical)
		{
			return m_hitColor;
		}

		public void Heal(float value)
		{
			// Values up to 1 are taken as a fraction of base HP (0.25 with base 400 heals 100, and
			// exactly 1 heals to full); larger values are absolute HP.
			if (value <= 1f)
			{
				value *= m_baseStats.HP;
			}
			PopingText damageText = WelroLorPoolManager.GetFreeElement<PopingText>("PoppingText");
			m_damageString.Remove(0, m_damageString.Length);
			NumberFormatter.AppendNumberFormat(m_damageString, (ulong)value, NumberFormatter.NumberFormat.BigFloatingNumber);
			damageText.StartPoping(transform.position + new Vector3(0f, m_Bounds.max.y, 0f), m_damageString, m_healColor, 1.3f);
			UpdateHP(value);
		}

		protected void HealthChanged()
		{
			// Watchers receive HP as a fraction of base HP.
			float progress = m_currentStats.HP / m_baseStats.HP;
			foreach (OnHealthChanged healthWatcher in m_healthWatcher)
			{
				healthWatcher.Invoke(progress);
			}
		}

		public virtual void StartDeath(bool playDeathAnimation)
		{
			// m_isDying is set first so the abort below, through ResetPrepareAction, neither
			// reattaches the reflect VFX nor registers a teleporting character as targetable
			// again.
			m_isDying = true;
			m_currentStats.HP = 0;
			((ICharacterCommandsCallbacks)this).AbortAction();
			ResetActions();
			StopReflect();
			// The controller is disabled so the body stops colliding; ReviveCompleteFunction
			// enables it again.
			m_movementComponent.Controller.enabled = false;
			m_afflictionComponent.Reset();
			m_actionAlterationComponent.Reset();
			m_buffComponent.Reset();
			m_movementComponent.Reset();
			m_shieldComponent.Reset();
			m_targetComponent.UnregisterTargetable();
			m_targetComponent.SetAITarget(null);

			// Without a death animation EndDeath runs at once; otherwise the visual calls back
			// through m_endDeathFadeFct.
			if (playDeathAnimation)
			{
				VisualComponent.StartDeath(m_endDeathFadeFct);
			}
			else
			{
				EndDeath();
			}
		}

		protected virtual void EndDeath()
		{

		}

		public virtual void StartRevive(ref ActionParams actionParams)
		{
			// The revive action is started only if one is set; HP is restored to full and all
			// cooldowns are reset either way.
			if (m_revive != null)
			{
				m_isFollowingTarget = false;
				SetCurrentAction(m_revive);
				m_revive.StartAction(this, out m_isFollowingTarget, m_prepareActionState == PrepareActionState.Executing, 1f);
			}
			VisualComponent.StartRevive();
			SetHP(m_baseStats.HP);
			ResetCooldowns();
		}

		/// <summary>
		/// Called from ActionCompleteFunction when the revive animation ends; it restores collision
		/// and targeting before the subclass hook.
		/// </summary>
		public void ReviveCompleteFunction()
		{
			m_movementComponent.Controller.enabled = true;
			m_targetComponent.RegisterTargetable();
			OnRevived();
		}

		protected virtual void OnRevived()
		{

		}

		/// <summary>
		/// Makes sure pools exist for both reflect VFX prefabs, each starting with 5 elements and
		/// doubling when empty; missing prefabs are skipped.
		/// </summary>
		private void CreatePoolsForReflectVfx()
		{
			GameObject reflectVfxPrefab = SingletonMonoBehaviour<InGameVFX>.Instance.ReflectVfxPrefab;
			if (reflectVfxPrefab)
			{
				const int INITIAL_POOL_SIZE = 5;
				WelroLorPoolManager._CreatePoolIfNeeded(reflectVfxPrefab, null, PoolEmptyStrategy.Extend_Double, INITIAL_POOL_SIZE);
			}

			GameObject reflectHitVfxPrefab = SingletonMonoBehaviour<InGameVFX>.Instance.ReflectHitVfxPrefab;
			if (reflectHitVfxPrefab)
			{
				const int INITIAL_POOL_SIZE = 5;
				WelroLorPoolManager._CreatePoolIfNeeded(reflectHitVfxPrefab, null, PoolEmptyStrategy.Extend_Double, INITIAL_POOL_SIZE);
			}
		}
		#region Reflect
		private ComposedVfx m_reflectVfx;
		private void StartReflect()
		{
			m_currentReflectionFactor = m_reflectionFactor;

			// The factor is applied even when the VFX singleton does not exist; only the visual is
			// skipped.
			if (!SingletonMonoBehaviour<InGameVFX>.IsCreated())
			{
				return;
			}

			GameObject reflectVfxPrefab = SingletonMonoBehaviour<InGameVFX>.Instance.ReflectVfxPrefab;
			// Attaches only when alive, reflecting and no reflect VFX is attached yet, so repeated
			// calls do not stack effects.
			if (!m_isDying && m_currentReflectionFactor > 0f && reflectVfxPrefab && m_reflectVfx == null)
			{
				PoolElement poolableVfxInstance = null;

				const string c_reflectBoneName = "Bip001_Bone_Fx_Center";
				AttachVfx<ComposedVfx>(reflectVfxPrefab,
										c_reflectBoneName,
										out poolableVfxInstance,
										out m_reflectVfx);

				m_reflectVfx.SetCompletionDelegate(ComposedVfx.s_ReturnToPoolCompleteFunc);
				m_reflectVfx.ActivateVFX();
			}
		}

		private void StopReflect()
		{
			// Zeroing the factor turns off reflection in Hit at once; the VFX is ended and
			// released.
			m_currentReflectionFactor = 0f;

			// Disable
			if (m_reflectVfx)
			{
				m_reflectVfx.EndVfx();
				m_reflectVfx = null;
			}
		}
		#endregion

		public void RegisterHealthProgressWatcher(OnHealthChanged watcher)
		{
			m_healthWatcher.Add(watcher);
			// Called immediately so the new watcher starts with the current HP fraction.
			watcher.Invoke(CurrentHPNormalized);
		}

		public void StartBuff(BuffData buff)
		{
			if (m_isDying)
			{
				return;
			}
			//GameCharacter should only deal with BuffStatEffectData
			BuffStatEffectData[] affectedStats = buff.BuffEffectsData.BuffStatEffects;

			//Damage Modifier is handled by damage logic - redundant
			if (affectedStats[3].Value != 0f)
			{
				return;
			}

			// An unstackable buff already active is ignored, so its modifiers are not added twice.
			if (buff.Unstackable && m_buffComponent.HasBuff(buff))
			{
				return;
			}

			m_buffComponent.StartBuff(buff);

			if (!buff.IsSilentBuff)
			{
				VisualComponent.StartBuff(buff);
			}

			// Array positions line up with GameStats values; each set entry is added to the
			// relative or flat totals, then current stats are rebuilt.
			for (int i = 0; i < affectedStats.Length; i++)
			{
				BuffStatEffectData statData = affectedStats[i];
				if (statData.IsSet())
				{
					GameStats stat = (GameStats)i;
					StatsComponent typedModifiers = statData.IsRelative ? m_relativeModifiers : m_flatModifiers;
					float statModifier = typedModifiers.GetStat(stat);
					typedModifiers.SetStatFromType(stat, statModifier + statData.Value);
				}
			}
			ApplyStatModifiers();
		}

		public void StopBuff(BuffData buff)
		{
			// Subtracts exactly what StartBuff added, so start and stop must be called with the
			// same buff data.
			BuffStatEffectData[] affectedStats = buff.BuffEffectsData.BuffStatEffects;
			if (!buff.IsSilentBuff)
			{
				VisualComponent.StopBuff(buff);
			}
			for (int i = 0; i < affectedStats.Length; i++)
			{
				BuffStatEffectData statData = affectedStats[i];
				if (statData.IsSet())
				{
					GameStats stat = (GameStats)i;
					StatsComponent typedModifiers = statData.IsRelative ? m_relativeModifiers : m_flatModifiers;
					float statModifier = typedModifiers.GetStat(stat);
					typedModifiers.SetStatFromType(stat, statModifier - statData.Value);
				}
			}
			ApplyStatModifiers();
		}

		/// <summary>
		/// Current stats become base × relative + flat with HP kept as it was; for example a base
		/// stat of 100, relative 1.2 and flat 10 gives 130.
		/// </summary>
		protected void ApplyStatModifiers()
		{
			// Saving previous HP
			float hp = m_currentStats.HP;

			// Reset to base, then apply modifiers
			m_currentStats.Reset(m_baseStats);
			m_currentStats.MultInPlace(m_relativeModifiers);
			m_currentStats.AddInPlace(m_flatModifiers);

			// Restoring HP
			m_currentStats.HP = hp;
		}

		public void StartSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
		{
			m_movementComponent.StartSpeedAlteration(movementAlterationData, sourceId);
		}

		public void StopSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
		{
			m_movementComponent.AbortSpeedAlteration(movementAlterationData, sourceId);
		}

		public void StartShield(ShieldData shieldData, ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate)
		{
			if(m_isDying)
			{
				return;
			}
			m_shieldComponent.StartShields(shieldData, sourceId, unregisterTargetableDelegate);
		}

		public void StopShield(ShieldData shieldData, ushort sourceId)
		{
			m_shieldComponent.StopShields(shieldData, sourceId);
		}

		public void OnCastShield(StopShield stopShieldDelegate)
		{
			m_shieldComponent.OnCastShield(stopShieldDelegate);
		}

		public virtual void OnTarget(Targetable oldTarget, Targetable target)
		{ //Do nothing, useful for player
		}

		public virtual void OnLoseTarget()
		{ 	//Do nothing, useful for player
		}


		  // Useful when checking if a character in front of another (angle depends on characters' size/radius) atm used for monster aggro detection but can be usefull for attacks which doesn't have any animations
		public float GetCharacterScale()
		{
			// This size is useful to compare distance from origin of attack and a target character position, but you should use m_attack.TargetMaxDistance.... instead
			return 2 * m_characterController.radius * m_powerFactor;
		}


		// Return a scale to scale-up hit animation effect, it could be used also for attack's effect
		public virtual float GetHitVFXScale()
		{
			return 1f;
		}

		public virtual void Despawn()
		{
			// Unlike StartDeath, movement is not reset and no death visual is played; the id is
			// kept.
			ResetChargeAction();
			ResetPrepareAction();
			m_movementComponent.Controller.enabled = false;
			m_afflictionComponent.Reset();
			m_actionAlterationComponent.Reset();
			m_buffComponent.Reset();
			m_shieldComponent.Reset();
			m_targetComponent.UnregisterTargetable();
			m_lastHitTimeStamp = 0;
		}

		public GameObject InstantiateProxy(GameObject original)
		{
			return Instantiate(original);
		}

		private Bounds GetWorldSpaceBounds()
		{
			// Moves the local bounds center by the position only; rotation and scale are not
			// applied.
			Bounds worldSpaceBounds = m_Bounds;
			worldSpaceBounds.center += transform.position;
			return worldSpaceBounds;
		}

		#region Player or Enemy base
		// Visual VFX
		//// Non-looping Complex ComposedVFX
		public void StartAnimationVfx(GameObject vfxPrefab)
		{
			ComposedVfx ignored;
			// Plays an unattached VFX at this character's position and rotation.
			StartAnimationVfx(vfxPrefab, transform, false, false, out ignored);
		}

		public void StartAnimationVfxOnBone(AnimationVfxInfo data)
		{
			// Attached VFX are stored under their data. Starting the same data again while it is
			// still attached makes Dictionary.Add throw, and EndAnimationVfxOnBone needs a
			// matching start.
			Transform reference = VisualComponent.GetAttachTransform(data.m_vfx.m_boneName);

			bool isAttached = data.m_vfx.m_isAttached;
			ComposedVfx vfx = null;

			StartAnimationVfx(data.m_vfx.m_fxObject, reference, data.m_vfx.m_useCharacterRotation, isAttached, out vfx);

			if (data.m_vfx.m_useCustomStartColor)
			{
				vfx.SetColor(data.m_vfx.m_startColor);
			}

			//If the vfx has been attached to the bone we need to keep track of it
			if (isAttached)
			{
				m_attachedAnimationVfx.Add(data, vfx);
			}
		}

		public void EndAnimationVfxOnBone(AnimationVfxInfo data)
		{
			ComposedVfx vfx = m_attachedAnimationVfx[data];
			vfx.EndVfx();
			m_attachedAnimationVfx.Remove(data);
		}

		/// <summary>
		/// Takes an instance from the pool. Attached ones are parented to the bone keeping local
		/// placement; unattached ones copy the bone's world position, the bone's or the character's
		/// rotation, and the bone's world scale.
		/// </summary>
		private void StartAnimationVfx(GameObject vfxPrefab, Transform t, bool useCharacterRotation, bool attached, out ComposedVfx vfx)
		{
			GameObject vfxInstance = WelroLorPoolManager.GetFreeElement(vfxPrefab);
			if (attached)
			{
				vfxInstance.transform.SetParent(t, false);
			}
			else
			{
				vfxInstance.transform.position = t.position;
				vfxInstance.transform.rotation = useCharacterRotation ? transform.rotation : t.rotation;
				vfxInstance.transform.localScale = t.lossyScale;
			}

			vfx = vfxInstance.GetComponent<ComposedVfx>();
			// The completion delegate returns the instance to its pool when the VFX ends.
			vfx.SetCompletionDelegate(ComposedVfx.s_ReturnToPoolCompleteFunc);
			vfx.ActivateVFX();
		}

		//// Generic VFX Attachment (can be usefull to attach instantiated vfx)
		public void DetachVfx(VfxComponentBase vfx)
		{
			vfx.Detach();
		}

		public void AttachVfx<T>(T vfxComponent, Vector3 vfxAttachmentOffsetFactor) where T : VfxComponentBase
		{
			vfxComponent.Attach(transform, GetWorldSpaceBounds(), vfxAttachmentOffsetFactor);
		}

		public void AttachVfx<T>(GameObject poolableVfxPrefab, Vector3 vfxAttachmentOffsetFactor, out PoolElement poolableVfxInstance, out T poolableVfxComponent) where T : VfxComponentBase
		{
			poolableVfxInstance = WelroLorPoolManager.GetFreeElement<PoolElement>(poolableVfxPrefab);
			poolableVfxComponent = poolableVfxInstance.GetComponent<T>();
			poolableVfxComponent.Attach(transform, GetWorldSpaceBounds(), vfxAttachmentOffsetFactor);
		}

		// Vfx want to be attached to a certain bone, it will snap each frame to the bone position
		public void AttachVfx<T>(GameObject poolableVfxPrefab, string boneName, out PoolElement poolableVfxInstance, out T poolableVfxComponent) where T : VfxComponentBase
		{
			poolableVfxInstance = WelroLorPoolManager.GetFreeElement<PoolElement>(poolableVfxPrefab);
			poolableVfxComponent = poolableVfxInstance.GetComponent<T>();

			Transform reference = VisualComponent.GetAttachTransform(boneName);
			Bounds bounds = new Bounds(reference.position, Bounds.extents);
			poolableVfxComponent.Attach(reference, bounds, Vector3.zero);
		}

		/// <summary>
		/// Detaches before returning the instance, so a pooled instance is not left parented.
		/// </summary>
		public void DetachVfx<T>(PoolElement poolableVfxInstance, T poolableVfxComponent) where T : VfxComponentBase
		{
			poolableVfxComponent.Detach();
			poolableVfxInstance.ReturnToPool();
		}
		#endregion


		public virtual void DropCoins()
		{
		}

		// Function to track player's actions for gameplay metrics
		protected virtual void TrackAttackUsed(int comboIndex)
		{

		}
		protected virtual void TrackSkillUsed(int skillIndex)
		{

		}
		protected virtual void TrackRoll()
		{

		}

		#region ICharacterAnimatorCallbacks functions implementation
		public void ActionUpdateFunction(float normalizedTime)
		{
			// Update current action if exists and not in transition
			bool animatorIsInTransition = VisualComponent.IsInTransition();
			// Animator transitions are skipped, so the action does not receive normalized time
			// from the outgoing state.
			if (m_currentAction != null && !animatorIsInTransition)
			{
				m_currentAction.OnNormalizedTimeUpdate(normalizedTime, this);
			}
		}

		public void AnimLengthFunction(float animDuration)
		{
			// Stored for the buffering windows, and used to recompute the follow when the action
			// follows its target.
			m_currentAnimationLength = animDuration;

			// Recompute following action
			if (m_isFollowingTarget && m_currentAction != null)
			{
				m_targetComponent.FollowTarget(m_currentAction, animDuration);
			}
		}

		public void ActionCompleteFunction()
		{
			float deltaTime = TimeManager.GameTimeSinceStartup - m_lastActionStartedTimer;
			// Completions within 0.1 s of a start are ignored, so the end of the previous
			// animation does not clear the action just started.
			if (deltaTime < 0.1f)
			{
				return;
			}
			if (m_currentAction != null && m_currentAction.AnimationName == ActionAnimationAlias.Revive)
			{
				ReviveCompleteFunction();
			}

			m_movementComponent.StopMovement();
			m_isFollowingTarget = false;

			bool shouldDropAction = true;
			// Starting advances to the loop; Executing ends the prepare because its triggered
			// action has completed; Looping is left alone.
			switch (m_prepareActionState)
			{
				case PrepareActionState.Starting:
					StartPrepareAction_Loop();
					break;
				case PrepareActionState.Looping:
					break;
				case PrepareActionState.Executing:
					ResetPrepareAction();
					break;
				default:
					break;
			}

			if(shouldDropAction)
			{ 
				SetCurrentAction(null);
			}

			// A charge in its Hit state ends when the follow-up skill action completes.
			if (m_chargeActionState == ChargeActionState.Hit)
			{
				ResetChargeAction();
			}
		}

		public virtual void DeathCompleteFunction()
		{
			m_isDying = false;
		}
		#endregion

		#region ICharacterAIAccessor implementation
		public MightyCharacterAction CurrentAction { get { return m_currentAction; } }
		public MightyCharacterAction RollAction { get { return m_roll; } }
		public List<MightyCharacterAction> Attacks { get { return m_attacks; } }

		public Transform GetTransform()
		{
			return gameObject.transform;
		}
		public Transform GetMainHandTransform()
		{
			return VisualComponent.MainHandTransform;
		}

		CommandsReceiver ICharacterAIAccessor.GetCommandsReceiver() { return m_commandsReceiver; }
		Targetable ICharacterAIAccessor.GetTarget() { return m_targetComponent.AITarget; }
		Targetable ICharacterAIAccessor.GetTargetable() { return m_targetComponent.Targetable; }
		bool ICharacterAIAccessor.IsAlive() { return IsAlive(); }
		bool ICharacterAIAccessor.IsActing() { return IsActing; }
		bool ICharacterAIAccessor.IsCharging() { return IsCharging; }
		bool ICharacterAIAccessor.IsPreparingSkill() { return IsPreparingSkill; }

		public Targetable GetTargetable()
		{
			return m_targetComponent.Targetable;
		}

		public TargetableSide GetCharacterSide()
		{
			return m_targetComponent.CharacterSide;
		}

		public TargetableSide GetCharacterAttackingSide()
		{
			return m_targetComponent.AttackingSide;
		}

		public StatsComponent GetCurrentStats() { return CurrentStats; }
		public ushort GetCharacterId() { return CharacterId; }

		public TargetableSide GetTargetSideFromTargetType(TargetTypes m_targetType)
		{
			// Self and Ally map to the character's own side and Enemy to its attacking side;
			// Target and unknown types throw.
			switch (m_targetType)
			{
				case TargetTypes.None:
					return TargetableSide.None;
				case TargetTypes.Self:
					return m_targetComponent.CharacterSide;
				case TargetTypes.Ally:
					return m_targetComponent.CharacterSide;
				case TargetTypes.Enemy:
					return m_targetComponent.AttackingSide;
				case TargetTypes.Target:
					throw new Exception("Unknown behaviour.");
				default:
					throw new Exception("Unknown behaviour.");
			}
		}

		public AudioComponent GetAudioComponent()
		{
			return m_audioComponent;
		}

		public virtual bool StartSkill(ref ActionParams actionParams)
		{
			return ((ICharacterCommandsCallbacks)this).StartAction(ref actionParams);
		}

		bool ICharacterCommandsCallbacks.StartAction(ref ActionParams actionParams)
		{
			// Rejects a second start at the same game timestamp as the last one.
			if (TimeManager.GameTimeSinceStartup - m_lastActionStartedTimer < float.Epsilon)
			{
				return false;
			}

			// Actions not marked always-cast are buffered instead of started when the character
			// cannot act.
			if (!actionParams.m_alwaysCast && !CanAct())
			{
				StartBufferingAction(actionParams);
				return false;
			}

			MightyCharacterAction action = null;
			float animationSpeed = 1f;

			ActionType actionType = actionParams.m_actionType;
			int skillIndex = actionParams.m_skillIndex;

			MightyActionTrackingMarkers trackingMarkers;
			trackingMarkers.SourceType = ActionTrackingSourceType;
			trackingMarkers.IsSkill = false;

			ActionAdditionalData additionalData = new ActionAdditionalData();

			switch (actionType)
			{
				case ActionType.Attack:
					if (!actionParams.m_useSkillIndex)
					{
						// Use a local variable instead of index - instead of accessing the field 4 times (4 = 2 reads + 2 writes)
						// 2 local reads/writes and 2 field reads (actually unity is doing TimeManager.GameTimeSinceStartup = Time.time and Time.timeSinceLevelLoad which are less negligeable)
						float lastAtkTimeStamp = m_lastAtkTimeStamp;
						float currentTimeStamp = TimeManager.GameTimeSinceStartup;
						int comboIndex = m_comboIndex;
						// With the default 1 s delay, an attack 1.4 s after the last one restarts
						// at index 0, while one at 0.6 s keeps the stored index.
						if (currentTimeStamp - lastAtkTimeStamp > m_comboDelayDuration)
						{
							comboIndex = 0;
						}

						// If an action has been proceeded before sending the action to this character, then force it to activate the exact action that has been chosen
						if (m_prepareActionState == PrepareActionState.Executing)
						{
							comboIndex = m_preparedActionIndex;
						}

						action = m_attacks[comboIndex];

						TrackAttackUsed(comboIndex);

						if (IsFettered(action.ActionEffectTypes))
						{
							return false;
						}

						// The timestamp and index are stored only after the fetter check passes,
						// so a blocked attack leaves the combo unchanged.
						m_lastAtkTimeStamp = currentTimeStamp;
						m_comboIndex = comboIndex;

						// The last attack of a combo of two or more is marked as the last hit and
						// gets the crit buff; with three attacks, index 2 does this and wraps to
						// 0.
						if (m_comboIndex == m_attacks.Count - 1 && m_attacks.Count > 1)
						{
							additionalData.IsLastHit = true;
							m_automaticCritBuff.Duration = 1f;
							StartBuff(m_automaticCritBuff);
						}
						m_comboIndex = (m_comboIndex + 1) % m_attacks.Count;
					}
					else
					{
						action = m_attacks[skillIndex];
						TrackAttackUsed(skillIndex);
						if (IsFettered(action.ActionEffectTypes))
						{
							return false;
						}
					}
					// Attacks animate at the action time factor; other actions keep speed 1.
					animationSpeed = ActionAlterationComponent.GetActionTimeFactor();
					
					StartAttack();
					break;
				case ActionType.Skill:
					action = m_skills[skillIndex].SkillAction;
					if (IsFettered(action.ActionEffectTypes))
					{
						return false;
					}
					trackingMarkers.IsSkill = true;
					TrackSkillUsed(skillIndex);
					OnSkillUsed(skillIndex);
					// Moves every pending start-cooldown event onto the skill action before it
					// starts; each must be a MightyActionModifier event, or the cast throws.
					while (CharacterConsumableEventsComponent.AnyConsumableEventData(CharacterConsumableEventType.StartActionCooldown))
					{
						ICharacterConsumableEventData eventData = CharacterConsumableEventsComponent.PopConsumableEventData(CharacterConsumableEventType.StartActionCooldown);
						if (eventData == null)
						{
							throw new Exception("wtf!");
						}
						ICharacterConsumableEventData_MightyActionModifier actionModifier = (ICharacterConsumableEventData_MightyActionModifier)eventData;
						action.ConsumableEventDataList.Add(actionModifier);
					}
					break;
				case ActionType.Teleport:
					{
						action = m_skills[skillIndex].SkillAction;
						if (IsFettered(action.ActionEffectTypes))
						{
							return false;
						}
						// The teleport destination is written into the action's teleport logic
						// before the action starts.
						TeleportEffectLogic teleportLogic = action.ActionEffectLogic as TeleportEffectLogic;
						teleportLogic.TeleportPosition = actionParams.m_teleportPosition;
					}
					break;
				default:
					// Any other action type falls back to the first attack.
					action = m_attacks[0];
					break;
			}

			m_lastActionStartedTimer = TimeManager.GameTimeSinceStartup;
			m_bufferedActionTime = 0f;
			SetCurrentAction(action);
			m_currentAction.SetActionTrackingMarkers(trackingMarkers);
			m_isFollowingTarget = false;
			action.AdditionalData = additionalData;

			// The prepared flag is true while a prepare is executing or a charge has just hit, so
			// the action knows it is a follow-up.
			action.StartAction(this, out m_isFollowingTarget, m_prepareActionState == PrepareActionState.Executing || m_chargeActionState == ChargeActionState.Hit, animationSpeed);

			//Hotfix: the animation proxyhas to be removed but animation proxies are going to be show up.
			if(action.AnimationName == ActionAnimationAlias.NoAnimation)
			{
				SetCurrentAction(null);
			}

			return true;
		}

		bool ICharacterCommandsCallbacks.StartRoll(ref ActionParams actionParams, Vector3 worldDirection)
		{
			// Case supported for roll actions only for now
			if (IsAlive() && CanRoll() && !m_roll.IsInCooldown())
			{
				// When leaving an attack loop with a roll, we break the combo sequence
				m_lastAtkTimeStamp = 0;

				// This as well kind of sucks, it would be way better if we updated timers in a static context so we avoid 10000 character*GetTime() obviously the
				// Unity's wrapper is the lazy option that says the same
				// http://docs.unity3d.com/462/Documentation/ScriptReference/Time.html
				m_bufferedActionTime = 0f;
				m_lastActionStartedTimer = TimeManager.GameTimeSinceStartup;
				SetCurrentAction(m_roll);
				TrackRoll();

				m_isFollowingTarget = false;
				m_currentAction.StartAction(this, out m_isFollowingTarget, m_prepareActionState == PrepareActionState.Executing, 1f);
				// Roll movement starts here and advances each frame in UpdateCurrentAction.
				m_movementComponent.Roll(worldDirection);
				return true;
			}

			StartBufferingRoll(actionParams, worldDirection);
			return false;
		}

		bool ICharacterCommandsCallbacks.MoveAction(Vector3 direction, float speed)
		{
			// Without CanTurn nothing happens; with CanTurn but not CanMove, the direction is
			// applied at zero speed so the character only turns.
			if (!CanTurn())
			{
				return false;
			}

			if (!CanMove())
			{
				speed = 0f;
			}

			m_movementComponent.MoveAction(direction, speed);
			m_bufferedActionTime = 0f; // Prevent from buffering any action
			// Moving also closes the buffer window and breaks the combo.
			m_lastAtkTimeStamp = 0;
			return true;
		}

		bool ICharacterCommandsCallbacks.TurnAction(Vector3 direction)
		{
			if (!CanTurn())
			{
				return false;
			}

			m_movementComponent.Turn(direction);
			m_bufferedActionTime = 0f; // Prevent from buffering any action
			m_lastAtkTimeStamp = 0;
			return true;
		}
		/// <summary>
		/// Lets the current action handle the abort, then clears the prepare, the charge and the
		/// current action, which also stops movement.
		/// </summary>
		void ICharacterCommandsCallbacks.AbortAction()
		{
			if (m_currentAction != null)
			{
				m_currentAction.AbortAction(this);
			}
			ResetPrepareAction();
			ResetChargeAction();
			ResetAction();
		}
		void ICharacterCommandsCallbacks.SetTarget(Targetable target)
		{
			m_targetComponent.SetAITarget(target);
		}

		void ICharacterCommandsCallbacks.StopMovement()
		{
			m_movementComponent.StopMovement();
		}

		void ICharacterCommandsCallbacks.TurnToTarget(Targetable target)
		{
			m_movementComponent.TurnToTarget(target);
		}

		const string c_defaultBoneName = "Bip001_Bone_Fx_Center";
		void ICharacterCommandsCallbacks.PlayComposedVfx(GameObject prefab, string boneName, float customDuration)
		{
			// A null or empty bone name falls back to the default attach bone.
			if (string.IsNullOrEmpty(boneName))
			{
				boneName = c_defaultBoneName;
			}

			PoolElement poolableVfxInstance;
			ComposedVfx poolableVfxComponent;
			AttachVfx<ComposedVfx>(prefab, boneName, out poolableVfxInstance, out poolableVfxComponent);

			poolableVfxComponent.SetCompletionDelegate(ComposedVfx.s_ReturnToPoolCompleteFunc);

			// A positive duration overrides the duration of every child particle system before
			// activation; zero or less keeps the prefab's timing.
			if (customDuration > 0)
			{
				ParticleSystem[] particleSystems = poolableVfxComponent.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in particleSystems)
				{
					ParticleSystem.MainModule main = ps.main;
					main.duration = customDuration;
				}
			}
			poolableVfxComponent.ActivateVFX();
		}
		#endregion

		#region Editor Only functions

		[ExecuteInEditMode]
		public void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.yellow;
			// Drawing in local space makes the gizmo follow the character's position, rotation and
			// scale.
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawWireCube(m_Bounds.center, m_Bounds.size);
		}
		#endregion

		/// <summary>
		/// Each list stays null until the first watcher of its kind registers; the notify methods
		/// skip null lists.
		/// </summary>
		private sealed class SkillWatchers
		{
			public List<OnSkillCooldownProgressChanged> SkillCooldownProgressWatchers;
			public List<OnSkillEffectProgressChanged> SkillEffectProgressWatchers;
			public List<IsSkillDisabledChanged> SkillDisabledWatchers;
			public List<OnSkillFettersChanged> SkillFettersWatchers;
		}
	}
}
