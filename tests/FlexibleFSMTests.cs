using NavTestings;
using UnityEngine;
using Xunit;

// The engine stand-in is one shared world: tests that run frames or make objects do not run side by side.
[Collection("Engine")]
public class FlexibleFSMTests
{
    // FlexibleFSM_Sample: PrepareAttack waits 3 s, then Attack; entering Attack counts an attack
    // down and at once moves on to PrepareAttack, or to Wait after the third.
    const int PrepareAttack = 0;
    const int Attack = 1;
    const int Wait = 2;

    static void RunSeconds(FlexibleFSM_Sample fsm, float seconds)
    {
        float end = Time.time + seconds;
        while (Time.time < end)
        {
            PlayerLoop.RunFrame();
            fsm.ManualUpdate();
        }
    }

    [Fact]
    public void EnterHandlerChainsThroughTransientStateAndTimeRestartsInEachState()
    {
        PlayerLoop.Reset();
        var fsm = new FlexibleFSM_Sample();

        fsm.ManualUpdate();
        Assert.Equal(PrepareAttack, fsm.State);

        RunSeconds(fsm, 2.5f);
        Assert.Equal(PrepareAttack, fsm.State);
        Assert.True(fsm.ElapsedTimeInState >= 2.4f);

        // Past 3 s the FSM goes through Attack, which hands straight back to PrepareAttack.
        RunSeconds(fsm, 1.0f);
        Assert.Equal(PrepareAttack, fsm.State);
        Assert.True(fsm.ElapsedTimeInState < 1.0f);

        // Two more attacks, and the third Attack chains to Wait.
        RunSeconds(fsm, 6.5f);
        Assert.Equal(Wait, fsm.State);
        Assert.NotEqual(Attack, fsm.State);
    }
}
