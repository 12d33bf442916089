/*
 * Builds a player character from the assigned player info. Awake creates the roll and revive
 * actions and sets up targeting before Initialize runs. Initialize then attaches equipped gear
 * visuals, builds skills from the equipped skill data, recomputes base stats from the equipment,
 * readies the roll and revive actions and loads shared affliction liabilities, all before the base
 * initialization. OnRetry resets cooldowns, action, buffs, afflictions, shields and stats but does
 * not rebuild gear or skills.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Hero character built from a WelroLorPlayerInfo, which must be assigned before Initialize
	/// because gear, skills and stats are all read from it.
	/// </summary>
	public class GamePlayer : GameCharacter
	{
		private const string ACTIONS_PATH = "Data/Actions/";
		private WelroLorPlayerInfo m_playerInfo;

		public override bool HasEquipment => true; // player REQUIRE an equipped weapon

		public WelroLorPlayerInfo PlayerInfo
		{
			get
			{
				return m_playerInfo;
			}
			set
			{
				m_playerInfo = value;
			}
		}

		public override void Awake()
		{
			m_hitColor = Color.red;
			// Roll and revive actions are created here, before base.Awake, but they are only
			// initialized later in InitializePlayerSpecificActions during Initialize.
			m_roll = CreateDerivedAction(Resources.Load<MightyActionData>("Data/Actions/Roll"));
			m_revive = CreateDerivedAction(Resources.Load<MightyActionData>("Data/Actions/ReviveShockwave"));
			base.Awake();
			m_targetComponent.Targetter.SetRefreshTargetDelegate(RefreshTarget);
			// The player is on the Human side. The flags are combined bitwise, so both monsters
			// and destructibles are valid targets.
			m_targetComponent.SetSides(TargetableSide.Human, TargetableSide.Monster | TargetableSide.Destructible);
			m_targetComponent.SetDistances(7f, 10f);
			m_Bounds.center = new Vector3(0f, 1f, 0f);
			m_Bounds.extents = new Vector3(0.5f, 1f, 0.5f);
		}

		public override void Initialize(bool backFromPool = false)
		{
			// The order matters: visuals and attacks first, then skills and stats, and
			// base.Initialize last, so the base setup runs after the skill list and stats are
			// built.
			ParsePlayerInfoVisuals();
			InitializeSkills();
			InitializeStats();
			InitializePlayerSpecificActions();
			InitializeAfflictionLiabilities();
			base.Initialize(backFromPool);
		}

		public virtual void OnRetry()
		{
			ResetCooldowns();
			ResetAction();
			m_buffComponent.Reset();
			m_afflictionComponent.Reset();
			m_shieldComponent.Reset();
			ResetAllStats(m_convertedPowerLevel);
			HealthChanged();
			m_lastHitTimeStamp = 0f;
		}

		/// <summary>
		/// Returns true (refresh) while the player moves, or whenever the target is a destructible.
		/// A standing player keeps a non-destructible target.
		/// </summary>
		public bool RefreshTarget(Targetable target)
		{
			if(m_movementComponent.IsMoving || target.Side == TargetableSide.Destructible)
				return true; // We should probably refresh the target, because we are moving and the player's pace is not the same as the target

			return false;
		}

		private void InitializeStats()
		{
			// Stats are cleared, every non-null gear piece goes into its own slot, and then the
			// stats are reset again from the equipment's stats.
			m_baseStats.Reset();
			Gear[] equippedStuff = m_playerInfo.EquippedStuff;
			foreach(Gear gear in equippedStuff)
			{
				if(gear != null)
				{
					m_characterEquipment.EquipStuff(gear.GearSlot, gear);
					// This is a hook called once per non-null gear piece. HumanGamePlayer uses it
					// to plug gear affixes.
					OnGearEquipped(gear);
				}
			}

			m_baseStats.Reset(m_characterEquipment.EquipmentStats);
		}

		protected virtual void OnGearEquipped(Gear gear)
		{
		}

		protected override void CreateStats(System.Random criticalRNG)
		{
			// A new StatsComponent is created on every call and given the critical RNG before
			// base.CreateStats runs.
			m_baseStats = new StatsComponent();
			m_baseStats.SetCriticalRNG(criticalRNG);
			base.CreateStats(criticalRNG);
		}

		protected override void UpdateHP(float hp)
		{
			base.UpdateHP(hp);
			// Any HP update that leaves the player not alive starts death with the animation.
			if(!IsAlive())
			{
				StartDeath(true);
			}
		}

		public void SetCharacterAnimator(RuntimeAnimatorController controller)
		{
			VisualComponent.SetCharacterAnimator(controller);
		}

		public override bool StartSkill(ref ActionParams actionParams)
		{
			// When a skill can't be cast yet, the request is buffered with a 0.6 window and false
			// is returned, so the current action keeps running.
			if(CanCastSkill())
			{
				VisualComponent.ResetAction();
				return ((ICharacterCommandsCallbacks)this).StartAction(ref actionParams);
			}
			else
			{
				StartBufferingAction(actionParams, 0.6f);
				return false; // do not stop previous action
			}
		}

		public void AddCommandsEmitter(CommandsEmitter[] commandsEmitters)
		{
			// Each emitter registers this player's command receiver, so several emitters can drive
			// the same receiver.
			for(int i = 0; i < commandsEmitters.Length; ++i)
			{
				commandsEmitters[i].RegisterCommandsReceiver(m_commandsReceiver);
			}
		}

		private void InitializePlayerSpecificActions()
		{
			m_roll.Initialize(this);
			m_revive.Initialize(this);
		}

		public void Revive()
		{
			m_commandsReceiver.NotifyRevive();
		}

		protected override void OnWeaponEquipped(GearType gearType)
		{
			// The attack list is replaced, not extended: it gets one derived action per action
			// data that the data manager lists for this weapon type, in the same order.
			var actionsForWeapon = SingletonMonoBehaviour<MightyDataManager>.Instance.GetActionsForWeapon(gearType);
			m_attacks = new System.Collections.Generic.List<MightyCharacterAction>(actionsForWeapon.Count);
			for(int i = 0; i < actionsForWeapon.Count; ++i)
			{
				MightyActionData actionData = actionsForWeapon[i];
				MightyCharacterAction attack = CreateDerivedAction(actionData);
				m_attacks.Add(attack);
			}
			base.OnWeaponEquipped(gearType);
		}

		private void ParsePlayerInfoVisuals()
		{
			Gear[] equippedStuff = m_playerInfo.EquippedStuff;
			for(int i = 0; i < equippedStuff.Length; ++i)
			{
				Gear gear = equippedStuff[i];
				if(gear != null)
				{
					// CanAttachVisual receives the whole equipped array, so whether one piece's
					// visual is attached can depend on the other equipped gear.
					bool attachVisual = CanAttachVisual(equippedStuff, gear);
					EquipStuff(gear, attachVisual);
				}
			}

			// Initializes whatever attacks m_attacks holds once all gear has been equipped.
			for(int i = 0; i < m_attacks.Count; ++i)
			{
				m_attacks[i].Initialize(this);
			}
		}

		private void InitializeAfflictionLiabilities()
		{
			m_afflictionComponent.InitializeAfflictionLiabilities(SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.m_gamePlayerCommonAfflictionLiabilities);
		}

		private void InitializeSkills()
		{
			for(int i = 0; i < m_playerInfo.EquippedSkills.Length; i++)
			{
				SkillData skillData = m_playerInfo.EquippedSkills[i];
				// Empty skill slots are skipped. Each created skill is still initialized with its
				// slot index i.
				if(skillData == null)
					continue;

				// The skill data is loaded before its ActionData is read to create the action.
				skillData.Load();
				MightyCharacterAction skillAction = this.CreateDerivedAction(skillData.ActionData);
				MightySkill skill = new MightySkill(skillAction);
				skill.Initialize(this, i);
				skill.RegisterIndexedSkillCooldownProgressWatcher(NoticeSkillCooldownProgressChanged);
				skill.RegisterIndexedSkillEffectProgressWatcher(NoticeSkillsEffectProgressChanged);

				m_skills.Add(skill);
			}
		}

		protected override float GetSkillProgress(int skillIndex)
		{
			return m_skills[skillIndex].SkillAction.GetCooldownProgress();
		}


		protected override bool IsSkillActive(int skillIndex)
		{
			// A skill counts as active only when the current action is that exact action instance,
			// compared by reference.
			return ReferenceEquals(m_currentAction, m_skills[skillIndex].SkillAction);
		}

		public override MightyActionTrackingSourceType ActionTrackingSourceType
		{
			get
			{
				// HumanGamePlayer overrides this and reports Player instead.
				return MightyActionTrackingSourceType.Summon;
			}
		}
	}
}
