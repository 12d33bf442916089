/*
 * Checks that CharacterAI copies an enemy's tuning into a BehaviorTree's shared variables, ticks
 * the tree, grows action delays up to a cap, tracks health and stops the tree. Brain builds the
 * tree's brain around a ReadTuning leaf, which records what each tick sees. InitializeBehaviorTree
 * must come before StartBehaviorTree, frames must run for the leaf to tick, and ManualUpdate moves
 * the delays without any frame.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using WelroLor;
using Xunit;

public class EnemyAITests
{
    /// <summary>A leaf of the enemy's tree that reads the tuning the tree was given, as the game's tasks do.</summary>
    sealed class ReadTuning : Action
    {
        public SharedFloat detectRange = new SharedFloat { Name = "detectRange" };
        public SharedFloat attackDelay = new SharedFloat { Name = "attackDelay" };
        public readonly List<(float range, float delay)> Seen = new List<(float, float)>();
        public override TaskStatus OnUpdate() { Seen.Add((detectRange.Value, attackDelay.Value)); return TaskStatus.Success; }
    }

    /// <summary>
    /// Declares every float the AI writes, plus taunted and randomSeed, each by name. taunted
    /// starts true so the test can see the AI set it back to false.
    /// </summary>
    static ExternalBehaviorTree Brain(Task root)
    {
        var brain = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
        brain.RootTask = root;
        foreach (string name in new[] { "aggroValue", "healthPercentage", "minMoveDistance", "detectRange", "loseTargetRange", "attackRange", "attackCD", "skillCD", "timer", "attackDelay", "skillDelay" })
            brain.SetVariable(name, new SharedFloat());
        brain.SetVariable("taunted", new SharedBool { Value = true });
        brain.SetVariable("randomSeed", new SharedInt());
        return brain;
    }

    static float Get(BehaviorTree tree, string name) => ((SharedFloat)tree.GetVariable(name)).Value;

    [Fact]
    public void AnEnemysTreeRunsWithItsTuningAndItsActionDelaysGrowUntilACap()
    {
        TestSetup.FreshPlayer();
        var root = new ReadTuning();
        var tree = new GameObject("Goblin").AddComponent<BehaviorTree>();
        var tuning = ScriptableObject.CreateInstance<EnemyData>();
        tuning.m_detectRange = 7f;
        tuning.m_attackRange = 1.5f;
        tuning.m_skillCooldown = 4f;
        var ai = new CharacterAI();

        ai.InitializeBehaviorTree(tree, Brain(root), null, tuning);
        ai.StartBehaviorTree();
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();

        Assert.Equal((7f, 1.5f, 4f, 1f), (Get(tree, "detectRange"), Get(tree, "attackRange"), Get(tree, "skillCD"), Get(tree, "healthPercentage")));
        Assert.False(((SharedBool)tree.GetVariable("taunted")).Value);
        Assert.True(root.Seen.Count >= 1);
        // The first tick saw detectRange 7 from the tuning and attackDelay 120. That is the same
        // value ManualUpdate(500) stops at, so delays start at their cap.
        Assert.Equal((7f, 120f), root.Seen[0]);

        // Delays restart from zero when an action is used (the tree sets them) and grow back, capped.
        ((SharedFloat)tree.GetVariable("attackDelay")).Value = 0f;
        // From 0, a 2.5-second update adds exactly 2.5. A 500-second update would pass 500 but is
        // held at 120.
        ai.ManualUpdate(2.5f);
        Assert.Equal(2.5f, Get(tree, "attackDelay"));
        ai.ManualUpdate(500f);
        Assert.Equal(120f, Get(tree, "attackDelay"));
        ai.OnCharacterHealthChanged(0.25f);
        Assert.Equal(0.25f, Get(tree, "healthPercentage"));

        // Without enemy data the defaults apply; stopping the tree stops its runs.
        var plain = new GameObject("Dummy").AddComponent<BehaviorTree>();
        // This overload takes no enemy data, so detectRange 10, attackRange 3, loseTargetRange 12
        // and skillCD 3 are the defaults the test expects.
        new CharacterAI().InitializeBehaviorTree(plain, Brain(new ReadTuning()), null);
        Assert.Equal((10f, 3f, 12f, 3f), (Get(plain, "detectRange"), Get(plain, "attackRange"), Get(plain, "loseTargetRange"), Get(plain, "skillCD")));
        // runs counts the first leaf's ticks so far. One frame after StopBehaviorTree must add
        // none.
        int runs = root.Seen.Count;
        ai.StopBehaviorTree();
        PlayerLoop.RunFrame();
        Assert.Equal(runs, root.Seen.Count);
    }
}
