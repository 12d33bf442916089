/*
 * Checks that RandomScaleBehaviour sets one uniform scale on all three axes within its range after
 * a single frame, and that a range given with min above max still works. With min 4 and max 1 the
 * scale is 4 on every axis; with 2 and 3 it lies between them. The component is added while the
 * object is inactive, so both bounds are set before it is activated.
 */
using Assets.Scripts.Tools.Tests;
using UnityEngine;
using Xunit;

public class RandomScaleBehaviourTests
{
    [Theory]
    [InlineData(2f, 3f, 2f, 3f)]
    [InlineData(4f, 1f, 4f, 4f)]
    public void AnObjectStartsAtOneEvenRandomScaleWithinItsRepairedRange(float min, float max, float low, float high)
    {
        TestSetup.FreshPlayer();
        var go = new GameObject("Rock");
        go.SetActive(false);
        var random = go.AddComponent<RandomScaleBehaviour>();
        random.MinRandomScale = min;
        random.MaxRandomScale = max;
        go.SetActive(true);

        PlayerLoop.RunFrame();

        Vector3 scale = go.transform.localScale;
        Assert.InRange(scale.x, low, high);
        Assert.Equal(scale.x, scale.y);
        Assert.Equal(scale.x, scale.z);
    }
}
