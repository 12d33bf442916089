/*
 * Runs an enemy character on top of GameCharacter, taking stats, attacks, skills, sounds and fade
 * settings from EnemyData, while a CharacterAI drives its behaviour tree. Instances are pooled:
 * OnBackFromPool reinitialises the enemy and holds AI and targeting off while the spawn animation
 * plays, and SpawnCompleteFunction turns them back on. Rewards go through two delegate slots that
 * point at the drop logic by default and at no-ops after InitializeAsSummonedEnemy; OnReturnToPool
 * restores the defaults. StartDeath stops the AI, grants rewards, raises the death event and calls
 * the summoner's callback. Despawn returns the enemy to the pool without calling the reward
 * delegate.
 */
using BehaviorDesigner.Runtime;
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace WelroLor
{
    [SelectionBase]
    [RequireComponent(typeof(GameplayElement))]
    public class Enemy : GameCharacter, ITrackedObject
    {
        #region BehaviorTree
        public ExternalBehaviorTree m_behaviour;
        /// <summary>
        /// Started and stopped around spawning, death and despawn; also receives health changes.
        /// </summary>
        private CharacterAI m_AI = new CharacterAI();
        #endregion BehaviorTree

        [SerializeField] private EnemyData m_enemyData;
        /// <summary>
        /// Initialised through PrepareRewards each time the enemy comes back from the pool.
        /// </summary>
        protected DropSource m_dropSource = new DropSource();
        /// <summary>
        /// Reused buffer of drop positions, cleared on every RewardPlayer call.
        /// </summary>
        protected List<Vector3> m_dropDestinations = new List<Vector3>();
        private GameObject m_healthBarObject;
        private EnemyHealthBar m_HealthBarComponent;

        private EnemyPoolElement m_poolElement;
        /// <summary>
        /// Set once in Awake from the data name, case-insensitively; for example "ForestBOSS" or
        /// "forestboss" both give true.
        /// </summary>
        private bool m_isBoss;

        private bool m_isSummonedEnemy = false;

        delegate void PrepareRewardsDelegate();
        delegate void RewardPlayerDelegate();

        #region "Enemy Alert"
        private GameObject m_enemyAlert;
        private Animation m_enemyAlertAnim;

        #endregion

        /// <summary>
        /// The default and summoned delegate pairs are built once in Awake; only the two current
        /// delegates below are ever invoked.
        /// </summary>
        private PrepareRewardsDelegate m_defaultPrepareRewardsDelegate;
        private RewardPlayerDelegate m_defaultRewardPlayerFunction;
        private PrepareRewardsDelegate m_summonedPrepareRewardsDelegate;
        private RewardPlayerDelegate m_summonedRewardPlayerFunction;


        private PrepareRewardsDelegate m_currentPrepareRewardsDelegate;
        private RewardPlayerDelegate m_currentRewardPlayerFunction;

        #region "Spawn"

        private MightySpawnerWave m_spawnerWave;
        private int m_spawnDataIndex;
        private SpawnedCharacterDeathDelegate m_spawnedDeathDelegate;
        /// <summary>
        /// Makes GetTrackedProgression report 1 after a despawn; cleared in Initialize.
        /// </summary>
        private bool m_hasDespawned = false;
        #endregion

        /// <summary>
        /// Removes every occurrence of this suffix from the data name; for example
        /// "Goblin_EnemyData" becomes "Goblin".
        /// </summary>
        private const string ENEMY_TYPE_REPLACE_OLD = "_EnemyData";
        private const string ENEMY_TYPE_REPLACE_NEW = "";

        private string m_enemyTypeFromEnemyData;

        /// <summary>
        /// Bone that both the health bar and the alert marker are attached to.
        /// </summary>
        private const string c_enemyTopBone = "Bip001_Bone_Fx_Top";

        public Enemy()
        {
        }

        /// <summary>
        /// Returning false makes CharacterVisualComponent take the first child of the character as
        /// its bone root.
        /// </summary>
        public override bool HasEquipment
        {
            get { return false; }
        }

        public NPCVisualComponent VisualComponent
        {
            // This cast holds because CreateVisualComponent always creates an NPCVisualComponent.
            get { return (NPCVisualComponent)m_characterVisual; }
        }

        public EnemyData EnemyData
        {
            get { return m_enemyData; }
        }

        protected override float TargetingPriority
        {
            get { return m_enemyData.m_targetPriority; }
        }

        public AnimationCurve DeathFadeAnimationCurve
        {
            get { return m_enemyData.m_deathFadeAnimCurve; }
        }

        public float DeathFadeAnimationDuration
        {
            get { return m_enemyData.m_deathFadeDuration; }
        }

        public string EnemyTypeFromEnemyData
        {
            get { return m_enemyTypeFromEnemyData; }
        }

        public override void Awake()
        {
            // All delegates are bound here once, and the current pair starts on the default reward
            // logic.
            m_defaultPrepareRewardsDelegate = PrepareRewards;
            m_defaultRewardPlayerFunction = RewardPlayer;
            m_summonedPrepareRewardsDelegate = SummonedEnemyPrepareRewards;
            m_summonedRewardPlayerFunction = SummonedEnemyRewardPlayer;
            m_currentPrepareRewardsDelegate = m_defaultPrepareRewardsDelegate;
            m_currentRewardPlayerFunction = m_defaultRewardPlayerFunction;
            m_hitColor = Color.white;
            m_poolElement = GetComponent<EnemyPoolElement>();
            m_endDeathFadeFct = EndDeath;
            m_canDespawn = true;

            base.Awake();

            m_targetComponent.SetSides(TargetableSide.Monster, TargetableSide.Human);

            InitializeEnemyData();
            CreateEnemyAlert();
            // Requires m_enemyData to be assigned, because Name is read directly.
            m_isBoss = m_enemyData.Name.ToUpper().Contains("BOSS");
        }

        public override void Initialize(bool backFromPool)
        {
            base.Initialize(backFromPool);

            // Only pooled reuse registers for return notifications and prepares rewards; the
            // reward delegate used is whichever pair is current.
            if (backFromPool)
            {
                m_poolElement.ReturnToPoolWatcher.Add(OnReturnToPool);
            }

            // Runs on every Initialize; the health bar is created only the first time.
            InitializeHealthBar();

            if (backFromPool)
            {
                m_currentPrepareRewardsDelegate();
            }

            m_AI.StartBehaviorTree();

            m_hasDespawned = false;
        }

        /// <summary>
        /// Swaps both reward delegates to no-ops, so summoned enemies prepare and drop nothing. The
        /// index and callback are kept for StartDeath.
        /// </summary>
        public virtual void InitializeAsSummonedEnemy(int spawnDataIndex = 0, SpawnedCharacterDeathDelegate deathDelegate = null)
        {
            m_isSummonedEnemy = true;
            m_currentPrepareRewardsDelegate = m_summonedPrepareRewardsDelegate;
            m_currentRewardPlayerFunction = m_summonedRewardPlayerFunction;

            m_spawnDataIndex = spawnDataIndex;
            m_spawnedDeathDelegate = deathDelegate;
        }

        protected override void CreateVisualComponent()
        {
            m_characterVisual = new NPCVisualComponent(this);
        }

        /// <summary>
        /// Resets the character.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();
            m_AI.OnReset();
            TargetComponent.SetAITarget(null);
        }

        public void OnBackFromPool()
        {
            // Initialize starts the behaviour tree, and the next two lines stop it and remove the
            // enemy from targeting. Both stay off until SpawnCompleteFunction runs after the spawn
            // animation.
            Initialize(true);
            m_AI.StopBehaviorTree();
            TargetComponent.UnregisterTargetable();
            VisualComponent.StartSpawn(m_isSummonedEnemy);
            PlaySpawnSFX();
        }

        public void OnReturnToPool(PoolElement poolElement)
        {
            // Restores the default reward pair and clears the spawn context, so the next use of
            // this instance starts as a normal enemy.
            m_currentPrepareRewardsDelegate = m_defaultPrepareRewardsDelegate;
            m_currentRewardPlayerFunction = m_defaultRewardPlayerFunction;
            //Reset Spawning Parameters
            m_spawnerWave = null;
            m_isSummonedEnemy = false;
            DetachCharacterId();

            // Unregistering is skipped while m_isDying is set.
            if (!m_isDying)
            {
                TargetComponent.UnregisterTargetable();
            }
        }

        public override string GetFamilyId()
        {
            return m_enemyData.Guid;
        }

        protected override void CreateStats(System.Random criticalRNG)
        {
            // Stats use the current level's difficulty; ResetAllStats adds the power level to it.
            m_enemyData.GenerateStats(SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.DifficultyLevel, ref m_baseStats);
            m_baseStats.SetCriticalRNG(criticalRNG);

            base.CreateStats(criticalRNG);
        }

        private void InitializeHealthBar()
        {
            // The null check means the bar is instantiated, and OnCharacterHealthChanged
            // subscribed, only once per instance, even across many pool cycles.
            if (m_healthBarObject == null)
            {
                m_healthBarObject = Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.EnemyHealthBarPrefab);
                HealthWatcher.Add(OnCharacterHealthChanged);
            }
            // Reparented and repositioned on every Initialize, 0.1 units above the top bone.
            m_healthBarObject.transform.SetParent(VisualComponent.GetAttachTransform(c_enemyTopBone));

            m_healthBarObject.transform.localPosition = new Vector3(0, 0.1f, 0);

            m_HealthBarComponent = m_healthBarObject.GetComponent<EnemyHealthBar>();
            m_HealthBarComponent.SetTarget(gameObject);
        }

        /// <summary>
        /// Forwards the same health fraction to both the bar and the AI.
        /// </summary>
        void OnCharacterHealthChanged(float newPercentage)
        {
            m_HealthBarComponent.NotifyHealthChanged(newPercentage);
            m_AI.OnCharacterHealthChanged(newPercentage);
        }

        protected override void ResetAllStats(float currentPowerLevel)
        {
            // The power level is truncated when cast to int; for example difficulty 3 with power
            // 2.7 generates stats for level 5.
            m_enemyData.GenerateStats(SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.DifficultyLevel + (int)currentPowerLevel, ref m_baseStats);
            base.ResetAllStats(currentPowerLevel);
        }

        private void InitializeEnemyData()
        {
            NavMeshAgent navMesh = GetComponent<NavMeshAgent>();
            // A NavMeshAgent that has to be added gets the character controller's radius and a
            // speed of 0; an existing agent is left as it is.
            if (null == navMesh)
            {
                navMesh = gameObject.AddComponent<NavMeshAgent>();
                navMesh.radius = m_characterController.radius;
                navMesh.speed = 0;
            }

            m_movementComponent.MaxSpeed = m_enemyData.m_maxMovementSpeed;

            BehaviorTree behaviorTree = GetComponent<BehaviorTree>();
            if (null == behaviorTree)
            {
                behaviorTree = gameObject.AddComponent<BehaviorTree>();
            }

            m_AI.InitializeBehaviorTree(behaviorTree, m_behaviour, m_commandsReceiver, m_enemyData);

            // Attacks and skills are cleared first, so rebuilding from data never duplicates
            // entries.
            m_attacks.Clear();
            for (int i = 0; i < m_enemyData.m_basicAttacks.Length; i++)
            {
                var action = CreateDerivedAction(m_enemyData.m_basicAttacks[i]);
                action.Initialize(this);
                m_attacks.Add(action);
            }

            m_skills.Clear();
            for (int i = 0; i < m_enemyData.m_skills.Length; i++)
            {
                MightyCharacterAction action = CreateDerivedAction(m_enemyData.m_skills[i]);
                MightySkill skill = new MightySkill(action);
                skill.Initialize(this, int.MinValue);
                m_skills.Add(skill);
            }

            m_afflictionComponent.InitializeAfflictionLiabilities(m_enemyData.m_AfflictionLiabilities);

            m_reflectionFactor = m_enemyData.m_reflectionFactor;

            GenerateEnemyTypeFromEnemyData();
        }

        /// <summary>
        /// Generates the type of the enemy from enemy data.
        /// </summary>
        void GenerateEnemyTypeFromEnemyData()
        {
            m_enemyTypeFromEnemyData = this.EnemyData.Name.Replace(ENEMY_TYPE_REPLACE_OLD, ENEMY_TYPE_REPLACE_NEW);
        }

        public override void ManualUpdate()
        {
            base.ManualUpdate();

            // Uses the game time delta rather than Unity's frame delta.
            float deltaTime = TimeManager.GameDeltaTime;

            m_AI.ManualUpdate(deltaTime);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Runs after the base update so the alert faces along the camera's forward each frame.
            UpdateEnemyAlert();
        }

        public override void StartDeath(bool playDeathAnimation)
        {
            // The AI is stopped before rewards are granted and before the base death logic runs.
            m_AI.StopBehaviorTree();

            m_HealthBarComponent.NotifyDeath();

            // Either drops loot or does nothing, depending on whether the enemy was summoned.
            m_currentRewardPlayerFunction();

            base.StartDeath(playDeathAnimation);

            SingletonMonoBehaviour<WelroLorSystem>.Instance.GameEvent.OnEnemyDeath(m_enemyData, m_isSummonedEnemy);

            // The summoner's callback gets this enemy's spawn index and is then cleared, so it
            // fires at most once per summoning.
            if (m_spawnedDeathDelegate != null)
            {
                m_spawnedDeathDelegate(m_spawnDataIndex);
                m_spawnedDeathDelegate = null;
            }

            PlayDeathSFX();
        }


        /// <summary>
        /// Logical death, called after animation has been played
        /// reserve to be overriden
        /// </summary>
        protected override void EndDeath()
        {
            // Audio is detached before the instance goes back to the pool; m_isDying is cleared
            // only after ReturnToPool.
            m_audioComponent.DetachAll();
            m_poolElement.ReturnToPool();

            m_isDying = false;
        }

        private void PlayDeathSFX()
        {
            // Uses the data's death sound if one is set, otherwise the game's default death sound.
            SoundData soundData = m_enemyData.m_SoundDeath;
            if (soundData != null)
            {
                m_audioComponent.Play(soundData);
            }
            else
            {
                SingletonMonoBehaviour<MightyBaseGame>.Instance.GameAudio.PlayDefaultDeath(this);
            }
        }

        protected virtual void PrepareRewards()
        {
            // A KeyNotFoundException from initialisation is swallowed, so a missing key does not
            // abort Initialize.
            try
            {
                m_dropSource.Initialize(GameplayElementType.Enemy);
            }
            catch (KeyNotFoundException)
            {
            }
        }

        private void SummonedEnemyPrepareRewards()
        {
            //do nothing
        }

        /// <summary>
        /// Destination slots cover both the enemy's own drops and collectible drops. For example, 3
        /// enemy drops plus 1 collectible gives 4 navmesh positions around the enemy. Both drop
        /// calls share that list by ref, with enemy drops first.
        /// </summary>
        protected virtual void RewardPlayer()
        {
            //AI Reward Player is executed only if character is killed
            WelroLorSystem gameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;

            //Enemy Drop
            int dropCount = m_dropSource.GetDropCount();

            //Collectible Drop
            dropCount += gameSystem.CollectibleManager.EvaluateDropCount(GameplayElementType.Enemy);

            m_dropDestinations.Clear();
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref m_dropDestinations, dropCount, transform.position);

            // Enemy Drop
            m_dropSource.DropAll(transform.position, ref m_dropDestinations);

            // Collectibles
            gameSystem.CollectibleManager.Drop(GameplayElementType.Enemy, transform.position, ref m_dropDestinations);
        }

        private void SummonedEnemyRewardPlayer()
        {
            //do nothing
        }
        #region ISpawnableDespawnable
        public override void Despawn()
        {
            base.Despawn();
            // Stops the AI and hides the health bar like a death, but grants no rewards and raises
            // no death event.
            m_AI.StopBehaviorTree();

            m_HealthBarComponent.NotifyDeath();
            m_poolElement.ReturnToPool();
            m_hasDespawned = true;
        }
        #endregion ISpawnableDespawnable

        protected override void StartAttack()
        {
            VisualComponent.EnemyAttack();
        }

        public override float GetHitVFXScale()
        {
            return m_enemyData.m_hitVFXScale;
        }

        #region IMightyActionTrackingSource
        public override MightyActionTrackingSourceType ActionTrackingSourceType
        {
            get
            {
                // Bosses are told apart only by the name check made in Awake.
                return m_isBoss ? MightyActionTrackingSourceType.Boss : MightyActionTrackingSourceType.BaseEnemy;
            }
        }
        #endregion IMightyActionTrackingSource

        protected override Color GetHitColor(bool isCritical)
        {
            return isCritical ? m_criticalHitColor : m_hitColor;
        }

        #region Spawning
        public override void Spawn(GameObject enemy, Vector3 spawnPosition, int spawnDataIndex, SpawnedCharacterDeathDelegate deathDelegate)
        {
            //Spawn VFX
            VfxComponentBase vfx = WelroLorPoolManager.GetFreeElement<VfxComponentBase>(SingletonMonoBehaviour<MightyDataManager>.Instance.SpawnedEnemyVfxPrefab, null);

            GameObject vfxObject = vfx.GetGameObject();
            vfxObject.transform.position = spawnPosition;
            vfx.ActivateVFX();

            //SpawnObject
            WelroLorPoolManager.GetFreeElement(enemy, poolElement => {
                // Runs on the pooled enemy once it is available. It gets the spawn position and
                // this spawner's wave, is marked as summoned with the caller's index and callback,
                // and is then registered with the wave for tracking.
                poolElement.transform.position = spawnPosition;
                Enemy currentEnemy = poolElement.GetComponent<Enemy>();
                if (m_spawnerWave != null)
                {
                    currentEnemy.OnSpawnedBySpawnerWave(m_spawnerWave);
                }

                currentEnemy.InitializeAsSummonedEnemy(spawnDataIndex, deathDelegate);

                if (m_spawnerWave != null)
                {
                    m_spawnerWave.RegisterTrackedObject(currentEnemy);
                }
            });
        }

        public void OnSpawnedBySpawnerWave(MightySpawnerWave wave)
        {
            m_spawnerWave = wave;
            // Scales the enemy to the wave spawner's power level.
            SetupPowerFactor(m_spawnerWave.Spawner.PowerLevel);
        }

        public override void SpawnCompleteFunction()
        {
            // Undoes the hold from OnBackFromPool: targeting and AI resume only once spawning has
            // completed.
            TargetComponent.RegisterTargetable();
            m_AI.StartBehaviorTree();

            base.SpawnCompleteFunction();
        }
#endregion Spawning

        private void PlaySpawnSFX()
        {
            SoundData soundData = m_enemyData.m_SoundSpawn;
            if (soundData != null)
            {
                m_audioComponent.Play(soundData);
            }
            else
            {
                SingletonMonoBehaviour<MightyBaseGame>.Instance.GameAudio.PlayDefaultSpawn(this);
            }
        }

        #region ITrackedObject
        public float GetTrackedProgression()
        {
            // 0 at full health and 1 at zero health; for example, 25% health remaining gives 0.75.
            // A despawn counts as complete.
            if (m_hasDespawned)
                return 1;

            return 1 - CurrentHPNormalized;
        }

        public Transform GetLinkedTransform()
        {
            return transform;
        }
        #endregion ITrackedObject

        public override void Hit(ActionEffectTypes damageType, float baseDamage, bool isCritical, ushort sourceId, float shakeFactor, bool canBeEscaped, ref AttackReport attackReport)
        {
            base.Hit(damageType, baseDamage, isCritical, sourceId, shakeFactor, canBeEscaped, ref attackReport);

            WelroLorEntitiesManager gameEntityMgr = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

            GameCharacter actionSource = gameEntityMgr.GetCharacter(sourceId);
            // Aggro is broadcast only for a known, living attacker.
            if (null == actionSource || !actionSource.IsAlive())
            {
                return;
            }
            var from = new Vector2(transform.position.x, transform.position.z);
            // Other monsters are alerted from this enemy's ground position (x, z) toward the
            // attacker's targetable.
            gameEntityMgr.SendAggroTarget(from, TargetableSide.Monster, actionSource.GetTargetable());
        }

        #region "Enemy Alert Methods"

        private void CreateEnemyAlert()
        {
            // Created once in Awake and attached 0.1 units above the top bone, the same place as
            // the health bar.
            m_enemyAlert = Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.EnemyAlertPrefab);
            m_enemyAlertAnim = m_enemyAlert.GetComponentInChildren<Animation>();
            m_enemyAlert.transform.SetParent(VisualComponent.GetAttachTransform(c_enemyTopBone));
            m_enemyAlert.transform.localPosition = new Vector3(0, 0.1f, 0);
        }

        public override void OnTarget(Targetable oldTarget, Targetable target)
        {
            // Reacts only when going from no target to a target. It plays the alert animation and
            // sound, and it spreads aggro unless the new target is itself a monster.
            if (oldTarget == null)
            {
                m_enemyAlertAnim.Play();
                m_isAlerted = true;
                VisualComponent.SetAlerted(true);
                PlayAlertSFX();
                if (target.Side != TargetableSide.Monster)
                {
                    SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.SendAggroTarget(new Vector2(transform.position.x, transform.position.z), TargetableSide.Monster, target);
                }
            }
        }

        public override void OnLoseTarget()
        {
            // The alert state is cleared only while TargetComponent still reports an AI target.
            if (TargetComponent.AITarget != null)
            {
                m_isAlerted = false;
                VisualComponent.SetAlerted(false);
            }
        }

        private void UpdateEnemyAlert()
        {
            // Copying the camera's forward keeps the marker facing the camera.
            m_enemyAlert.transform.forward = Camera.main.transform.forward;
        }

        private void PlayAlertSFX()
        {
            SoundData soundData = m_enemyData.m_SoundAlert;
            if (soundData != null)
            {
                m_audioComponent.Play(soundData);
            }
            else
            {
                SingletonMonoBehaviour<MightyBaseGame>.Instance.GameAudio.PlayDefaultAlert(this);
            }
        }

        #endregion
    }
}
