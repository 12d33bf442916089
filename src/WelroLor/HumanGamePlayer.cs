/*
 * Adds local input, HUD hooks, affix events, visual effects and tracking on top of the base
 * player. Awake creates a point light, the affix listener, the target visual and an InputMode that
 * is registered with the control manager. Initialize attaches the teleport effects before the base
 * setup runs. Combat callbacks start camera shakes, remember the last attacker for death tracking,
 * and pass hits, kills, revives, drops and skill use on to the affix listener. Floor and game
 * lifecycle methods reset buffs, shields, action and pose, and fire the on-load affix trigger
 * again.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class HumanGamePlayer : GamePlayer
    {
        private InputMode m_inputMode;
        /// <summary>
        /// Room index within the current floor. It returns to 0 on each floor load, changes through
        /// ChangeRoomIndex, and is sent with death tracking.
        /// </summary>
        private int m_currentRoomIndex;
        private TargetVisual m_currentTargetVisual;
        private AffixEventListenerComponent m_affixEventListener;
        private ComposedVfx m_teleportInVFX;
        private ComposedVfx m_teleportOutVFX;

        // These variables are used in Hit Landed
        private ushort m_latestOpponentCharacterId;
        /// <summary>
        /// Enemy type of the latest attacker. It is null when that attacker wasn't found or wasn't
        /// an Enemy, and it is sent with the death event.
        /// </summary>
        private string m_latestOpponentEnemyType;
        /// <summary>
        /// Called with the damage of each landed hit, in registration order. There is no way to
        /// remove an entry.
        /// </summary>
        private List<OnPlayerHitLanded> m_playerHitLandedWatchers = new List<OnPlayerHitLanded>();

        [System.NonSerialized]
        public readonly PlayerHudDelegates HUD_Delegates;

        public HumanGamePlayer()
        {
            HUD_Delegates = new PlayerHudDelegates();
        }

        /// <summary>
        /// Holds one multicast delegate slot per HudDelegateTypes value. Count only sizes the array
        /// and is not itself a valid type.
        /// </summary>
        public class PlayerHudDelegates
        {
            public enum HudDelegateTypes
            {
                StartHighlightSkillButtons,
                StopHighlightSkillButtons,
                Count
            }

            private const int c_nbDelegateTypes = (int)HudDelegateTypes.Count;

			private System.Action[] m_delegates = new System.Action[c_nbDelegateTypes];

			public void RegisterDelegate(HudDelegateTypes delegateType, System.Action delegateFunctor)
			{
				int enumAsInt = (int)delegateType;
                // Any value outside 0 to Count-1 throws, including Count itself and other integers
                // cast to the enum.
                if(enumAsInt < 0 || enumAsInt >= c_nbDelegateTypes)
                    throw new System.ArgumentOutOfRangeException(delegateType + " is not a valid HudDelegateTypes");
				// Handlers are combined. Registering the same handler twice makes it run twice on
				// each trigger.
				m_delegates[enumAsInt] += delegateFunctor;
			}

			public void UnRegisterDelegate(HudDelegateTypes delegateType, System.Action delegateFunctor)
			{
				int enumAsInt = (int)delegateType;
                if(enumAsInt < 0 || enumAsInt >= c_nbDelegateTypes)
                    throw new System.ArgumentOutOfRangeException(delegateType + " is not a valid HudDelegateTypes");
				// Removes the last matching registration. Removing a handler that was never added
				// leaves the slot unchanged.
				m_delegates[enumAsInt] -= delegateFunctor;
			}

			public void TriggerDelegate(HudDelegateTypes delegateType)
			{
				int enumAsInt = (int)delegateType;
                if(enumAsInt < 0 || enumAsInt >= c_nbDelegateTypes)
                    throw new System.ArgumentOutOfRangeException(delegateType + " is not a valid HudDelegateTypes");
				// Triggering a type with no registered handlers does nothing.
				m_delegates[enumAsInt]?.Invoke();
			}
        }

        public InputMode InputMode => m_inputMode;
        public int CurrentRoomIndex => m_currentRoomIndex;
        public AffixEventListenerComponent AffixEventListener => m_affixEventListener;

        public override void Awake()
        {
            base.Awake();
            CreatePointLight();
            m_affixEventListener = new AffixEventListenerComponent(this);
            m_currentTargetVisual = new TargetVisual();
            m_currentRoomIndex = 0;
            // InputMode wraps m_commandsReceiver and is built after base.Awake has run.
            m_inputMode = new InputMode(m_commandsReceiver);
            Singleton<ControlManager>.Instance.AddControllable(m_inputMode);
        }

        public override void Initialize(bool backFromPool = false)
        {
            // Both teleport effects are attached to this transform and kept in fields for
            // StartTeleportInVFX and StartTeleportOutVFX.
            ComposedVfx.AttachComposedVFX(SingletonMonoBehaviour<InGameVFX>.Instance.HeroTeleportIn, transform, out m_teleportInVFX);
            ComposedVfx.AttachComposedVFX(SingletonMonoBehaviour<InGameVFX>.Instance.HeroTeleportOut, transform, out m_teleportOutVFX);
            base.Initialize(backFromPool);
        }
        
        protected override void OnGearEquipped(Gear gear)
        {
            base.OnGearEquipped(gear);
            // Only gear that has an affix with a level above zero plugs it. Gear with a level 0
            // affix adds nothing.
            if(gear.HasAffix && gear.AffixLevel > 0)
            {
                AffixEventListener.PlugAffix(gear.AffixGUID, gear.AffixLevel);
            }
        }

        public void OnStartGame()
        {
            // Fires the on-load affix trigger when the game starts. OnFloorLoaded and OnRevived
            // fire it again later.
            AffixEventListener.Trigger_OnLoad();
        }

        public void OnPetCreated(PetData petData)
        {
            if(petData.AffixDefinition != null)
            {
                // Pet affixes are plugged at level 0, unlike gear affixes, which need a positive
                // level.
                AffixEventListener.PlugAffix(petData.AffixDefinition, 0);
            }
        }

        private void CreatePointLight()
        {
            // The light sits at the player's origin and is stored on the data manager as its
            // PointLight. Each Awake replaces that stored reference.
            GameObject pointLightObject = new GameObject("PointLight");
            pointLightObject.transform.SetParent(transform);
            pointLightObject.transform.localPosition = Vector3.zero;
            Light pointLight = pointLightObject.AddComponent<Light>();
            pointLight.type = LightType.Point;
            pointLight.shadows = LightShadows.None;
            pointLight.bounceIntensity = 0f;
            pointLight.intensity = 1f;
            pointLightObject.transform.localPosition = Vector3.zero;
            SingletonMonoBehaviour<MightyDataManager>.Instance.PointLight = pointLight;
        }
		
        public void OnBeforeFloorLoaded()
        {
            // Buffs and shields are cleared before the next floor loads. Afflictions and stats are
            // left as they are.
            m_buffComponent.Reset();
            m_shieldComponent.Reset();
        }

        public void OnFloorLoaded(Vector3 startPosition, Quaternion startOrientation)
        {
            // Action and visual state are reset and the animator weapon type is reapplied before
            // the player is placed at the start pose in room 0.
            ResetAction();
			VisualComponent.Reset();
            VisualComponent.SetAnimatorWeaponType();
            transform.position = startPosition;
            transform.rotation = startOrientation;
            m_currentRoomIndex = 0;
            AffixEventListener.Trigger_OnLoad();
        }

        public void OnPrepareEndGame()
        {
            // OnReset runs first, then HP is restored to the base stats' HP.
            OnReset();
            SetHP(BaseStats.HP);
        }

        public override void StartDeath(bool playDeathAnimation)
        {
            // Base death handling runs first, then the game, audio and game event notifications,
            // then tracking.
            base.StartDeath(playDeathAnimation);

            SingletonMonoBehaviour<MightyBaseGame>.Instance.OnPlayerDeathStarted();

            SingletonMonoBehaviour<MightyBaseGame>.Instance.GameAudio.PlayPlayerDeath(this);
            SingletonMonoBehaviour<WelroLorSystem>.Instance.GameEvent.OnPlayerDeath();

            // Send tracking event
            MightyBaseGame baseGame = SingletonMonoBehaviour<MightyBaseGame>.Instance;
            // The main-hand gear's type gives the playstyle reported in the event.
            Gear gear = EquipmentComponent.GearEquipment[GearSlot.MainHand];
            GearPlaystyle gearPlaystyle = GearSystemData.GetPlaystyleFromGearType(gear.EquipmentType);
            MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
            int metascore = (int)profile.Metascore;
            int kingdomLevel = profile.Experience.CurrentLevel;

            // Sends the next floor index to load, the current room, HP truncated to int, metascore
            // and kingdom level, and the last attacker's enemy type, which may be null.
            MightyTrackingManager.DeathEvent(SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.LevelID, baseGame.NextFloorIndexToLoad,
                CurrentRoomIndex, gearPlaystyle, baseGame.GameMode, (int)BaseStats.HP, metascore, kingdomLevel, m_latestOpponentEnemyType);
        }

        public override void DeathCompleteFunction()
        {
            // The game is told that death is complete before the base finishes it.
            SingletonMonoBehaviour<MightyBaseGame>.Instance.OnPlayerDeathComplete();
            base.DeathCompleteFunction();
        }

        public void ChangeRoomIndex(int index)
        {
            m_currentRoomIndex = index;
        }

        public void StartTeleportOutVFX()
        {
			VisualComponent.SetEquipmentVisible(false);
            m_teleportOutVFX.ActivateVFX();
        }

        public void StartTeleportInVFX()
        {
			VisualComponent.SetEquipmentVisible(true);
            m_teleportInVFX.ActivateVFX();
        }

        public override void ManualUpdate()
        {
            base.ManualUpdate();

            Targetable currentTarget = m_targetComponent.CurrentTarget;
            m_currentTargetVisual.UpdateCurrentTarget(currentTarget);
            // The player counts as alerted whenever the targeting component has any current
            // target. The visual mirrors this flag each update.
            m_isAlerted = currentTarget != null;
			VisualComponent.SetAlerted(m_isAlerted);            
        }

        private void StartCameraShake(float shakeFactor)
        {
            CameraManager cameraManager = SingletonMonoBehaviour<CameraManager>.Instance;
            // A shake starts only when none is running, so shakes from close hits don't overlap or
            // restart one another.
            if (!cameraManager.IsShaking())
            {
                GameData gameData = MightyBaseGame.GameData;
                SingletonMonoBehaviour<CameraManager>.Instance.StartCameraEffect(CameraEffectType.Shake, new ShakeEffectData(shakeFactor, gameData.m_baseShakeDamping, gameData.m_baseShakeDuration));
            }
        }

        public override void NotifyActionEffectActivation(ActionEffect effect)
        {
            // Only attack effects with a positive cast shake factor shake the camera. Every other
            // effect is ignored.
            var attack = effect as AttackEffect;
            if(attack != null && attack.m_onCastShakeFactor > 0f)
            {
                StartCameraShake(attack.m_onCastShakeFactor);
            }
        }

        public override void SpawnCompleteFunction()
        {
            // The game is told the intro is complete before the base spawn completion runs.
            SingletonMonoBehaviour<MightyBaseGame>.Instance.IntroComplete();
            base.SpawnCompleteFunction();
        }

        public void RegisterHitLandedWatcher(OnPlayerHitLanded callback)
        {
            // Nothing stops duplicates, so a callback registered twice is called twice per hit.
            m_playerHitLandedWatchers.Add(callback);
        }


        public override void OnHitSustained(ushort sourceId)
        {
            // Store the last attack source id: To be used in OnHitLanded
            m_latestOpponentCharacterId = sourceId;

            // If the attacker isn't found or isn't an Enemy, the stored enemy type becomes null.
            GameCharacter opponent = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(m_latestOpponentCharacterId);
            var isEnemy = opponent && opponent is Enemy;

            // Store the last source enemy type
            m_latestOpponentEnemyType = isEnemy ? ((Enemy)opponent).EnemyTypeFromEnemyData : null;
        }

        public override void OnHitLanded(float damage, int hitCount, bool isCritical, bool isOpponentDead, float shakeFactor, GameCharacter hitTarget, AttackReport attackReport)
        {
            float factor = -1;
            bool playerBuffed = m_buffComponent.IsBuffed(GameStats.STR, ref factor);
            if(shakeFactor > 0)
            {
                GameData gameData = MightyBaseGame.GameData;
                // Shake = (critical or regular base factor) × STR boost if STR is buffed × the
                // incoming shakeFactor. For example, base 0.5, boost 1.5 and shakeFactor 2 give
                // 1.5.
                float damageShakeFactor = isCritical ? gameData.m_baseShakeFactorCriticalHit : gameData.m_baseShakeFactorRegularHit;
                damageShakeFactor = playerBuffed ? damageShakeFactor * gameData.m_boostFactorSTRBuff : damageShakeFactor;
                StartCameraShake(damageShakeFactor * shakeFactor);
            }

            // Base handling runs before the affix triggers, which fire in this order: combo last
            // hit, enemy hit, then enemy killed.
            base.OnHitLanded(damage, hitCount, isCritical, isOpponentDead, shakeFactor, hitTarget, attackReport);
            if(attackReport.ActionAdditionalData.IsLastHit)
            {
                AffixEventListener.Trigger_OnComboLastHit(hitTarget);
            }
            AffixEventListener.Trigger_OnEnemyHit(hitTarget);
            if(isOpponentDead)
            {
                AffixEventListener.Trigger_OnEnemyKilled(hitTarget);
            }

            // Watchers get only the damage, after all affix triggers. Registering a watcher from
            // inside a callback changes the list during this loop and makes it throw.
            foreach(OnPlayerHitLanded callback in m_playerHitLandedWatchers)
            {
                callback(damage);
            }
        }

        protected override void OnHitReceived(AttackReport attackReport, GameCharacter characterSource)
        {
            base.OnHitReceived(attackReport, characterSource);
            // The player-hit trigger fires on every received hit. The player-killed trigger fires
            // as well only when the report marks a killing blow.
            AffixEventListener.Trigger_OnPlayerHit(characterSource);
            if(attackReport.IsKillingBlow)
            {
                AffixEventListener.Trigger_OnPlayerKilled(characterSource);
            }
        }

        protected override void OnRevived()
        {
            base.OnRevived();
            // On revive, the revived trigger fires first, then the on-load trigger, as at floor
            // load.
            AffixEventListener.Trigger_OnRevived();
            AffixEventListener.Trigger_OnLoad();
        }

        public void OnCollect(Drop drop)
        {
            AffixEventListener.Trigger_OnCollectedDrop(drop);
        }

        protected override void OnSkillUsed(int skillIndex)
        {
            base.OnSkillUsed(skillIndex);
            // The index is passed as text. Index 2, for example, becomes "[skill index] 2".
            AffixEventListener.Trigger_OnSkillUsed("[skill index] " + skillIndex);
            
        }

        protected override void TrackAttackUsed(int comboIndex)
        {
            SingletonMonoBehaviour<MightyBaseGame>.Instance.TrackCombo(comboIndex);
        }

        protected override void TrackSkillUsed(int skillIndex)
        {
            MightyGlobalData globalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;
            // The skill is read from the profile's equipped skills using the same index. It is
            // reported with the main-hand playstyle, floor, level ID and game mode.
            SkillData skillData = globalData.PlayerProfile.EquippedSkills[skillIndex];

            EmptyMightyLevel currentLevel = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
            Gear gear = EquipmentComponent.GearEquipment[GearSlot.MainHand];
            GearPlaystyle gearPlaystyle = GearSystemData.GetPlaystyleFromGearType(gear.EquipmentType);
            MightyTrackingManager.SkillUsedEvent(skillData.Name, skillData.m_level, currentLevel.CurrentFloorIndex, SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.LevelID, gearPlaystyle, globalData.CurrentLevelDesc.GameMode);

        }

        protected override void TrackRoll()
        {
            SingletonMonoBehaviour<MightyBaseGame>.Instance.TrackRoll();
        }

        public override MightyActionTrackingSourceType ActionTrackingSourceType
        {
            get
            {
                return MightyActionTrackingSourceType.Player;
            }
        }
    }
}
