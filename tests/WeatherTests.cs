/*
 * Checks that Thunder drives the given light's colour and the global _ShadowColor from
 * m_thunderIntensity each frame, restoring the variation's shadow colour at zero.
 */
using UnityEngine;
using WelroLor;
using Xunit;

public class WeatherTests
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
        // Worked case: RGB (1, 1, 0.5) times intensity 0.5 gives (0.5, 0.5, 0.25), and alpha takes
        // the intensity 0.5.
        Assert.Equal(new Color(0.5f, 0.5f, 0.25f, 0.5f), light.color);
        Assert.Equal(Color.red, Shader.GetGlobalColor("_ShadowColor"));

        thunder.m_thunderIntensity = 0f;
        PlayerLoop.RunFrame();
        Assert.Equal(new Color(0f, 0f, 0f, 0f), light.color);
        // At zero intensity the light goes black, and the shadow colour returns to the variation's
        // cyan.
        Assert.Equal(Color.cyan, Shader.GetGlobalColor("_ShadowColor"));
    }
}
