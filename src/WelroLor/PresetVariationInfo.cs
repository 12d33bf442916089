/*
 * Applies one visual variation of a preset. It first runs the linked PresetInfo, then sets global
 * shader values and render settings. When the MightyDataManager singleton exists, it also pushes
 * colors and keywords to that manager's camera, environment materials, point light and vignetting,
 * and then notifies the current level. Each protected override calls its base version first and
 * then adds the values this class owns, so these values are set after the base ones.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public class PresetVariationInfo : VariationInfo
    {
        #region Public interface

        public override void ApplyVariation()
        {
            // Applies all variations of the preset
            Preset.ApplyPreset();

            ApplyGlobalShaderParameters();

            ApplyParametersToRenderSettings();


            // Without a created data manager, only the preset, the shader globals and the ambient
            // light are applied. IsCreated is checked before Instance is read.
            if (SingletonMonoBehaviour<MightyDataManager>.IsCreated())
            {
                MightyDataManager dataInstance = MightyDataManager.Instance;

                if (dataInstance.MainCamera != null)
                {
                    ApplyParametersToCamera(dataInstance.MainCamera);
                }

                ApplyParametersToEnvironmentMaterials(dataInstance.GetAllEnvironmentMaterials());

                if (dataInstance.PointLight != null)
                {
                    dataInstance.PointLight.color = PointLightColor;
                }

                ApplyParametersToVignetting(dataInstance.VignettingMaterial);

                if (dataInstance.CurrentLevel != null)
                {
                    // The level is notified last, after the camera, materials, light and
                    // vignetting have received the new values.
                    dataInstance.CurrentLevel.OnPresetVariationApplied(this);
                }
            }
        }

        protected override void ApplyParametersToEnvironmentMaterial(Material mat)
        {
            base.ApplyParametersToEnvironmentMaterial(mat);

            // The two keywords are set as a pair, one disabled and one enabled, so this call never
            // leaves both on from an earlier variation.
            if (MightyDeviceParams.Instance.PointLight)
            {
                mat.DisableKeyword("POINT_LIGHT_OFF");
                mat.EnableKeyword("POINT_LIGHT");
            }
            else
            {
                mat.DisableKeyword("POINT_LIGHT");
                mat.EnableKeyword("POINT_LIGHT_OFF");
            }
        }

        protected override void ApplyParametersToCamera(Camera mainCamera)
        {
            base.ApplyParametersToCamera(mainCamera);

            // Only the background color is taken into account.
            mainCamera.backgroundColor = CameraBackColor;
        }

        protected override void ApplyGlobalShaderParameters()
        {
            base.ApplyGlobalShaderParameters();

            // Currently using global uniform variables is the simplest solution
            // to share data between shaders (such as point light position, blob shadow texture...)

            Shader.SetGlobalFloat("_PointLightRadius", PointLightRadius);
            Shader.SetGlobalFloat("_PointLightFalloff", PointLightFalloff);
            Shader.SetGlobalColor(s_OutlineColorUniform, CharacterOutlineColor);
        }

        protected override void ApplyParametersToRenderSettings()
        {
            base.ApplyParametersToRenderSettings();

            RenderSettings.ambientLight = GlobalAmbientColor;
        }
        #endregion

        #region Variations
        /// <summary>
        /// ApplyVariation calls ApplyPreset on this field without a null check, so it must be
        /// assigned.
        /// </summary>
        public PresetInfo Preset;

        public Color CameraBackColor;

        public Color CharacterOutlineColor;
        public Color GlobalAmbientColor;
        public Color PointLightColor;
        public float PointLightRadius;
        public float PointLightFalloff;

        public Color BlobShadowColor;
        #endregion
    }
}
