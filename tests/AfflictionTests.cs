/*
 * Checks how afflictions are applied, timed and cleared, and how the HUD shows them. Helpers build
 * a stun from effect data and give a hero's affliction component full or no liability. Each
 * afflict call passes a duration modifier, fresh stats, tracking markers and a source id. Time
 * moves forward only through the ManualUpdate calls driven by RunFor. The HUD test registers the
 * tracker strip as a watcher and updates both the afflictions and the strip on every step.
 */
using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class AfflictionTests
{
    /// <summary>
    /// Builds a stun that lasts the given number of seconds and tags it with the Stun affliction
    /// type.
    /// </summary>
    static AfflictionData Stun(float seconds)
    {
        var effect = ScriptableObject.CreateInstance<AfflictionStunEffectData>();
        effect.m_Duration = seconds;
        var data = ScriptableObject.CreateInstance<AfflictionData>();
        data.m_EffectsData = new List<AfflictionEffectData> { effect };
        return Set(data, "m_AfflictionType", AfflictionType.Stun);
    }

    /// <summary>
    /// Gives a hero's affliction component full liability, or full immunity when liable is false.
    /// </summary>
    static CharacterAfflictionComponent Afflictable(bool liable = true)
    {
        CharacterAfflictionComponent afflictions = Hero().AfflictionComponent;
        var liabilities = new AfflictionLiabilitiesComponent();
        liabilities.SetAllAfflictionLiability(liable);
        afflictions.InitializeAfflictionLiabilities(liabilities);
        return afflictions;
    }

    /// <summary>
    /// The duration factor scales the stun's length. The source id tells apart strikes of the same
    /// data.
    /// </summary>
    static void Afflict(CharacterAfflictionComponent afflictions, AfflictionData data, float durationFactor = 1f, ushort source = 1) =>
        afflictions.Afflict(data, new AfflictionDataModifiers(durationFactor), new StatsComponent(), null, new MightyActionTrackingMarkers(), source);

    [Fact]
    public void AStunFettersTheCharactersActionsUntilItWearsOff()
    {
        TestSetup.FreshPlayer();
        CharacterAfflictionComponent afflictions = Afflictable();

        Afflict(afflictions, Stun(1f));
        afflictions.ManualUpdate();

        Assert.True(afflictions.IsAfflicted(AfflictionType.Stun));
        Assert.True(afflictions.AfflictionActionFettersComponent.IsFettered(ActionEffectTypes.Physical));
        // Runs past the one-second stun, then updates once more so that its expiry is processed
        // before the checks.
        RunFor(1.2f, afflictions.ManualUpdate);
        afflictions.ManualUpdate();
        Assert.False(afflictions.IsAfflicted(AfflictionType.Stun));
        Assert.False(afflictions.AfflictionActionFettersComponent.IsFettered(ActionEffectTypes.Physical));
    }

    [Fact]
    public void AfflictionRules()
    {
        TestSetup.FreshPlayer();
        // An immune character is not afflicted at all.
        CharacterAfflictionComponent immune = Afflictable(liable: false);
        Afflict(immune, Stun(1f));
        Assert.False(immune.IsAfflicted(AfflictionType.Stun));

        // The duration modifier scales the stun; striking again with the same data restarts it.
        CharacterAfflictionComponent afflictions = Afflictable();
        AfflictionData stun = Stun(1f);
        // A factor of 2 makes the one-second stun last 2 s, so it is still active at 1.5 s.
        Afflict(afflictions, stun, durationFactor: 2f);
        RunFor(1.5f, afflictions.ManualUpdate);
        Assert.True(afflictions.IsAfflicted(AfflictionType.Stun));
        // The second strike from source 2 restarts the stun at 1 s. At 1.5 + 0.8 = 2.3 s the first
        // stun alone would have ended, so the fetter that is still there comes from the restart.
        Afflict(afflictions, stun, source: 2);
        RunFor(0.8f, afflictions.ManualUpdate);
        Assert.True(afflictions.AfflictionActionFettersComponent.IsFettered(ActionEffectTypes.Physical));
        // 1.3 s after the restart, the one-second stun is over.
        RunFor(0.5f, afflictions.ManualUpdate);
        afflictions.ManualUpdate();
        Assert.False(afflictions.IsAfflicted(AfflictionType.Stun));

        // A reset lifts everything at once.
        Afflict(afflictions, Stun(5f));
        // Reset clears even a five-second stun at once.
        afflictions.Reset();
        afflictions.ManualUpdate();
        Assert.False(afflictions.IsAfflicted(AfflictionType.Stun));
    }
}

public class AfflictionHudTests
{
    /// <summary>The HUD's affliction strip: a grid holding trackers made from a prefab (icon, timer mask, stack count).</summary>
    static AlterationCoordinator Strip()
    {
        // The prefab stays inactive while it is wired, so its tracker component is not enabled
        // until the mask and stack fields are set.
        var prefab = new GameObject("Tracker");
        prefab.SetActive(false);
        var tracker = prefab.AddComponent<AlterationTracker>();
        var mask = new GameObject("Mask").AddComponent<UnityEngine.UI.Image>();
        var stack = new GameObject("Stack").AddComponent<UnityEngine.UI.Text>();
        mask.transform.SetParent(prefab.transform, false);
        stack.transform.SetParent(prefab.transform, false);
        Set(tracker, "m_AlterationIconMask", mask);
        Set(tracker, "m_AlterationStack", stack);
        prefab.SetActive(true);

        var hud = new GameObject("Afflictions");
        // The coordinator is added while its object is inactive, so the tracker prefab is in place
        // before the component is enabled.
        hud.SetActive(false);
        Set(hud.AddComponent<AlterationCoordinator>(), "m_AlterationTrackerPrefab", prefab);
        hud.SetActive(true);
        return hud.GetComponent<AlterationCoordinator>();
    }

    [Fact]
    public void AnAfflictionShowsATrackerWithItsIconAndProgressUntilItEnds()
    {
        TestSetup.FreshPlayer();
        AlterationCoordinator strip = Strip();
        CharacterAfflictionComponent afflictions = Hero().AfflictionComponent;
        var liabilities = new AfflictionLiabilitiesComponent();
        liabilities.SetAllAfflictionLiability(true);
        afflictions.InitializeAfflictionLiabilities(liabilities);
        // The strip hears of each new alteration through this watcher.
        afflictions.RegisterAlterationStartedWatcher(strip.OnAlterationStarted);
        // Any distinct sprite instance works here, because the test only checks that this same
        // object reaches the tracker.
        var icon = (Sprite)System.Activator.CreateInstance(typeof(Sprite), true);
        var effect = ScriptableObject.CreateInstance<AfflictionStunEffectData>();
        var stun = ScriptableObject.CreateInstance<AfflictionData>();
        stun.m_EffectsData = new List<AfflictionEffectData> { effect };
        stun.m_Icon = icon;
        Set(stun, "m_AfflictionType", AfflictionType.Stun);
        AlterationTracker first = strip.transform.GetChild(0).GetComponent<AlterationTracker>();
        // Ten trackers already exist before any affliction arrives, and they start empty.
        Assert.Equal(10, strip.transform.childCount);
        Assert.True(first.IsEmpty());

        afflictions.Afflict(stun, new AfflictionDataModifiers(1f), new StatsComponent(), null, new MightyActionTrackingMarkers(), 1);
        // Halfway through the stun, the timer mask on the tracker's first child is about half
        // filled.
        RunFor(0.5f, () => { afflictions.ManualUpdate(); strip.ManualUpdate(); });

        // The tracker's own image takes the affliction icon.
        Assert.Same(icon, first.GetComponent<UnityEngine.UI.Image>().sprite);
        Assert.InRange(first.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().fillAmount, 0.4f, 0.6f);
        RunFor(0.7f, () => { afflictions.ManualUpdate(); strip.ManualUpdate(); });
        // After 1.2 s in total the stun is over, and the tracker is empty again.
        Assert.True(first.IsEmpty());
    }
}
