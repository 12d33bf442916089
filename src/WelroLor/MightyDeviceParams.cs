/*
 * Singleton component that holds the graphics settings chosen for the running device. On Awake,
 * SetDeviceParams reads a quality setting from DeviceBuckets and copies it into these members.
 * Vsync and resolution are applied directly to Unity, and the setting's audio options are applied
 * too. The other flags are only stored for other code to read. Update also shows a smoothed
 * frame-rate readout when a debug text is assigned and active.
 */
namespace WelroLor
{
    using Rendavio;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// This class is used to set device dependant parameters
    /// </summary>
    public class MightyDeviceParams : SingletonMonoBehaviour<MightyDeviceParams>
    {
        /// <summary>
        /// Does no setup; initialization happens in Awake.
        /// </summary>
        public MightyDeviceParams()
        {
          
        }

        // UnityC.QualitySettings.vSyncCount (0 == off, 1 == VBlank, 2 == 1/2 VBlank)
        public int VBlankCount
        {
            get
            {
                return UnityEngine.QualitySettings.vSyncCount;
            }
            set
            {
                // Writes straight to Unity, so the change takes effect globally at once and
                // nothing is cached here.
                UnityEngine.QualitySettings.vSyncCount = value;
            }
        }

        /// <summary>
        /// The setter casts this enum to int and uses the result as a pixel height.
        /// </summary>
        private DisplayResolution m_preferredResolution = DisplayResolution.HD_P;
        /// <summary>
        /// Static, so the device resolution is captured once per process and shared by every
        /// instance.
        /// </summary>
        private static bool deviceResolutionSet = false;
        private static Resolution deviceResolution;
        /// <summary>
        /// If this resolution is lower than the device resolution than it will set it
        /// </summary>
        public DisplayResolution PreferredResolution
        {
            get { return m_preferredResolution; }
            set
            {
                // The first assignment runs even when it equals the current value, so the call in
                // SetDeviceParams always applies. Later, assigning the same value does nothing.
                if (deviceResolutionSet == false || value != m_preferredResolution)
                {
                    if (deviceResolutionSet == false)
                    {
                        deviceResolutionSet = true;

                        Resolution[] resolutions = UnityEngine.Screen.resolutions;
                        // The last listed resolution is taken as the device's full resolution.
                        // When the list is empty, the current resolution is used instead.
                        if (resolutions.Length > 0)
                            deviceResolution = resolutions[resolutions.Length - 1];                 // last resolution is top option in option-screen
                        else
                            deviceResolution = UnityEngine.Screen.currentResolution;
                    }

                    m_preferredResolution = value;
                    // This only lowers the resolution: a preferred height above the device height
                    // changes nothing. The width keeps the device's aspect ratio, with integer
                    // division. For example, a 2560x1440 device with a preferred value of 720 gets
                    // 2560*720/1440 = 1280 by 720.
                    if ((int)m_preferredResolution <= deviceResolution.height)
                        UnityEngine.Screen.SetResolution(deviceResolution.width * (int)m_preferredResolution / deviceResolution.height, (int)m_preferredResolution, UnityEngine.Screen.fullScreen);
                }
            }
        }

        /// <summary>
        /// Is chromatic aberration enabled?
        /// </summary>
        private bool m_chromaticAberration = true;
        /// <summary>
        /// This and the following flags are plain stored values. Changing one triggers nothing
        /// here, and SetDeviceParams overwrites them all.
        /// </summary>
        public bool ChromaticAberration
        {
            get
            {
                return m_chromaticAberration;
            }
            set
            {
                m_chromaticAberration = value;
            }
        }

        /// <summary>
        /// MSAA level
        /// </summary>
        private MSAALevel m_msaa = MSAALevel.Four;
        /// <summary>
        /// The int is cast directly to and from MSAALevel, so it carries the enum's underlying
        /// value.
        /// </summary>
        public int MSAA
        {
            get
            {
                return (int)m_msaa;
            }
            set
            {
                m_msaa = (MSAALevel)value;
            }
        }

        /// <summary>
        /// Is full 32bit FP RT allowed?
        /// </summary>
        private bool m_fullPrecisionRT;
        public bool FullPrecisionRT
        {
            get
            {
                return m_fullPrecisionRT;
            }
            set
            {
                m_fullPrecisionRT = value;
            }
        }

        /// <summary>
        /// Is weather fx allowed?
        /// </summary>
        private bool m_weather = true;
        public bool Weather
        {
            get
            {
                return m_weather;
            }
            set
            {
                m_weather = value;
            }
        }

        /// <summary>
        /// Are point light allowed?
        /// </summary>
        private bool m_pointLight = true;
        public bool PointLight
        {
            get
            {
                return m_pointLight;
            }
            set
            {
                m_pointLight = value;
            }
        }

        /// <summary>
        /// Is height fog allowed?
        /// </summary>
        private bool m_heightFog = true;
        public bool HeightFog
        {
            get
            {
                return m_heightFog;
            }
            set
            {
                m_heightFog = value;
            }
        }

        /// <summary>
        /// Is detailed noise map allowed?
        /// </summary>
        private bool m_fbm = true;
        public bool FBM
        {
            get
            {
                return m_fbm;
            }
            set
            {
                m_fbm = value;
            }
        }

        /// <summary>
        /// Is distance fog allowed?
        /// </summary>
        private bool m_distanceFog = true;
        public bool DistanceFog
        {
            get
            {
                return m_distanceFog;
            }
            set
            {
                m_distanceFog = value;
            }
        }

        /// <summary>
        /// Are planar shadows for character allowed?
        /// </summary>
        private bool m_characterPlanarShadows = true;
        public bool CharacterPlanarShadows
        {
            get
            {
                return m_characterPlanarShadows;
            }
            set
            {
                m_characterPlanarShadows = value;
            }
        }

        /// <summary>
        /// Are volumetric clouds allowed?
        /// </summary>
        private bool m_clouds = true;
        public bool Clouds
        {
            get
            {
                return m_clouds;
            }
            set
            {
                m_clouds = value;
            }
        }

        // 0 is the standard, 10 no particles.
        private int m_vfxLodLevel = 10;

        /// <summary>
        /// Stored as given; the 0 to 10 range in the note above is not checked.
        /// </summary>
        public int VfxLodLevel
        {
            get
            {
                return m_vfxLodLevel;
            }

            set
            {
                m_vfxLodLevel = value;
            }
        }

        /// <summary>
        /// Determines device type/quality and sets global params accordingly
        /// </summary>
        public void SetDeviceParams()
        {
            // The call requires this out value, but it is not used afterwards.
            string thisNameShouldNeverShowWhenSetQualitySetting;
            DeviceBuckets.QualitySettingInfo qualitySetting = DeviceBuckets.DeviceBucketDatabase.GetCurrentQualitySetting(out thisNameShouldNeverShowWhenSetQualitySetting, "High-end");          // first get the quality score from DeviceBuckets
            // These two go through their property setters, so vsync and resolution are applied to
            // Unity. The fields below are assigned directly.
            VBlankCount = qualitySetting.VBlankCount;
            PreferredResolution = qualitySetting.PreferedResolution;
            m_chromaticAberration = qualitySetting.ChromaticAberration;
            m_msaa = qualitySetting.Msaa;
            m_fullPrecisionRT = qualitySetting.FullPrecisionRenderTarget;
            m_weather = qualitySetting.Weather;
            m_pointLight = qualitySetting.PointLight;
            m_distanceFog = qualitySetting.DistanceFog;
            m_heightFog = qualitySetting.HeightFog;
            m_fbm = qualitySetting.FBM;
            m_characterPlanarShadows = qualitySetting.CharacterPlanarShadows;
            m_clouds = qualitySetting.Clouds;
            m_vfxLodLevel = qualitySetting.VfxLodLevel;

            // Audio settings from the same quality setting are applied after the graphics values
            // are stored.
            qualitySetting.ApplyBuiltinUnityAudioSettings();
        }

        protected override void Awake()
        {
            // Base setup runs before the device settings are read and applied.
            base.Awake();

            SetDeviceParams();
        }

        // Framerate.
        float deltaTime = 0.0f;

        public UnityEngine.UI.Text DebugFPSCounter;

        private void Update()
        {
            // Averaging runs only while the counter is shown, so after the text is hidden and
            // shown again the average continues from its old value.
            if (DebugFPSCounter != null && DebugFPSCounter.gameObject.activeInHierarchy == true)
            {
                // Exponential moving average with weight 0.1: from 0.020 s, a 0.030 s frame gives
                // 0.02 + 0.01 * 0.1 = 0.021 s. Because the average starts at 0, the first frames
                // read high. A 0.02 s first frame gives 0.002 s, or 500 FPS.
                deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
                // FPS is the truncated reciprocal of the average, and MS is the average in
                // milliseconds. An average of 0.021 s shows "FPS = 47 MS = 21.00".
                DebugFPSCounter.text = string.Format("FPS = {0} MS = {1:F2}", (int)(1.0f / deltaTime), deltaTime * 1000.0f);
            }
        }
    }
}
