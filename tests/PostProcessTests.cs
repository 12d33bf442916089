using UnityEngine;
using WelroLor;
using Xunit;

/// <summary>The game camera's post-processing, computed in its render calls once a frame.</summary>
public class PostProcessTests
{
    [Fact]
    public void AFrameWithTheGameCameraComputesItsCompositingAndTheRadialBlurOverIt()
    {
        TestSetup.FreshPlayer();
        new GameObject("DeviceParams").AddComponent<MightyDeviceParams>();
        var gameCamera = new GameObject("GameCamera") { tag = "MainCamera" };
        gameCamera.SetActive(false);
        Camera camera = gameCamera.AddComponent<Camera>();
        var compositing = gameCamera.AddComponent<GameCompositing>();
        var grading = new Texture2D(16, 1, TextureFormat.RGB24, false);
        compositing.m_colorGradingTexture = grading;
        gameCamera.SetActive(true);
        var overlayCamera = new GameObject("OverlayCamera");
        overlayCamera.SetActive(false);
        overlayCamera.AddComponent<Camera>();
        var blur = overlayCamera.AddComponent<RadialBlur>();
        blur.m_overlay = new GameObject("Overlay");
        MeshRenderer overlay = blur.m_overlay.AddComponent<MeshRenderer>();
        overlayCamera.SetActive(true);

        PlayerLoop.RunFrame();

        // The bloom is blurred at half the screen's size with the normalised kernel of the blur settings,
        // then composited with the colour grading.
        var material = TestSetup.Get<Material>(compositing, "m_compositingMaterial");
        Assert.Equal(1f, material.GetFloat("_BloomIntensity"));
        Assert.Same(grading, material.GetTexture("_ColorGrading"));
        Texture bloom = material.GetTexture("_BloomTex");
        Assert.Equal((Screen.width / 2, Screen.height / 2), (bloom.width, bloom.height));
        float ratio = 1f / (1f + 2f * compositing.m_bloomBlurIntensity);
        Vector4 kernel = new Vector4(compositing.m_bloomBlurSize, 0f, ratio, ratio * compositing.m_bloomBlurIntensity);
        Assert.Equal(kernel, TestSetup.Get<Material>(compositing, "m_bloomHBlurMaterial").GetVector("_Params"));
        Assert.Equal(kernel, TestSetup.Get<Material>(compositing, "m_bloomVBlurMaterial").GetVector("_Params"));
        Assert.Null(camera.targetTexture);

        // The overlay shows the composited frame blurred at half size, with the radial blur's bounds.
        Texture blurred = overlay.sharedMaterial.GetTexture("_MainTex");
        Assert.Equal((Screen.width / 2, Screen.height / 2), (blurred.width, blurred.height));
        Assert.Equal(blur.m_radialBlurEnd, overlay.sharedMaterial.GetFloat("_RadialBlurEnd"));
    }
}
