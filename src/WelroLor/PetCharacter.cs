/*
 * Builds and runs a pet that follows the game through animator triggers, a rim-colour flash and
 * direct movement. CreatePetCharacter makes the object and calls SwitchVisual, which instantiates
 * the model, its optional effect, animator and renderer. OnStartLevel, which needs the animator
 * and must come before OnFloorLoaded, then adds a targetable, a non-moving nav mesh agent, a
 * behaviour tree and a commands receiver. Of the command callbacks, only movement, turning and
 * target setting do anything; action, skill, roll, charge and prepare requests return false.
 * m_isActing, set by revive and victory and cleared when the Revive or Collect animation state
 * completes, blocks moving and turning. ManualUpdate fades the rim colour back after a collect.
 */
using Rendavio;
using System.Collections.Generic;

namespace WelroLor
{
    public sealed class PetCharacter : UnityEngine.MonoBehaviour, ICharacterCommandsCallbacks, ICharacterAIAccessor
    {
        /// <summary>
        /// Applied in the player's frame: the revive spot is 2.1 m behind the human player, and the
        /// victory spot is 1 m to the right and 1.1 m up.
        /// </summary>
        private static readonly UnityEngine.Vector3 c_reviveOffset = new UnityEngine.Vector3(0.0f, 0.0f, -2.1f);
        private static readonly UnityEngine.Vector3 c_victoryOffset = new UnityEngine.Vector3(1f, 1.1f, 0.0f);

        /// <summary>
        /// A bone name equal to this attaches the effect to the model root instead of searching for
        /// a child.
        /// </summary>
        private const string c_defaultBoneName = "None";

        private CommandsReceiver m_commandsReceiver;

        private Targetable m_targetable;
        private Targetable m_currentTarget;

        private BehaviorDesigner.Runtime.BehaviorTree m_behaviorTree;

        private UnityEngine.AI.NavMeshAgent m_navMeshAgent;

        /// <summary>
        /// Scales every MoveAction step; it is replaced by the pet data in OnStartLevel.
        /// </summary>
        private float m_maxSpeed = 1f;

        private bool m_isActing;

        private UnityEngine.Animator m_animator;

        private UnityEngine.GameObject m_visual;
        private UnityEngine.Renderer m_renderer;
        private ComposedVfx m_vfx;

        private List<StateCompleteNotifier> m_notifiers = new List<StateCompleteNotifier>();

        private static class MaterialParameters
        {
            public const string RimColor = "_RimLightColor";
        }

        private static class PetAnimationParameters
        {
            public const string MoveSpeed = "MoveSpeed";
            public const string Revive = "Revive";
            public const string Collect = "Collect";
            public const string Victory = "Victory";
            public const string ActionNormTime = "ActionNormTime";
        }

        private static class PetAnimationStates
        {
            public const string Revive = "Revive";
            public const string Victory = "Victory";
            public const string Collect = "Collect";
         }

        /// <summary>
        /// The current rim colour and the colour it damps toward; UpdateRim applies it only while
        /// the two differ.
        /// </summary>
        private UnityEngine.Color m_rimColor = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);
        private UnityEngine.Color m_rimColorTarget = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);
        private float m_rimDampingFactor = 1f;

        /// <summary>
        /// Flash colours start with alpha 2 and fade toward the same colour with alpha 0.
        /// </summary>
        private UnityEngine.Color m_collectLootRimColor = new UnityEngine.Color(0f, 0.6f, 0.8f, 2f);
        private UnityEngine.Color m_collectGoldRimColor = new UnityEngine.Color(1f, 1f, 0.0f, 2f);
        private float m_collectDampingFactor = 0.2f;

        public static PetCharacter CreatePetCharacter(PetData data, UnityEngine.Material material, UnityEngine.Transform parent = null, float vfxScale = 1f)
        {
            var go = new UnityEngine.GameObject("Pet");
            go.transform.SetParent(parent, false);

            PetCharacter petCharacter = go.AddComponent<PetCharacter>();
            petCharacter.SwitchVisual(data, material, vfxScale);
            return petCharacter;
        }

        public void SwitchVisual(PetData data, UnityEngine.Material mat, float vfxScale = 1f)
        {
            // DestroyImmediate also removes the old model's effect, animator and renderer, which
            // are all re-fetched below.
            if (m_visual)
            {
                UnityEngine.Object.DestroyImmediate(m_visual);
                m_visual = null;
            }

            m_visual = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(data.Visual);
            m_visual.transform.SetParent(transform, false);

            UnityEngine.GameObject prefab = data.Vfx.m_fxObject;
            if(prefab != null)
            {
                // Example: a bone name of "None" parents the effect to the model root; any other
                // name is looked up anywhere below the root.
                UnityEngine.Transform parent = data.Vfx.m_boneName == c_defaultBoneName ? m_visual.transform : TransformDeepChildExtension.FindDeepChild(m_visual.transform, data.Vfx.m_boneName);
                UnityEngine.GameObject vfx = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(prefab, parent, false);
                vfx.transform.localScale = UnityEngine.Vector3.one * vfxScale;
                for(int iChild = 0; iChild < vfx.transform.childCount; ++iChild)
                {
                    var child = vfx.transform.GetChild(iChild);
                    // Only direct children are scaled, and their local scale multiplies with the
                    // root's, so vfxScale 2 gives a child 4 times its prefab size relative to the
                    // pet.
                    child.localScale = UnityEngine.Vector3.one * vfxScale;
                }
                // Assumes the effect prefab root carries a ComposedVfx; the start colour is
                // overridden only when the data asks for it.
                m_vfx = vfx.GetComponent<ComposedVfx>();
                if (data.Vfx.m_useCustomStartColor)
                {
                    m_vfx.SetColor(data.Vfx.m_startColor);
                }
                m_vfx.ActivateVFX();
            }

            m_animator = m_visual.GetComponent<UnityEngine.Animator>();
            // Keeps the animator running when the pet is off screen, so state-complete
            // notifications still arrive.
            m_animator.cullingMode = UnityEngine.AnimatorCullingMode.AlwaysAnimate;

            // The rim colour is written to this renderer's material, so the model needs a
            // SkinnedMeshRenderer.
            m_renderer = m_visual.GetComponentInChildren<UnityEngine.SkinnedMeshRenderer>();
            m_renderer.material = mat;
        }

        public void OnStartLevel(PetData data)
        {
            // Each call adds another receiver and, below, another Targetable, NavMeshAgent and
            // BehaviorTree component.
            m_commandsReceiver = new CommandsReceiver(this);

            m_animator.runtimeAnimatorController = data.GameAnimationController;

            m_notifiers.Clear();

            StateCompleteNotifier[] notifiers = m_animator.GetBehaviours<StateCompleteNotifier>();
            for (int i = 0; i < notifiers.Length; ++i)
            {
                var notifier = notifiers[i];
                // Only Revive and Collect clear m_isActing when they finish; Victory does not, so
                // the pet keeps ignoring moves after OnVictory.
                switch (notifier.StateName) {
                    case PetAnimationStates.Revive:
                    case PetAnimationStates.Collect:
                        notifier.StateCompleteFct = new StateCompleteFunction(OnActionCompleted);
                        break;
                }
            }

            m_maxSpeed = data.MaxSpeed;

            m_targetable = gameObject.AddComponent<Targetable>();
            m_targetable.Initialize(TargetableSide.Human, 0f, 0f);

            m_navMeshAgent = gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
            m_navMeshAgent.radius = data.Radius;
            // Speed 0 keeps the agent from moving the pet; position comes from MoveAction or from
            // Warp.
            m_navMeshAgent.speed = 0f;
            m_navMeshAgent.obstacleAvoidanceType = UnityEngine.AI.ObstacleAvoidanceType.NoObstacleAvoidance;
            // In Unity, 99 is the lowest avoidance importance, so other agents do not give way to
            // the pet.
            m_navMeshAgent.avoidancePriority = 99;

            m_behaviorTree = gameObject.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            m_behaviorTree.ExternalBehavior = data.ExternalBehavior;
            // The tree is started explicitly by StartBehaviorTree and restarts itself each time it
            // completes.
            m_behaviorTree.StartWhenEnabled = false;
            m_behaviorTree.RestartWhenComplete = true;
            StartBehaviorTree();
        }

        public void OnFloorLoaded(UnityEngine.Vector3 startPosition, UnityEngine.Quaternion startOrientation)
        {
            transform.rotation = startOrientation;
            // The path is cleared before warping so the agent does not resume a route from the old
            // spot.
            m_navMeshAgent.ResetPath();
            m_navMeshAgent.Warp(startPosition);
        }

        public void StartTeleportOutVFX()
        {
            m_renderer.enabled = false;
            if (m_vfx)
            {
                m_vfx.EndVfx();
            }
        }

        public void StartTeleportInVFX()
        {
            m_renderer.enabled = true;
            if (m_vfx)
            {
                m_vfx.ActivateVFX();
            }
        }

        public void OnPlayerRevive()
        {
            UnityEngine.Transform humanPlayerTransform = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer.transform;
            transform.rotation = humanPlayerTransform.rotation;
            m_navMeshAgent.ResetPath();
            // The offset is rotated by the player's rotation, so the pet lands behind the player
            // whichever way the player faces.
            m_navMeshAgent.Warp(humanPlayerTransform.position + humanPlayerTransform.rotation * c_reviveOffset);
            SetTrigger(PetAnimationStates.Revive);
            m_isActing = true;
        }

        public void OnVictory()
        {
            UnityEngine.Transform humanPlayerTransform = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer.transform;
            transform.rotation = humanPlayerTransform.rotation;
            StopBehaviorTree();
            m_navMeshAgent.ResetPath();
            // The agent is disabled, and the pet is then placed by writing the transform directly
            // instead of with Warp.
            m_navMeshAgent.enabled = false;
            transform.position = humanPlayerTransform.position + humanPlayerTransform.rotation * c_victoryOffset;
            SetTrigger(PetAnimationStates.Victory);
            m_isActing = true;
        }

        public void OnRetry()
        {
        }

        public void OnRefreshPetMenu(PetData data)
        {
            m_animator.runtimeAnimatorController = data.MenuAnimationController;
            // Each call adds another forwarder that sends animation events to the drop-opening
            // object.
            var forwarder = m_animator.gameObject.AddComponent<AnimationEventForwarder>();
            forwarder.Listeners = new UnityEngine.GameObject[] { SingletonMonoBehaviour<MightyDropOpening>.Instance.gameObject };
        }

        public void OnCollect(Drop drop)
        {
            // The trigger shares its name with the Collect state, so SetTrigger skips it while
            // that state is already playing.
            SetTrigger(PetAnimationParameters.Collect);
            // Drop types other than these four get the animation but no rim flash.
            switch (drop.GetDropType())
            {
                case DropType.Gear:
                case DropType.Material:
                    CollectLoot();
                    break;
                case DropType.Coins:
                case DropType.Shards:
                    CollectGold();
                    break;
            }
        }

        private void CollectGold()
        {
            m_rimColor = m_collectGoldRimColor;
            m_rimColorTarget = m_collectGoldRimColor;
            // Example: the gold flash starts at (1, 1, 0, 2) and damps toward (1, 1, 0, 0), so
            // only alpha fades.
            m_rimColorTarget.a = 0;
            m_rimDampingFactor = m_collectDampingFactor;
            m_renderer.material.SetColor(MaterialParameters.RimColor, m_rimColor);
        }

        private void CollectLoot()
        {
            m_rimColor = m_collectLootRimColor;
            m_rimColorTarget = m_collectLootRimColor;
            m_rimColorTarget.a = 0;
            m_rimDampingFactor = m_collectDampingFactor;
            m_renderer.material.SetColor(MaterialParameters.RimColor, m_rimColor);
        }

        private void UpdateRim()
        {
            UnityEngine.Vector4 corrent = m_rimColor;
            UnityEngine.Vector4 goal = m_rimColorTarget;
            // Stops updating the material once the squared distance is 0.001 or less, an alpha gap
            // of about 0.032.
            if (UnityEngine.Vector4.SqrMagnitude(corrent - goal) > 0.001f)
            {
                UnityEngine.Vector4 newRim = ExtendedMath.Damping(m_rimColor, m_rimColorTarget, TimeManager.GameDeltaTime, m_rimDampingFactor);
                m_rimColor = newRim;
                m_renderer.material.SetColor(MaterialParameters.RimColor, m_rimColor);
            }
        }

        public void StartBehaviorTree()
        {
            m_behaviorTree.EnableBehavior();
            m_behaviorTree.Start();
        }

        public void StopBehaviorTree()
        {
            m_behaviorTree.DisableBehavior();
        }

        private void SetTrigger(string id)
        {
            // Checks only layer 0. Skipping the call when the named state is already current
            // avoids leaving a trigger pending that would replay it.
            if (!IsInState(id))
            {
                m_animator.SetTrigger(id);
            }
        }

        private bool IsInState(string id)
        {
            return m_animator.GetCurrentAnimatorStateInfo(0).IsName(id);
        }

        private void OnActionCompleted()
        {
            m_isActing = false;
        }
        #region MonoBehaviour

        public void ManualUpdate()
        {
            UpdateRim();
        }

        #endregion

        #region ICharacterCommandsCallbacks

        bool ICharacterCommandsCallbacks.StartAction(ref ActionParams actionParams)
        {
            return false;
        }

        bool ICharacterCommandsCallbacks.StartSkill(ref ActionParams actionParams)
        {
            return false;
        }

        bool ICharacterCommandsCallbacks.StartRoll(ref ActionParams actionParams, UnityEngine.Vector3 worldDirection)
        {
            return false;
        }

        void ICharacterCommandsCallbacks.StartRevive(ref ActionParams actionParams)
        {
        }

        void ICharacterCommandsCallbacks.StartDeath(bool playDeathAnimation)
        {
        }

        bool ICharacterCommandsCallbacks.StartPrepareAction(PrepareActionType actionType, int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation,
            float damageNeededToCancel)
        {
            return false;
        }

        bool ICharacterCommandsCallbacks.StartPrepareTeleport(int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation,
            float damageNeededToCancel, UnityEngine.Vector3 teleportPosition)
        {
            return false;
        }

        bool ICharacterCommandsCallbacks.StartCharge(int skillIndex, float loopDuration, float speedMultiplier)
        {
            return false;
        }

        void ICharacterCommandsCallbacks.SetTarget(Targetable target)
        {
            m_currentTarget = target;
        }

        bool ICharacterCommandsCallbacks.MoveAction(UnityEngine.Vector3 direction, float speed)
        {
            if (m_isActing)
            {
                return false;
            }
            transform.rotation = UnityEngine.Quaternion.LookRotation(direction);
            // Example: a unit direction, speed 1, a delta of 0.02 s and m_maxSpeed 5 move the pet
            // 0.1 m. The method returns false even when it moves.
            UnityEngine.Vector3 newSpeed = direction * speed * TimeManager.GameDeltaTime * m_maxSpeed;
            transform.position += newSpeed;
            m_animator.SetFloat(PetAnimationParameters.MoveSpeed, speed);
            return false;
        }

        void ICharacterCommandsCallbacks.StopMovement()
        {
            m_animator.SetFloat(PetAnimationParameters.MoveSpeed, 0f);
        }

        void ICharacterCommandsCallbacks.TurnToTarget(Targetable target)
        {
            if (m_isActing)
            {
                return;
            }
            if (target != null)
            {
                UnityEngine.Vector3 direction = target.transform.position - transform.position;
                // The height difference is dropped, so the pet turns without tilting.
                direction.y = 0;
                transform.rotation = UnityEngine.Quaternion.LookRotation(direction);
            }
        }

        bool ICharacterCommandsCallbacks.TurnAction(UnityEngine.Vector3 direction)
        {
            if (m_isActing)
            {
                return false;
            }
            transform.rotation = UnityEngine.Quaternion.LookRotation(direction);
            // Returns true only when the turn was applied, false while an action is playing.
            return true;
        }

        void ICharacterCommandsCallbacks.AbortAction()
        {
        }

        void ICharacterCommandsCallbacks.PlayComposedVfx(UnityEngine.GameObject prefab, string boneName, float customDuration) {
        }


        #endregion



        #region ICharacterAIAccessor

        CommandsReceiver ICharacterAIAccessor.GetCommandsReceiver()
        {
            // Null until OnStartLevel has run.
            return m_commandsReceiver;
        }

        Targetable ICharacterAIAccessor.GetTarget()
        {
            return m_currentTarget;
        }

        Targetable ICharacterAIAccessor.GetTargetable()
        {
            return m_targetable;
        }

        bool ICharacterAIAccessor.IsAlive()
        {
            // The pet cannot die, so this is always true.
            return true;
        }

        bool ICharacterAIAccessor.IsActing()
        {
            return m_isActing;
        }

        bool ICharacterAIAccessor.IsCharging()
        {
            return false;
        }

        bool ICharacterAIAccessor.IsPreparingSkill()
        {
            return false;
        }

        #endregion
    }
}
