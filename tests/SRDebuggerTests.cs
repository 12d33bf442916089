/*
 * Checks two debug-panel helpers. SRRetinaScaler switches a canvas to double-size constant pixels
 * on high-DPI screens. The bug-report screenshot coroutine stores a PNG of the full screen once
 * the frame has ended.
 */
using SRDebugger.Internal;
using SRF.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SRDebuggerTests
{
    [Theory]
    [InlineData(320f, 2f)]
    [InlineData(250f, 1f)]
    [InlineData(0f, 1f)]
    public void TheDebugPanelIsDrawnTwiceAsLargeOnlyOnScreensAboveTheThreshold(float dpi, float expectedScale)
    {
        TestSetup.FreshPlayer();
        float deviceDpi = Screen.dpi;
        // Screen.dpi is shared state, so it is restored in finally for later tests. A DPI of 0
        // stands for an unknown screen DPI and keeps the normal scale.
        Screen.dpi = dpi;
        try
        {
            var panel = new GameObject("DebugPanel");
            var scaler = panel.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            panel.AddComponent<SRRetinaScaler>();

            // One frame is enough for the scaler to have run.
            PlayerLoop.RunFrame();

            Assert.Equal(expectedScale, scaler.scaleFactor);
            // Only the doubled case switches to ConstantPixelSize; otherwise the
            // ScaleWithScreenSize set above is left in place.
            Assert.Equal(expectedScale > 1f ? CanvasScaler.ScaleMode.ConstantPixelSize : CanvasScaler.ScaleMode.ScaleWithScreenSize, scaler.uiScaleMode);
        }
        finally
        {
            Screen.dpi = deviceDpi;
        }
    }

    /// <summary>
    /// StartCoroutine needs a component instance to run on, and this empty one provides it.
    /// </summary>
    sealed class Panel : MonoBehaviour { }

    [Fact]
    public void ABugReportScreenshotIsAPngOfTheWholeScreenTakenAtTheEndOfTheFrame()
    {
        TestSetup.FreshPlayer();
        int width = Screen.width, height = Screen.height;
        bool fullScreen = Screen.fullScreen;
        Screen.SetResolution(64, 48, false);
        BugReportScreenshotUtil.ScreenshotData = null;
        try
        {
            new GameObject("BugReport").AddComponent<Panel>().StartCoroutine(BugReportScreenshotUtil.ScreenshotCaptureCo());
            // Right after starting, no data exists yet: the capture waits for the end of the frame
            // that follows.
            Assert.Null(BugReportScreenshotUtil.ScreenshotData);
            PlayerLoop.RunFrame();
        }
        finally
        {
            // The resolution is restored even if the frame throws, so later tests see the original
            // screen.
            Screen.SetResolution(width, height, fullScreen);
        }

        byte[] png = BugReportScreenshotUtil.ScreenshotData;
        // These four bytes are the start of the standard PNG signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[0..4]);
        // In the PNG format, bytes 16–23 hold the header chunk's width and height as big-endian
        // 32-bit integers. The shifts reassemble them to compare with 64 × 48.
        Assert.Equal((64, 48), (png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]));
    }
}
