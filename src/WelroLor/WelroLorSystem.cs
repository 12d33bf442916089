/*
 * Base for the game-mode systems that run drops, collectibles and rewards for a level. Subclasses
 * supply the drop and objective managers and a hook for collectible drop pools. ManualStart builds
 * the level state in a fixed order, ManualUpdate ticks the drop and collectible managers, and
 * OnRetry resets them. Floor changes force-collect leftover drops before distributing the next
 * floor's.
 */
namespace WelroLor
{
    using Rendavio;
    using UnityEngine;

    public abstract class WelroLorSystem : SingletonMonoBehaviour<WelroLorSystem>
    {
        private CollectibleManager m_CollectibleManager = new CollectibleManager();
        public CollectibleManager CollectibleManager { get { return m_CollectibleManager; } }

        public abstract GameDropManager DropManager { get; }
        public abstract StoryObjectiveManager ObjectiveManager { get; }

        public StoryRewardPack RewardPack;

        private GameEventSystem m_gameEventSystem = new GameEventSystem();
        public GameEventSystem GameEvent { get { return m_gameEventSystem; } }

        [SerializeField] private RewardSource m_rewardSource;

        protected abstract void InitializeCollectibleDropsPools();

        /// <summary>
        /// Load all components in the game.
        /// </summary>
        public virtual void ManualStart()
        {
            MightyBaseGame gameprogram = SingletonMonoBehaviour<MightyBaseGame>.Instance;

            // Load the current level.
            EmptyMightyLevel currentLevel = gameprogram.CurrentLevel;

            // The order matters for the drop manager: initialize, load the level's tables,
            // generate drops, let the subclass set up pools, then prepare distribution and
            // distribute for floor 0.
            DropManager.Initialize();

            DropManager.LoadDropTables(currentLevel.DropDefinitions);

            DropManager.GenerateDrops();

            InitializeCollectibleDropsPools();

            DropManager.InitializeDistribute();

            DropManager.DistributeDrops(0);

            // A fresh reward pack is made on every ManualStart, then emptied after the
            // collectibles are set up.
            RewardPack = new StoryRewardPack();
            RewardPack.Initialize(m_rewardSource);
            CollectibleManager.Initialize(currentLevel.CollectibleDistributorsData);

            RewardPack.Clear();

            EnemyGenerator.Initialize();

            gameprogram.InitializeUI();

            // Start game on Human character
            HumanGamePlayer gamePlayer = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;
            if (gamePlayer != null)
            {
                gamePlayer.OnStartGame();
            }
        }

        /// <summary>
        /// Process game loop.
        /// </summary>
        public override void ManualUpdate()
        {
            DropManager.ManualUpdate();

            CollectibleManager.ManualUpdate();
        }

        public virtual void OnRetry()
        {
            DropManager.ResetDrops();

            RewardPack.Clear();

            CollectibleManager.OnRetry();
        }

        /// <summary>
        /// Human and pet are both used without a null check, so both must exist; the reward pack
        /// gathers the drop last.
        /// </summary>
        public void OnDropCollected(Drop drop)
        {
            // Notify to all that a drop has been collected.

            // HumanPlayer
            HumanGamePlayer human = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;
            human.OnCollect(drop);
            // PetCharacter
            PetCharacter pet = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PetCharacter;
            pet.OnCollect(drop);

            // Gather in inventoryManager
            RewardPack.GatherDrop(drop);
        }

        public void OnBeforeLoadingFloor(int nextFloorIndexToLoad)
        {
            // Force collect the remaining drops
            DropManager.ForceCollectDrops();

            // Runs after the force collect, so remaining drops are gathered before the next
            // floor's are distributed.
            DropManager.DistributeDrops(nextFloorIndexToLoad);
        }
    }
}
