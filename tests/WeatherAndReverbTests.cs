using UnityEngine;
using WelroLor;
using Xunit;

public class WeatherAndReverbTests
{
    [Fact]
    public void ThunderLightsTheSceneAndSwapsTheShadowColourWhileItFlashes()
    {
        TestSetup.FreshPlayer();
        var variation = ScriptableObject.CreateInstance<PresetVariationInfo>();
        variation.ShadowColor = Color.cyan;
        var light = new GameObject("Sun").AddComponent<Light>();
        var thunder = new GameObject("Weather").AddComponent<Thunder>();
        thunder.m_thunderColor = new Color(1f, 1f, 0.5f, 0.2f);
        thunder.m_shadowColor = Color.red;
        thunder.Initialize(variation, light);

        thunder.m_thunderIntensity = 0.5f;
        PlayerLoop.RunFrame();
        Assert.Equal(new Color(0.5f, 0.5f, 0.25f, 0.5f), light.color);
        Assert.Equal(Color.red, Shader.GetGlobalColor("_ShadowColor"));

        thunder.m_thunderIntensity = 0f;
        PlayerLoop.RunFrame();
        Assert.Equal(new Color(0f, 0f, 0f, 0f), light.color);
        Assert.Equal(Color.cyan, Shader.GetGlobalColor("_ShadowColor"));
    }

    [Fact]
    public void ARoomReverbPresetSetsEveryFilterValue()
    {
        TestSetup.FreshPlayer();
        var filter = new GameObject("Listener").AddComponent<AudioReverbFilter>();
        var cave = ScriptableObject.CreateInstance<RoomAudioInfo>();
        cave.DryLevel = -1; cave.Room = -2; cave.RoomHF = -3; cave.RoomLF = -4; cave.DecayTime = 5; cave.DecayHFRatio = 0.6f;
        cave.Reflections = -7; cave.ReflectionsDelay = 8; cave.Reverb = 9; cave.ReverbDelay = 0.01f;
        cave.HFReference = 11; cave.LFReference = 12; cave.Diffusion = 13; cave.Density = 14;

        cave.Apply(filter);

        Assert.Equal(new[] { -1f, -2f, -3f, -4f, 5f, 0.6f, -7f, 8f, 9f, 0.01f, 11f, 12f, 13f, 14f },
            new[] { filter.dryLevel, filter.room, filter.roomHF, filter.roomLF, filter.decayTime, filter.decayHFRatio,
                    filter.reflectionsLevel, filter.reflectionsDelay, filter.reverbLevel, filter.reverbDelay,
                    filter.hfReference, filter.lfReference, filter.diffusion, filter.density });
    }
}
