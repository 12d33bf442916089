/*
 * Draws a blurred copy of the compositing render texture from GameCompositing onto an overlay
 * mesh, through a radial blur material. The copy is made with two separable blur passes. Awake
 * builds the materials and disables this component when the main camera has no GameCompositing.
 * OnPreRender makes the blurred texture for the frame, and OnPostRender releases it, so the two
 * callbacks must run as a pair.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [AddComponentMenu("Mighty/PostFx")]
    [RequireComponent(typeof(Camera))]
    public class RadialBlur : MonoBehaviour
    {
        public GameObject m_overlay;
        public Shader m_radialBlurShader;
        public Shader m_blurShader;

        /// <summary>
        /// Found on Camera.main, not on this object's own camera.
        /// </summary>
        private GameCompositing m_gameCompositing;
        /// <summary>
        /// Fetched lazily because GameCompositing creates it in its own Start. It stays null when
        /// that component has radial blur turned off.
        /// </summary>
        private RenderTexture m_compositingRT;
        private RenderTexture m_finalBlurRenderTexture;
        private Material m_radialBlurMaterial;
        private Material m_radialHBlurMaterial;
        private Material m_radialVBlurMaterial;

        [Range(0, 4)]
        public int m_radialBlurDownscale = 1;
        [Range(0, 1.0f)]
        public float m_blurIntensity = 0.6312729f;
        [Range(1.0f, 10f)]
        public float m_blurSize = 1.5f;
        [Range(0f, 1f)]
        public float m_radialBlurStart = 0.9f;
        [Range(0f, 1f)]
        public float m_radialBlurEnd = 1.8f;
        [Range(0f, 1f)]
        public float m_radialBlurIntensity = 1.0f;

        void Awake()
        {
            enabled = true;
            m_gameCompositing = Camera.main.GetComponent<GameCompositing>();
            if (!m_gameCompositing)
            {
                enabled = false;
                return;
            }

            m_radialVBlurMaterial = new Material(m_blurShader);
            m_radialHBlurMaterial = new Material(m_blurShader);
            m_radialVBlurMaterial.EnableKeyword("Vertical");
            m_radialHBlurMaterial.EnableKeyword("Horizontal");
            m_radialBlurMaterial = new Material(m_radialBlurShader);
            // The overlay mesh samples the radial material, which receives its textures and values
            // each frame in OnPreRender.
            m_overlay.GetComponent<MeshRenderer>().material = m_radialBlurMaterial;
        }

        void OnPreRender()
        {
            if (!m_compositingRT)
            {
                m_compositingRT = m_gameCompositing.GetCompositingRenderTexture();
            }

            // The 16-bit format is preferred, with ARGB32 as a fallback when the device does not
            // support it.
            RenderTextureFormat renderTextureFormat = RenderTextureFormat.RGB565;
            if (!SystemInfo.SupportsRenderTextureFormat(renderTextureFormat))
            {
                renderTextureFormat = RenderTextureFormat.ARGB32;
            }

            // Downscale resolution
            Vector2 renderTextureResolution = new Vector2(Screen.width, Screen.height);
            // Each downscale step halves both sides. Example: on a 1920x1080 screen, a value of 1
            // gives 960x540 and a value of 2 gives 480x270.
            renderTextureResolution *= Mathf.Pow(0.5f, m_radialBlurDownscale);

            // Magic normalization factor to two-pass a gaussian kernel which as distance scales as a factor of 2,
            // Gaussian distribution contains 99.87% of all information (assuming bias of 3 for r2).
            float bloomBlurNormalizedRatio = 1f / (1f + m_blurIntensity * 2f);
            // Intensity slider normalization by dividing the slider value by the sum of two weights.
            // Multiply the value by intensity further weights the effect.
            float bloomBlurNormalizedIntensity = bloomBlurNormalizedRatio * m_blurIntensity;
            m_radialHBlurMaterial.SetVector("_Params", new Vector4(m_blurSize, 0, bloomBlurNormalizedRatio, bloomBlurNormalizedIntensity));
            m_radialVBlurMaterial.SetVector("_Params", new Vector4(m_blurSize, 0, bloomBlurNormalizedRatio, bloomBlurNormalizedIntensity));

            RenderTexture rtHBlur = RenderTexture.GetTemporary((int)renderTextureResolution.x, (int)renderTextureResolution.y, 0, renderTextureFormat);
            // The horizontal pass reads the compositing texture. Its contents are then discarded,
            // because this is the only read this frame.
            Graphics.Blit(m_compositingRT, rtHBlur, m_radialHBlurMaterial);
            m_compositingRT.DiscardContents();

            // Kept in a field rather than a local so that OnPostRender can release it once the
            // overlay has drawn with it.
            m_finalBlurRenderTexture = RenderTexture.GetTemporary((int)renderTextureResolution.x, (int)renderTextureResolution.y, 0, renderTextureFormat);
            Graphics.Blit(rtHBlur, m_finalBlurRenderTexture, m_radialVBlurMaterial);
            
            RenderTexture.ReleaseTemporary(rtHBlur);

            m_radialBlurMaterial.SetTexture("_MainTex", m_finalBlurRenderTexture);
            m_radialBlurMaterial.SetFloat("_RadialBlurStart", this.m_radialBlurStart);
            m_radialBlurMaterial.SetFloat("_RadialBlurEnd", this.m_radialBlurEnd);
            m_radialBlurMaterial.SetFloat("_RadialBlurIntensity", this.m_radialBlurIntensity);
        }

        /// <summary>
        /// Releases the blurred render texture once the frame has been rendered.
        /// </summary>
        void OnPostRender()
        {
            // Returns the texture taken in OnPreRender; the radial material still holds it until
            // the next OnPreRender assigns a new one.
            RenderTexture.ReleaseTemporary(m_finalBlurRenderTexture);
        }
    }
}
