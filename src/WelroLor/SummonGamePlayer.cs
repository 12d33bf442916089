/*
 * A summoned character that adds AI to GamePlayer. Initialize registers health forwarding and the
 * end-of-death step. InitializeBehaviour then binds and starts the behaviour tree, which
 * ManualUpdate steps each frame with the game delta time. Death stops the tree, and OnRetry
 * restarts it and undoes the dying state.
 */
using Rendavio;

namespace WelroLor
{
    [UnityEngine.RequireComponent(typeof(BehaviorDesigner.Runtime.BehaviorTree), typeof(UnityEngine.AI.NavMeshAgent))]
    public class SummonGamePlayer : GamePlayer
    {
        private CharacterAI m_AI = new CharacterAI();

        public override void Initialize(bool backFromPool)
        {
            base.Initialize(backFromPool);

            // Health changes are passed to the AI, which can react to the new percentage.
            HealthWatcher.Add(OnCharacterHealthChanged);
            // At the end of the death fade, the renderers are disabled instead of running the base
            // death ending.
            m_endDeathFadeFct = EndDeath;

            var navMeshAgent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            // Speed 0 keeps the agent from moving the character on its own.
            navMeshAgent.speed = 0f;
        }

        protected override void CreateVisualComponent()
        {
            m_characterVisual = new NPCVisualComponent(this);
        }

        public void InitializeBehaviour(BehaviorDesigner.Runtime.ExternalBehaviorTree behaviour)
        {
            BehaviorDesigner.Runtime.BehaviorTree behaviorTree = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            // RequireComponent should already provide the tree; it is added here if it is missing.
            if (null == behaviorTree)
            {
                behaviorTree = gameObject.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            }
            // Uses the commands receiver created by the base class, so base initialization must
            // come first.
            m_AI.InitializeBehaviorTree(behaviorTree, behaviour, m_commandsReceiver, null);
            m_AI.StartBehaviorTree();
        }

        public override void StartDeath(bool playDeathAnimation)
        {
            base.StartDeath(playDeathAnimation);

            m_AI.StopBehaviorTree();
        }

        protected override void EndDeath()
        {
            VisualComponent.DisableRenderers();
        }

        public override void OnRetry()
        {
            base.OnRetry();

            m_AI.StartBehaviorTree();

            VisualComponent.Reset();

            // Undoes the dying state only if death had begun: it re-enables the movement
            // controller and registers the character as a target again.
            if (m_isDying)
            {
                m_movementComponent.Controller.enabled = true;
                m_targetComponent.RegisterTargetable();

                m_isDying = false;
            }
        }

        public override void ManualUpdate()
        {
            base.ManualUpdate();

            float deltaTime = TimeManager.GameDeltaTime;

            m_AI.ManualUpdate(deltaTime);
        }

        public NPCVisualComponent VisualComponent
        {
            get
            {
                // The cast holds because CreateVisualComponent always builds an
                // NPCVisualComponent.
                return (NPCVisualComponent)m_characterVisual;
            }
        }

        private void OnCharacterHealthChanged(float newPercentage)
        {
            m_AI.OnCharacterHealthChanged(newPercentage);
        }
    }
}
