/*
 * Tests HUD widgets built by hand on bare game objects and driven frame by frame: the coin
 * counter's count-up animation, the DPS counter's sliding twenty-second average, and the dungeon
 * intro's name and floor markers. Time passes through HeroScaffold's RunFor, which calls the given
 * update on every frame it runs and returns the time that elapsed. One frame is run after wiring
 * so each component has started before the first event reaches it.
 */
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class HudCounterTests
{
    [Fact]
    public void TheCoinCounterCountsUpToWhatWasGatheredInHalfASecond()
    {
        TestSetup.FreshPlayer();
        var go = new GameObject("Coins");
        var counter = go.AddComponent<CurrencyCounter>();
        counter.m_Label = go.AddComponent<Text>();
        PlayerLoop.RunFrame();

        // 300 coins count up over half a second, so at 0.25 s the label shows roughly half
        // (between 100 and 200), and after 0.55 s in all it has settled on exactly 300.
        counter.OnCurrencyGathered(300);
        RunFor(0.25f, counter.ManualUpdate);
        int shown = int.Parse(counter.m_Label.text);
        Assert.InRange(shown, 100, 200);
        RunFor(0.3f, counter.ManualUpdate);
        Assert.Equal("300", counter.m_Label.text);

        // More coins count up from where it stands.
        counter.OnCurrencyGathered(400);
        PlayerLoop.RunFrame();
        counter.ManualUpdate();
        // One frame after 400 more coins arrive, the label has moved just past 300 and is still
        // far short of 700.
        Assert.InRange(int.Parse(counter.m_Label.text), 301, 320);
    }

    [Fact]
    public void TheDpsCounterAveragesDamageOverTheLastTwentySeconds()
    {
        TestSetup.FreshPlayer();
        var go = new GameObject("Dps");
        var counter = go.AddComponent<DpsCounter>();
        counter.m_Label = go.AddComponent<Text>();
        PlayerLoop.RunFrame();

        counter.OnPlayerAttack(120f);
        float elapsed = RunFor(2f, () => { });
        counter.OnPlayerAttack(60f);
        counter.ManualUpdate();
        // Both hits, 120 + 60 = 180, are averaged over the elapsed time; with elapsed = 2.0 the
        // label would read Mathf.Round(90) = "90".
        Assert.Equal(Mathf.Round(180f / elapsed).ToString(), counter.m_Label.text);

        // The first hit leaves the window after 20 s: the second alone over the time since it landed.
        float later = RunFor(18.5f, () => { });
        // The first hit is now about elapsed + 18.5 ≈ 20.5 s old, beyond the twenty-second window.
        counter.ManualUpdate();
        Assert.Equal(Mathf.Round(60f / later).ToString(), counter.m_Label.text);
    }

    [Fact]
    public void TheDungeonIntroShowsTheNameAndMarksTheCurrentFloor()
    {
        TestSetup.FreshPlayer();
        var intro = new GameObject("DungeonIntro");
        intro.SetActive(false);
        var markers = new (GameObject on, GameObject off)[3];
        for (int i = 0; i < 3; i++)
        {
            var floor = new GameObject("Floor" + i);
            floor.transform.SetParent(intro.transform, false);
            markers[i] = (new GameObject("Active"), new GameObject("Inactive"));
            // Set fills the named private field, here the marker object each floor turns on or
            // off.
            Set(floor.AddComponent<FloorComponent>(), "m_active", markers[i].on);
            Set(floor.GetComponent<FloorComponent>(), "m_inactive", markers[i].off);
        }
        var gui = intro.AddComponent<DungeonIntroGUI>();
        Set(gui, "m_dungeonName", intro.AddComponent<Text>());
        intro.SetActive(true);

        gui.SetDungeonName("Frost Keep");
        // The floor index counts from zero, so floor 1 lights the second marker only; the other
        // two show their inactive objects.
        gui.SetDungeonFloor(1);

        Assert.Equal("Frost Keep", intro.GetComponent<Text>().text);
        Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(markers, m => m.on.activeSelf));
        Assert.Equal(new[] { true, false, true }, System.Array.ConvertAll(markers, m => m.off.activeSelf));
    }
}
