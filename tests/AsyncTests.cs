/*
 * Tests for the game's future types AsyncValue, Async and AsyncCounter, each starting from
 * TestSetup.FreshPlayer and driving frames through PlayerLoop.Run. They expect Then and Except to
 * run inside the setter of Value or FailedValue, and the MainThread callbacks and Finally to run
 * only once frames have passed. A task's LogPrefix is expected to stay in AsyncManager's
 * TasksInProgress until those frames have run. AsyncCounter.WaitAll is expected to complete once
 * every pending future given to it has succeeded, or to fail with the first failure.
 */
using System.Collections.Generic;
using Rendavio.Online;
using UnityEngine;
using Xunit;

public class AsyncTests
{
    [Fact]
    public void AValueRunsThenAtOnceAndItsMainThreadCallbacksOnALaterFrame()
    {
        TestSetup.FreshPlayer();
        var calls = new List<string>();
        var value = new AsyncValue<int>();
        value.Then += () => calls.Add("then " + value.Value);
        value.MainThreadThen += () => calls.Add("main");
        value.Finally += () => calls.Add("finally");
        value.Except += () => calls.Add("except");

        // Then fires synchronously inside the setter, so "then 3" is already recorded before any
        // frame runs; the main-thread callbacks are still waiting.
        value.Value = 3;
        Assert.Equal(new[] { "then 3" }, calls);
        Assert.Contains(value.LogPrefix, AsyncManager.Instance.TasksInProgress);

        // A failure arriving after success is expected to be ignored: neither "except" appears nor
        // is the result changed.
        value.FailedValue = "too late";
        PlayerLoop.Run(3);

        Assert.Equal(new[] { "then 3", "main", "finally" }, calls);
        Assert.DoesNotContain(value.LogPrefix, AsyncManager.Instance.TasksInProgress);
    }

    [Fact]
    public void AFailureRunsExceptAtOnceAndMainThreadExceptOnALaterFrame()
    {
        TestSetup.FreshPlayer();
        var calls = new List<string>();
        var task = new Async();
        task.Except += () => calls.Add("except " + task.FailedValue);
        task.MainThreadExcept += () => calls.Add("main except");
        task.MainThreadThen += () => calls.Add("main then");

        task.FailedValue = "404";
        Assert.Equal(new[] { "except 404" }, calls);
        PlayerLoop.Run(3);

        Assert.Equal(new[] { "except 404", "main except" }, calls);
        Assert.True(task.IsFailed);
    }

    [Fact]
    public void WaitAllCompletesOnceEveryPendingFutureHasSucceeded()
    {
        TestSetup.FreshPlayer();
        var first = new AsyncValue<string>();
        var second = new AsyncValue<string>();
        // The already finished future and the null entry are expected not to count: only first and
        // second are awaited, so Counter is 1 after one success and EmitValue ends at 2.
        var done = new AsyncValue<string> { Value = "already" };
        var counter = new AsyncCounter().WaitAll(first, second, done, null);
        bool completed = false;
        counter.Then += () => completed = true;

        first.Value = "a";
        PlayerLoop.Run(3);
        Assert.False(completed);
        Assert.Equal(1, counter.Counter);

        second.Value = "b";
        PlayerLoop.Run(3);
        Assert.True(completed);
        Assert.Equal(2, counter.EmitValue);
    }

    [Fact]
    public void WaitAllFailsWithTheFirstFailure()
    {
        TestSetup.FreshPlayer();
        var ok = new AsyncValue<int>();
        var failing = new AsyncValue<int>();
        var counter = new AsyncCounter().WaitAll(ok, failing);
        object failure = null;
        counter.Except += () => failure = counter.FailedValue;

        // The failure lands before ok succeeds, and the counter is expected to report that
        // failure, not to complete.
        failing.FailedValue = "timeout";
        ok.Value = 1;
        PlayerLoop.Run(3);

        Assert.Equal("timeout", failure);
        Assert.True(counter.IsFailed);

        bool completed = false;
        // A new WaitAll over a future that has already failed is expected to take over that
        // failure and never run Then.
        AsyncCounter late = new AsyncCounter().WaitAll(ok, failing);
        late.Then += () => completed = true;
        PlayerLoop.Run(3);
        Assert.Equal("timeout", late.FailedValue);
        Assert.False(completed);
    }

    [Fact]
    public void WaitAllOfFinishedFuturesCompletesAtOnce()
    {
        TestSetup.FreshPlayer();
        var done = new AsyncValue<int> { Value = 1 };

        AsyncCounter counter = new AsyncCounter().WaitAll(done);

        // With nothing pending, Triggered is expected right after WaitAll returns, with no frame
        // run.
        Assert.True(counter.Triggered);
        Assert.False(counter.IsFailed);
    }
}
