using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;
using static WelroLorAFScaffold;

public class AfflictionTests
{
    static AfflictionData Stun(float seconds)
    {
        var effect = ScriptableObject.CreateInstance<AfflictionStunEffectData>();
        effect.m_Duration = seconds;
        var data = ScriptableObject.CreateInstance<AfflictionData>();
        data.m_EffectsData = new List<AfflictionEffectData> { effect };
        return Set(data, "m_AfflictionType", AfflictionType.Stun);
    }

    static CharacterAfflictionComponent Afflictable(bool liable = true)
    {
        CharacterAfflictionComponent afflictions = Hero().AfflictionComponent;
        var liabilities = new AfflictionLiabilitiesComponent();
        liabilities.SetAllAfflictionLiability(liable);
        afflictions.InitializeAfflictionLiabilities(liabilities);
        return afflictions;
    }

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
        Afflict(afflictions, stun, durationFactor: 2f);
        RunFor(1.5f, afflictions.ManualUpdate);
        Assert.True(afflictions.IsAfflicted(AfflictionType.Stun));
        Afflict(afflictions, stun, source: 2);
        RunFor(0.8f, afflictions.ManualUpdate);
        Assert.True(afflictions.AfflictionActionFettersComponent.IsFettered(ActionEffectTypes.Physical));
        RunFor(0.5f, afflictions.ManualUpdate);
        afflictions.ManualUpdate();
        Assert.False(afflictions.IsAfflicted(AfflictionType.Stun));

        // A reset lifts everything at once.
        Afflict(afflictions, Stun(5f));
        afflictions.Reset();
        afflictions.ManualUpdate();
        Assert.False(afflictions.IsAfflicted(AfflictionType.Stun));
    }
}
