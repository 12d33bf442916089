using System;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Redirects the camera into its own render texture, then composites bloom, colour grading and
    /// chromatic aberration onto the screen.
    /// </summary>
    [AddComponentMenu("Mighty/PostFx")]
    [RequireComponent(typeof(Camera))]
    public class GameCompositing : MonoBehaviour
    {
        #region SerializedVariables
        /// <summary>
        /// Compositing shader (which applies bloom, color grading and chromatic aberration)
        /// </summary>
        public Shader m_compositingShader;

        /// <summary>
        /// Color grading ramp
        /// </summary>
        public Texture m_colorGradingTexture;

        /// <summary>
        /// Fragment shader that aggregates all bloom mask
        /// </summary>
        public Shader m_bloomMaskShader;
        /// <summary>
        /// Fragment shader that blurs the bloom mask sending by the Bloom Mask Shader
        /// </summary>
        public Shader m_bloomBlurShader;

        /// <summary>
        /// Bloom intensity from [0;1]
        /// </summary>
        [Range(0, 1.0f)]
        public float m_bloomBlurIntensity = 0.6312729f;
        /// <summary>
        /// Horizontal/Vertical blur intensity
        /// </summary>
        [Range(1.0f, 10f)]
        public float m_bloomBlurSize = 1.5f;
        /// <summary>
        /// Combining intensity of the blurred bloom mask with the camera render texture.
        /// </summary>
        [Range(0, 1.0f)]
        public float m_bloomIntensity = 1.0f;
        /// <summary>
        /// Chromatic aberration (a slit of the channel with one another)
        /// </summary>
        [Range(0, 0.01f)]
        public float m_chromaticAberrationIntensity = 0.001f;
        /// <summary>
        /// Radial Blur post fx will activate the rendering of the final screen in a render texture
        /// </summary>
        public bool m_radialBlur = true;
        #endregion

        #region Members
        Material m_bloomHBlurMaterial;
        Material m_bloomVBlurMaterial;
        Material m_bloomMaskMaterial;

        Material m_compositingMaterial;
        Camera m_camera;
        RenderTexture m_cameraRT;
        RenderTexture m_compositingRT;
        #endregion

        #region Getters
        /// <summary>
        /// The Render Texture where the camera has been previously written.
        /// </summary>
        public RenderTexture GetCompositingRenderTexture()
        {
            return m_compositingRT;
        }
        #endregion

        void Start()
        {
            m_compositingMaterial = new Material(m_compositingShader);
            m_bloomMaskMaterial = new Material(m_bloomMaskShader);
            m_bloomHBlurMaterial = new Material(m_bloomBlurShader);
            m_bloomVBlurMaterial = new Material(m_bloomBlurShader);

            // Devices without chromatic aberration in their parameters force the intensity to 0,
            // which disables the keyword below.
            m_chromaticAberrationIntensity = SingletonMonoBehaviour<MightyDeviceParams>.Instance.ChromaticAberration ? m_chromaticAberrationIntensity : 0.0f;

            m_bloomVBlurMaterial.EnableKeyword(CompositingParameters.BlurVerticalKeyword);
            m_bloomHBlurMaterial.EnableKeyword(CompositingParameters.BlurHorizontalKeyword);

            if (m_chromaticAberrationIntensity > 0)
            {
                m_compositingMaterial.EnableKeyword(CompositingParameters.ChromaticAberrationKeyword);
                // Passes opposite offsets for the two sides of the split. Example: 0.001 becomes
                // (-0.001, 0.001).
                m_compositingMaterial.SetVector(
                    CompositingParameters.ChromaticAberrationIntensityParameter, new Vector2(-m_chromaticAberrationIntensity,m_chromaticAberrationIntensity));
            }
            else
            {
                m_compositingMaterial.DisableKeyword(CompositingParameters.ChromaticAberrationKeyword);
            }

            m_camera = GetComponent<Camera>();
            // Sized once at Start from the screen size, so a later resolution change is not picked
            // up.
            m_cameraRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
            m_cameraRT.name = "CameraRT";
            m_cameraRT.antiAliasing = SingletonMonoBehaviour<MightyDeviceParams>.Instance.MSAA;

            // CompositingRT only exists when radial blur is on; otherwise
            // GetCompositingRenderTexture returns null.
            if (m_radialBlur)
            {
                m_compositingRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
                m_compositingRT.name = "CompositingRT";
            }
        }

        static class CompositingParameters
        {
            public const string BlurHorizontalKeyword = "Horizontal";
            public const string BlurVerticalKeyword = "Vertical";
            public const string ChromaticAberrationKeyword = "CHROMATIC_ABERRATION";

            public const string BlurParameters = "_Params";
            public const string ColorGradingTextureParameter = "_ColorGrading";
            public const string BloomTextureParameter = "_BloomTex";
            public const string BloomIntensityParameter = "_BloomIntensity";
            public const string ChromaticAberrationIntensityParameter = "_ChromaticAberrationIntensity";
        }

        /// <summary>
        /// First draw the camera render texture in the compositing rendertexture,
        /// then apply the effect with the screen resolution.
        /// </summary>
        void OnPreRender()
        {
            // Start may not have run yet, and without a render target there is nothing to
            // redirect.
            if(m_cameraRT == null)
            {
                return;
            }
            // Will render the camera render texture in our render texture
            m_camera.targetTexture = m_cameraRT;            
        }

        /// <summary>
        /// In the OnPostRender method we apply our fx and eventually blit it to the orginal
        /// camera render texture.
        /// </summary>
        void OnPostRender()
        {
            if (m_cameraRT == null)
            {
                return;
            }
            // Downscale resolution
            Vector2 renderTextureResolution = new Vector2(Screen.width, Screen.height);
            // Bloom runs at half resolution. Example: 1920x1080 gives 960x540.
            renderTextureResolution *= 0.5f;
            
            // Choose 16 bit format which is more efficient UNLESS
            // it is not supported or full precision has been required within the settings
            RenderTextureFormat renderTextureFormat = RenderTextureFormat.ARGB32;
            if (!SingletonMonoBehaviour<MightyDeviceParams>.Instance.FullPrecisionRT && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565))
            {
                renderTextureFormat = RenderTextureFormat.RGB565;
            }

            // Create a blit mask texture that will be used in the next fragment shader
            RenderTexture bloomMask = RenderTexture.GetTemporary((int)renderTextureResolution.x, (int)renderTextureResolution.y, 0, renderTextureFormat);
            Graphics.Blit(m_cameraRT, bloomMask, m_bloomMaskMaterial);

            // Compute material parameters
            // Magic normalization factor to two-pass a gaussian kernel which as distance scales as a factor of 2,
            // Gaussian distribution contains 99.87% of all information (assuming bias of 3 for r2).
            float bloomBlurNormalizedRatio = 1f / (1f + m_bloomBlurIntensity * 2f);
            // Intensity slider normalization by dividing the slider value by the sum of two weights.
            // Multiply the value by intensity further weights the effect.
            float bloomBlurNormalizedIntensity = bloomBlurNormalizedRatio * m_bloomBlurIntensity;

            m_bloomHBlurMaterial.SetVector(CompositingParameters.BlurParameters, new Vector4(m_bloomBlurSize, 0, bloomBlurNormalizedRatio, bloomBlurNormalizedIntensity));
            m_bloomVBlurMaterial.SetVector(CompositingParameters.BlurParameters, new Vector4(m_bloomBlurSize, 0, bloomBlurNormalizedRatio, bloomBlurNormalizedIntensity));

            // Apply expensive multi-pass Gaussian blur to downsampled image
            RenderTexture blurred1 = RenderTexture.GetTemporary((int)renderTextureResolution.x, (int)renderTextureResolution.y, 0, renderTextureFormat);
            Graphics.Blit(bloomMask, blurred1, m_bloomVBlurMaterial);

            RenderTexture blurred2 = RenderTexture.GetTemporary((int)renderTextureResolution.x, (int)renderTextureResolution.y, 0, renderTextureFormat);
            Graphics.Blit(blurred1, blurred2, m_bloomHBlurMaterial);            

            // Release temporary buffer
            RenderTexture.ReleaseTemporary(blurred1);
            RenderTexture.ReleaseTemporary(bloomMask);

            // Then we apply our compositing to the camera render texture
            m_camera.targetTexture = null;
            m_compositingMaterial.SetFloat(CompositingParameters.BloomIntensityParameter, m_bloomIntensity);
            m_compositingMaterial.SetTexture(CompositingParameters.ColorGradingTextureParameter, m_colorGradingTexture);
            m_compositingMaterial.SetTexture(CompositingParameters.BloomTextureParameter, blurred2);

            if (m_radialBlur)
            {
                Graphics.Blit(m_cameraRT, m_compositingRT, m_compositingMaterial);
                // Discarding after the blit tells the GPU the contents are no longer needed,
                // avoiding a costly restore on tile-based hardware.
                m_cameraRT.DiscardContents();

                // Blit it to the null render texture, it will then be displayed in the GameCamera component
                // with the effects that originally goes with the RenderTexture
                Graphics.Blit(m_compositingRT, null);
            }
            else
            {
                Graphics.Blit(m_cameraRT, null, m_compositingMaterial);
                m_cameraRT.DiscardContents();
            }
            
            RenderTexture.ReleaseTemporary(blurred2);
        }
    }
}
