/*
 * Holds the look of an environment variation as a ScriptableObject: environment colors, height and
 * distance fog, vignetting, shadow color, color grading, cloud layers and a weather prefab.
 * Subclasses implement ApplyVariation. The protected helpers push these values into environment
 * materials, the camera's GameCompositing component, a global shader color, RenderSettings and a
 * vignetting material. CreateClouds and CreateWeather build scene objects and hand them back
 * through ref parameters. Which effects apply is read from the MightyDeviceParams singleton each
 * time a helper runs.
 */
namespace WelroLor
{
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class VariationInfo : MightyScriptableObject
{
    #region PRIVATE\PROTECTED

    // Shader uniforms names.
    protected static class EnvironmentUniforms
    {
        /// <summary>
        /// These names must match the shader properties of the environment materials, because
        /// ApplyParametersToEnvironmentMaterial writes the Environment fields into them.
        /// </summary>
        public const string DiffuseTexture      = "_MainTex";
        public const string FirstColor          = "_FirstColor";
        public const string SecondColor         = "_SecondColor";
        public const string ThirdColor          = "_ThirdColor";
        public const string HeightFogColor      = "_HeightFogColor";
        public const string HeightFogStart      = "_HeightFogStart";
        public const string HeightFogEnd        = "_HeightFogEnd";
        public const string HeightFogBrightness = "_HeightFogBrightness";
        public const string HeightFogZoom       = "_HeightFogZoom";
        public const string HeightFogSpeed      = "_HeightFogSpeed";
        public const string HeightFogGain       = "_HeightFogGain";
        public const string GlowColor           = "_GlowColor";
    }

    protected static class EnvironmentKeywords
    {
        /// <summary>
        /// HEIGHT_FOG, FBM and HEIGHT_FOG_OFF are switched so that exactly one of the three is
        /// enabled on a material after each apply.
        /// </summary>
        public const string HeightFog       = "HEIGHT_FOG";
        public const string HeightFog_Off   = "HEIGHT_FOG_OFF";
        public const string PointLight      = "POINT_LIGHT";
        public const string PointLight_Off  = "POINT_LIGHT_OFF";
        public const string FBM             = "FBM";
    }

    protected static class PointLightUniforms
    {
        public const string Radius = "_PointLightRadius";
        public const string Falloff = "_PointLightFalloff";
    }

    protected static class VignettingUniforms
    {
        /// <summary>
        /// Written by ApplyParametersToVignetting from the three Vignetting fields.
        /// </summary>
        public const string Color   = "_VignettingColor";
        public const string Start   = "_VignettingStart";
        public const string End     = "_VignettingEnd";
    }

    protected static string s_OutlineColorUniform       = "_OutlineColor";
    /// <summary>
    /// Set as a global shader value rather than per material, by ApplyGlobalShaderParameters.
    /// </summary>
    protected static string s_shadowColorUniform        = "_ShadowColor";

    /// <summary>
    /// Names given to the cloud root and weather objects created below.
    /// </summary>
    private const string c_rootCloudsName = "Clouds";
    private const string c_weatherName = "Weather";

    #endregion // PRIVATE\PROTECTED

	#region PUBLIC

    public Color EnvironmentFirstColor;
    public Color EnvironmentSecondColor;
    public Color EnvironmentThirdColor;
    public Color EnvironmentHeightFogColor;
    public float EnvironmentHeightFogStart;
    public float EnvironmentHeightFogEnd;
    /// <summary>
    /// Brightness, zoom, speed and gain reach materials only when both height fog and FBM are on.
    /// Color, start and end are written whenever height fog is on.
    /// </summary>
    public float EnvironmentHeightFogBrightness;
    public float EnvironmentHeightFogZoom;
    public float EnvironmentHeightFogSpeed;
    public float EnvironmentHeightFogGain;
    public Color EnvironmentGlowColor;

    public Color DistanceFogColor;
    public float DistanceFogStart;
    public float DistanceFogEnd;

    public Color VignettingColor;
    public float VignettingStart;
    public float VignettingEnd;

    public Color ShadowColor;

    /// <summary>
    /// Null leaves the camera's current color grading texture in place.
    /// </summary>
    public Texture2D ColorGradingTexture;

    /// <summary>
    /// One cloud object is instantiated per entry. This list must be non-null whenever CreateClouds
    /// gets past its early return.
    /// </summary>
    public List<CloudVariationData> CloudsData;
    public GameObject WeatherPrefab;

    public abstract void ApplyVariation();

    protected VariationInfo() : base()
    {
    }

    protected void ApplyParametersToEnvironmentMaterials(List<Material> mats)
    {
        foreach( Material mat in mats)
        {
            // Unity's bool conversion skips null and destroyed materials.
            if(mat)
            {
                ApplyParametersToEnvironmentMaterial(mat);
            }
        }
    }

    protected virtual void ApplyParametersToEnvironmentMaterial(Material mat)
    {
        mat.SetColor(EnvironmentUniforms.FirstColor, EnvironmentFirstColor);
        mat.SetColor(EnvironmentUniforms.SecondColor, EnvironmentSecondColor);
        mat.SetColor(EnvironmentUniforms.ThirdColor, EnvironmentThirdColor);
        mat.SetColor(EnvironmentUniforms.GlowColor, EnvironmentGlowColor);

        // Height fog.
        if( SingletonMonoBehaviour<MightyDeviceParams>.Instance.HeightFog )
        {
            mat.DisableKeyword(EnvironmentKeywords.HeightFog_Off);

            // The FBM variant replaces plain HEIGHT_FOG.
            if(SingletonMonoBehaviour<MightyDeviceParams>.Instance.FBM)
            {
                mat.DisableKeyword(EnvironmentKeywords.HeightFog);
                mat.EnableKeyword(EnvironmentKeywords.FBM);
                mat.SetFloat(EnvironmentUniforms.HeightFogBrightness, EnvironmentHeightFogBrightness);
                mat.SetFloat(EnvironmentUniforms.HeightFogSpeed, EnvironmentHeightFogSpeed);
                mat.SetFloat(EnvironmentUniforms.HeightFogGain, EnvironmentHeightFogGain);
                mat.SetFloat(EnvironmentUniforms.HeightFogZoom, EnvironmentHeightFogZoom);
            }
            else
            {
                mat.DisableKeyword(EnvironmentKeywords.FBM);
                mat.EnableKeyword(EnvironmentKeywords.HeightFog);
            }
            
            // Shared by both height fog variants.
            mat.SetColor(EnvironmentUniforms.HeightFogColor, EnvironmentHeightFogColor);
            mat.SetFloat(EnvironmentUniforms.HeightFogStart, EnvironmentHeightFogStart);
            mat.SetFloat(EnvironmentUniforms.HeightFogEnd, EnvironmentHeightFogEnd);
        }
        else
        {
            // With height fog off on the device, no fog values are written and only the off
            // keyword stays enabled.
            mat.DisableKeyword(EnvironmentKeywords.HeightFog);
            mat.DisableKeyword(EnvironmentKeywords.FBM);
            mat.EnableKeyword(EnvironmentKeywords.HeightFog_Off);
        }
    }

    protected virtual void ApplyParametersToCamera(Camera mainCamera)
    {
        // When ColorGradingTexture is set, the camera must carry a GameCompositing component,
        // because composit is used without a null check.
        GameCompositing composit = mainCamera.GetComponent<GameCompositing>();
        if( ColorGradingTexture != null )
        {
            // Use Color grading.
            composit.m_colorGradingTexture = ColorGradingTexture;
        }
    }

    protected virtual void ApplyGlobalShaderParameters()
    {
        Shader.SetGlobalColor(s_shadowColorUniform, ShadowColor);
    }    

    protected virtual void ApplyParametersToRenderSettings()
    {
        // By default, use distance fog and ambient.
        RenderSettings.fog = SingletonMonoBehaviour<MightyDeviceParams>.Instance.DistanceFog;
        // Mode, color and distances are written even when fog is off, so only the on flag depends
        // on the device. Linear fog ramps from DistanceFogStart to DistanceFogEnd.
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogColor = DistanceFogColor;
        RenderSettings.fogStartDistance = DistanceFogStart;
        RenderSettings.fogEndDistance = DistanceFogEnd;
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
    }

    protected void ApplyParametersToVignetting(Material mat)
    {
        mat.SetColor(VignettingUniforms.Color, VignettingColor);
        mat.SetFloat(VignettingUniforms.Start, VignettingStart);
        mat.SetFloat(VignettingUniforms.End, VignettingEnd);
    }

    public void CreateClouds(Transform parent, GameObject cloudsPrefab, ref GameObject cloudsInstance)
    {
        // Returning early here leaves any existing cloud root in place, whereas CreateWeather
        // destroys the old object first.
        if(SingletonMonoBehaviour<MightyDeviceParams>.Instance.Clouds == false
            || cloudsPrefab == null)
        {
            return;
        }

        if (cloudsInstance != null)
        {
            // The old root is destroyed at once together with its child clouds, so a repeated call
            // leaves a single root.
            UnityEngine.Object.DestroyImmediate(cloudsInstance);
        }

        cloudsInstance = new GameObject();
        cloudsInstance.name = c_rootCloudsName;
        cloudsInstance.transform.SetParent(parent);
        cloudsInstance.transform.position = Vector3.zero;
        cloudsInstance.transform.rotation = Quaternion.Euler(-90.0f, 0.0f, 0.0f);

        for (int i = 0; i < CloudsData.Count; ++i)
        {
            GameObject clouds = GameObject.Instantiate(cloudsPrefab);
            // SetParent keeps the world pose and position is then set in world space, so YPosition
            // is a world height whatever the root's rotation.
            clouds.transform.SetParent(cloudsInstance.transform);

            CloudVariationData cloudData = CloudsData[i];
            clouds.transform.position = new Vector3(0.0f,cloudData.YPosition,0.0f);

            // The prefab must carry MightyClouds. Its fields are set before Initialize, which runs
            // last.
            MightyClouds mightyClouds = clouds.GetComponent<MightyClouds>();
            mightyClouds.m_revolutionTime = cloudData.RevolutionTime;
            mightyClouds.m_cloudMesh = cloudData.CloudMesh;
            mightyClouds.m_ambientColor = cloudData.AmbientColor;
            mightyClouds.Initialize();
        }
    }

    public void CreateWeather(Transform cameraTransform, Light directionalLight, ref GameObject weather)
    {
        // This runs before the device and prefab checks. With weather off, the caller's reference
        // is left pointing to a destroyed object, which Unity's bool check treats as false.
        if(weather)
        {
            UnityEngine.Object.DestroyImmediate(weather);
        }

        if(SingletonMonoBehaviour<MightyDeviceParams>.Instance.Weather == false || WeatherPrefab == null)
        {
            return;
        }

        weather = GameObject.Instantiate(WeatherPrefab);
        weather.name = c_weatherName;
        // Parented to the camera with zero local offset and rotation, so it moves with the view.
        weather.transform.SetParent(cameraTransform);
        weather.transform.localPosition = Vector3.zero;
        weather.transform.localRotation = Quaternion.identity;

        Thunder thunder = weather.GetComponent<Thunder>();
        // Thunder is optional, and when present it receives this variation and the directional
        // light.
        if(thunder)
        {
            thunder.Initialize(this, directionalLight);
        }
    }

    #endregion // PUBLIC
}
}
