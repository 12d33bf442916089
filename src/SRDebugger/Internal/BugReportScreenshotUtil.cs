/*
 * A coroutine that captures the screen to a PNG and keeps it in a static field. The field holds
 * one image at a time, so a new capture replaces the previous one, with a warning.
 */
using System.Collections;
using UnityEngine;

namespace SRDebugger.Internal
{
    public class BugReportScreenshotUtil
    {
        public static byte[] ScreenshotData;

        public static IEnumerator ScreenshotCaptureCo()
        {
            if (ScreenshotData != null)
            {
                Debug.LogWarning("[SRDebugger] Warning, overriding existing screenshot data.");
            }
            // Waiting for the end of the frame lets rendering finish before ReadPixels copies the
            // screen into the texture.
            yield return new WaitForEndOfFrame();
            var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();

            ScreenshotData = tex.EncodeToPNG();

            // The PNG bytes have already been encoded, so the texture is destroyed here and only
            // the byte array is kept.
            Object.Destroy(tex);
        }
    }
}
