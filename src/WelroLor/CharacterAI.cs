/*
 * Drives a Behavior Designer tree for one character by writing values into its named shared
 * variables rather than calling its tasks. InitializeBehaviorTree sets the external tree, writes
 * combat tuning from EnemyData or fixed defaults, and then resets runtime state. The tree is set
 * not to start when enabled and to restart when complete, so StartBehaviorTree must be called to
 * run it. After that, the caller ticks ManualUpdate to age the action-delay timers and calls
 * OnCharacterHealthChanged to push health, while OnReset restores start-of-life values. Any
 * variable the assigned tree does not define is skipped.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class CharacterAI
    {
        BehaviorTree m_bt;

        SharedFloat m_healthPercentageSharedVariable;
        SharedFloat m_aggroValueSharedVariable;
        SharedBool m_tauntedSharedVariable;

        float m_aggroValue;

        const float MAX_ACTION_DELAY = 120f; // MAX_ACTION_DELAY hopefully is a long enough time until next attack
        List<SharedFloat> m_actionDelays;
        /// <summary>
        /// Names of float variables that count the time since the last action of each kind; only
        /// those the tree defines end up in m_actionDelays.
        /// </summary>
        readonly string[] m_actionDelaysNames = new string[]
        {
            "attackDelay", // normal attack
            "skillDelay", // skill
        };

        public CharacterAI()
        {
        }

        /// <summary>
        /// Must run before any other method, since every other method reads m_bt. ManualUpdate also
        /// needs the list built by the reset at the end of SetEnemyData.
        /// </summary>
        public void InitializeBehaviorTree(BehaviorTree bt, ExternalBehaviorTree ai, CommandsReceiver commandsReceiver, EnemyData enemyData = null)
        {
            m_bt = bt;
            m_bt.ExternalBehavior = ai;
            SetEnemyData(enemyData);
            m_bt.StartWhenEnabled = false;
            m_bt.RestartWhenComplete = true;
        }

        public void OnReset()
        {
            ResetBehaviorTreeParams();
        }

        /// <summary>
        /// Rebuilds the cached references each time, so after a reset the health, aggro and taunt
        /// fields point at the tree's current variables. A lookup that yields null, or a variable
        /// of another type, skips that value.
        /// </summary>
        void ResetBehaviorTreeParams()
        {
            m_aggroValueSharedVariable = m_bt.GetVariable(SharedVariableNames.AggroValue) as SharedFloat;
            if(m_aggroValueSharedVariable != null)
            {
                m_aggroValueSharedVariable.Value = m_aggroValue;
            }

            m_healthPercentageSharedVariable = m_bt.GetVariable(SharedVariableNames.HeathPercentage) as SharedFloat;
            if(m_healthPercentageSharedVariable != null)
            {
                m_healthPercentageSharedVariable.Value = 1;
            }

            m_tauntedSharedVariable = m_bt.GetVariable(SharedVariableNames.Taunted) as SharedBool;
            if(m_tauntedSharedVariable != null)
            {
                m_tauntedSharedVariable.Value = false;
            }

            // The static counter keeps seeds apart across instances: with the counter at 0, two
            // AIs reset at 12.7 s get 12 and 13 rather than the same seed.
            var randomSeed = m_bt.GetVariable(SharedVariableNames.RandomSeed) as SharedInt;
            if(randomSeed != null)
            {
                randomSeed.Value = (int)Time.timeSinceLevelLoad + s_counter;
                s_counter++;
            }

            var timer = m_bt.GetVariable(SharedVariableNames.Timer) as SharedFloat;
            if(timer != null)
            {
                timer.Value = 0;
            }

            var onInit = m_bt.GetVariable(SharedVariableNames.OnInit) as SharedBool;
            if(onInit != null)
            {
                onInit.Value = false;
            }

            // The list is replaced rather than cleared. Every delay that is found starts at the
            // 120 s cap, so right after a reset each action reads as long overdue.
            m_actionDelays = new List<SharedFloat>();

            for(int i = 0; i < m_actionDelaysNames.Length; ++i)
            {
                var actionDelaySharedVariable = m_bt.GetVariable(m_actionDelaysNames[i]);
                if(actionDelaySharedVariable != null)
                {
                    var timeSinceLastAction = (actionDelaySharedVariable as SharedFloat);
                    timeSinceLastAction.Value = MAX_ACTION_DELAY;
                    m_actionDelays.Add(timeSinceLastAction);
                }
            }
        }

        /// <summary>
        /// `if(enemyData)` uses the implicit bool test, so null falls back to the fixed defaults.
        /// Both branches end in ResetBehaviorTreeParams, which is how InitializeBehaviorTree also
        /// leaves runtime state reset.
        /// </summary>
        void SetEnemyData(EnemyData enemyData = null)
        {
            if(enemyData)
            {
                var minMoveDistance = m_bt.GetVariable(SharedVariableNames.MinMoveDistance) as SharedFloat;
                if(minMoveDistance != null)
                {
                    minMoveDistance.Value = enemyData.m_minMoveDistance;
                }

                var detectRange = m_bt.GetVariable(SharedVariableNames.DetectRange) as SharedFloat;
                if(detectRange != null)
                {
                    detectRange.Value = enemyData.m_detectRange;
                }

                var loseTargetRange = m_bt.GetVariable(SharedVariableNames.LoseTargetRange) as SharedFloat;
                if(loseTargetRange != null)
                {
                    loseTargetRange.Value = enemyData.m_loseTargetRange;
                }

                var attackRange = m_bt.GetVariable(SharedVariableNames.AttackRange) as SharedFloat;
                if(attackRange != null)
                {
                    attackRange.Value = enemyData.m_attackRange;
                }

                var attackCooldown = m_bt.GetVariable(SharedVariableNames.AttackCooldown) as SharedFloat;
                if(attackCooldown != null)
                {
                    attackCooldown.Value = enemyData.m_attackCooldown;
                }

                var skillCooldown = m_bt.GetVariable(SharedVariableNames.SkillCooldown) as SharedFloat;
                if(skillCooldown != null)
                {
                    skillCooldown.Value = enemyData.m_skillCooldown;
                }
            }
            else
            {
                // Defaults are move distance 2, detect range 10, lose-target range 12, attack
                // range 3 and cooldowns of 3; loseTargetRange stays larger than detectRange.
                var minMoveDistance = m_bt.GetVariable(SharedVariableNames.MinMoveDistance) as SharedFloat;
                if(minMoveDistance != null)
                {
                    minMoveDistance.Value = 2.0f;
                }

                var detectRange = m_bt.GetVariable(SharedVariableNames.DetectRange) as SharedFloat;
                if(detectRange != null)
                {
                    detectRange.Value = 10.0f;
                }

                var loseTargetRange = m_bt.GetVariable(SharedVariableNames.LoseTargetRange) as SharedFloat;
                if(loseTargetRange != null)
                {
                    loseTargetRange.Value = 12.0f;
                }

                var attackRange = m_bt.GetVariable(SharedVariableNames.AttackRange) as SharedFloat;
                if(attackRange != null)
                {
                    attackRange.Value = 3.0f;
                }

                var attackCooldown = m_bt.GetVariable(SharedVariableNames.AttackCooldown) as SharedFloat;
                if(attackCooldown != null)
                {
                    attackCooldown.Value = 3.0f;
                }

                var repeatedAttackCooldown = m_bt.GetVariable(SharedVariableNames.AttackCooldown) as SharedFloat;
                if(repeatedAttackCooldown != null)
                {
                    repeatedAttackCooldown.Value = 3.0f;
                }

                var skillCooldown = m_bt.GetVariable(SharedVariableNames.SkillCooldown) as SharedFloat;
                if(skillCooldown != null)
                {
                    skillCooldown.Value = 3.0f;
                }
            }

            ResetBehaviorTreeParams();
        }

        /// <summary>
        /// Enables the tree and then starts it explicitly, since InitializeBehaviorTree turned off
        /// StartWhenEnabled.
        /// </summary>
        public void StartBehaviorTree()
        {
            m_bt.EnableBehavior();
            m_bt.Start();
        }

        public void StopBehaviorTree()
        {
            m_bt.DisableBehavior();
        }

        /// <summary>
        /// Adds dt to each delay and clamps at 120, so 119.9 plus 0.5 gives 120, not 120.4. The
        /// caller supplies dt, so the delays stop advancing whenever this is not called.
        /// </summary>
        public void ManualUpdate(float dt)
        {
            for(int i = 0; i < m_actionDelays.Count; ++i)
            {
                var v = m_actionDelays[i];
                v.Value = Mathf.Min(MAX_ACTION_DELAY, v.Value + dt);
            }
        }

        /// <summary>
        /// Has no effect when the tree lacks a healthPercentage variable; each reset sets the value
        /// back to 1.
        /// </summary>
        public void OnCharacterHealthChanged(float newPercentage)
        {
            if(m_healthPercentageSharedVariable != null)
            {
                m_healthPercentageSharedVariable.Value = newPercentage;
            }
        }

        /// <summary>
        /// Shared by every instance and never reset, so each reset in the process gets a distinct
        /// offset.
        /// </summary>
        static int s_counter = 0;

        /// <summary>
        /// Lookups use these exact strings, so a tree variable with any other name is skipped
        /// without error.
        /// </summary>
        static class SharedVariableNames
        {
            public const string AggroValue = "aggroValue";
            public const string HeathPercentage = "healthPercentage";
            public const string Taunted = "taunted";
            public const string MinMoveDistance = "minMoveDistance";
            public const string DetectRange = "detectRange";
            public const string AttackRange = "attackRange";
            public const string LoseTargetRange = "loseTargetRange";
            public const string AttackCooldown = "attackCD";
            public const string SkillCooldown = "skillCD";

            // Behavior tree internal variables
            public const string RandomSeed = "randomSeed";
            public const string Timer = "timer";
            public const string OnInit = "onInit";
        }
    }
}
