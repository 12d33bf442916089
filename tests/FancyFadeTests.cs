/*
 * Drives MightyFancyFadeOverlay through fade-in, hold, fade-out, instant and full-fade requests,
 * advancing time by running player-loop frames. Overlay must be built after FreshPlayer, and
 * Initialize runs only after every field is set. The FancyFadeData callbacks log phase names in
 * order: in, freeze, out, end. Each test probes partway through a phase to check that no callback
 * arrives early.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;

public class FancyFadeTests
{
    // The overlay as the boot scene holds it: its circle, texts, decal and curves wired, then Initialize.
    static MightyFancyFadeOverlay Overlay()
    {
        var overlay = new GameObject("FancyFade").AddComponent<MightyFancyFadeOverlay>();
        TestSetup.Set(overlay, "m_worldFade", new GameObject("WorldFade"));
        TestSetup.Set(overlay, "m_circle", new GameObject("Circle"));
        TestSetup.Set(overlay, "m_decal", new GameObject("Decal"));
        var background = new GameObject("DecalBackground");
        background.AddComponent<MeshRenderer>().material = new Material((Shader)null);
        TestSetup.Set(overlay, "m_decalBackground", background);
        foreach (string text in new[] { "m_title", "m_subtitle", "m_tips", "m_downloadingLabel", "m_downloadingValue", "m_loadingLabel", "m_loadingValue" })
            TestSetup.Set(overlay, text, new GameObject(text).AddComponent<Text>());
        foreach (string curve in new[] { "m_circleAnimationCurve", "m_FadeInCurve", "m_fadeOutScaleCurve" })
            TestSetup.Set(overlay, curve, AnimationCurve.Linear(0, 0, 1, 1));
        // The fade-out alpha curve runs from 1 down to 0, while the circle, fade-in and scale
        // curves rise from 0 to 1.
        TestSetup.Set(overlay, "m_fadeOutAlphaCurve", AnimationCurve.Linear(0, 1, 1, 0));
        overlay.Initialize();
        return overlay;
    }

    static void Frames(float seconds)
    {
        // Runs one frame per FrameStep until the summed time reaches seconds. With a step of 0.1,
        // Frames(0.3f) runs three frames, or four if the float sum rounds just below 0.3.
        for (float t = 0; t < seconds; t += PlayerLoop.FrameStep)
            PlayerLoop.RunFrame();
    }

    [Fact]
    public void AFadeInHoldsTheTitledOverlayUntilTheFadeOutThenHidesIt()
    {
        TestSetup.FreshPlayer();
        MightyFancyFadeOverlay overlay = Overlay();
        Assert.False(overlay.gameObject.activeSelf);
        var calls = new List<string>();
        // Every duration is half a second, and each callback logs its name so order and timing can
        // both be checked.
        var data = new FancyFadeData(0.5f, 0.5f, 0.5f, () => calls.Add("in"), () => calls.Add("freeze"), () => calls.Add("out"), () => calls.Add("end"));

        overlay.RequestFadeIn(data, "Castle", "Quest");

        Assert.True(overlay.gameObject.activeSelf);
        Assert.Equal("Castle", overlay.Title.text);
        Assert.Equal(new[] { "in" }, calls);
        // 0.3 seconds falls inside the 0.5-second fade-in, so only the in callback has fired.
        Frames(0.3f);
        Assert.Equal(new[] { "in" }, calls);
        Frames(2f);
        Assert.Equal(new[] { "in", "freeze" }, calls);
        Assert.True(overlay.gameObject.activeSelf);
        Assert.Equal(1f, overlay.Title.color.a);
        // After freeze the overlay stays shown with the title fully opaque, but its component is
        // disabled until RequestFadeOut restarts it.
        Assert.False(overlay.enabled);

        overlay.RequestFadeOut();
        Frames(0.3f);
        Assert.Equal(new[] { "in", "freeze" }, calls);
        Frames(2f);

        // The fade-out ends with out and then end, and hides both the overlay and its title.
        Assert.Equal(new[] { "in", "freeze", "out", "end" }, calls);
        Assert.False(overlay.gameObject.activeSelf);
        Assert.False(overlay.Title.gameObject.activeSelf);
    }

    [Fact]
    public void AnInstantFadedRequestShowsTheTitledOverlayAtOnce()
    {
        TestSetup.FreshPlayer();
        MightyFancyFadeOverlay overlay = Overlay();

        // As the start asks it for a new player's first dungeon: durations of zero, the quest's name and description.
        overlay.RequestInstantFaded(new FancyFadeData(0f, 0f, 0f), "Castle", "Quest");
        // A tenth of a second is enough: the instant request must already show the title at full
        // alpha.
        Frames(0.1f);

        Assert.True(overlay.gameObject.activeSelf);
        Assert.Equal("Castle", overlay.Title.text);
        Assert.Equal(1f, overlay.Title.color.a);
    }

    [Fact]
    public void DurationsOfZeroKeepThePreviousOnesAndAStoredFullFadeStartsNothing()
    {
        TestSetup.FreshPlayer();
        MightyFancyFadeOverlay overlay = Overlay();

        // A full fade with 2-second durations must not show the overlay by itself.
        overlay.RequestFullFade(new FancyFadeData(2f, 2f, 2f));
        Frames(0.5f);
        Assert.False(overlay.gameObject.activeSelf);

        int frozen = 0;
        // The zero durations here reuse the 2 seconds stored by RequestFullFade. freeze has
        // therefore not fired at 1.5 seconds, and fires once by 2.5.
        overlay.RequestFadeIn(new FancyFadeData(0f, 0f, 0f, null, () => frozen++, null, null), "", "");
        Frames(1.5f);
        Assert.Equal(0, frozen);
        Frames(1f);
        Assert.Equal(1, frozen);
    }
}
