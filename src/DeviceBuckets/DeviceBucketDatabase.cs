/*
 * Picks the quality bucket for the running device from a JSON table that is loaded once from
 * Resources and then cached. GetCurrentQualitySetting tries three sources in a fixed order. First,
 * a device record matching the model name, if a family lists that record. Second, a GPU rating
 * that lists the graphics device name. Last, the setting named by the caller. Families and ratings
 * point at a QualitySettingInfo through QualitySettingID, and a match whose ID resolves to no
 * setting is skipped so the search goes on. The chosen QualitySettingInfo holds the settings, and
 * ApplyBuiltinUnityAudioSettings pushes its voice counts into the audio engine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelroLor;

namespace DeviceBuckets {
    /// <summary>
    /// The graphics and audio settings of one quality bucket; QualitySettingID indexes it.
    /// </summary>
    [Serializable]
    public class QualitySettingInfo {
        public string Name;
        public int QualitySettingID;
        public int VBlankCount = 1;
        public DisplayResolution PreferedResolution = DisplayResolution.HD_P;
        public bool ChromaticAberration = true;
        public MSAALevel Msaa = MSAALevel.Four;
        public bool FullPrecisionRenderTarget;
        public bool Weather = true;
        public bool PointLight = true;
        public bool DistanceFog = true;
        public bool HeightFog = true;
        public bool FBM = true;
        public bool CharacterPlanarShadows = true;
        public bool Clouds = true;
        public int VfxLodLevel = 10;
        /// <summary>
        /// The voice counts are read only by ApplyBuiltinUnityAudioSettings.
        /// </summary>
        public int NumRealVoices = 32;
        public int NumVirtualVoices = 512;

        /// <summary>
        /// Sets the engine's voice counts to this bucket's.
        /// </summary>
        public void ApplyBuiltinUnityAudioSettings() {
            AudioConfiguration configuration = AudioSettings.GetConfiguration();
            // AudioSettings.Reset reinitialises the audio system, so it is only called when a
            // voice count actually differs from the current configuration.
            if (configuration.numRealVoices == NumRealVoices && configuration.numVirtualVoices == NumVirtualVoices) {
                return;
            }

            configuration.numRealVoices = NumRealVoices;
            configuration.numVirtualVoices = NumVirtualVoices;
            AudioSettings.Reset(configuration);
        }
    }

    /// <summary>
    /// The device records, read from the JSON TextAsset Resources/DeviceBuckets.
    /// </summary>
    [Serializable]
    public class DeviceBucketDatabase {
        public const string c_resourcePath = "DeviceBuckets";

        public List<DeviceInfo> Devices = new List<DeviceInfo>();
        public List<FamilyInfo> Families = new List<FamilyInfo>();
        public List<GPURatingInfo> GPURatings = new List<GPURatingInfo>();
        public List<QualitySettingInfo> QualitySettings = new List<QualitySettingInfo>();

        private static DeviceBucketDatabase s_database;

        /// <summary>
        /// The table is built on first access and kept for the rest of the run. If the asset is
        /// missing, the result is an empty database, so every lookup falls through to the caller's
        /// default.
        /// </summary>
        private static DeviceBucketDatabase Database {
            get {
                if (s_database == null) {
                    TextAsset data = Resources.Load<TextAsset>(c_resourcePath);
                    s_database = data != null ? JsonUtility.FromJson<DeviceBucketDatabase>(data.text) : new DeviceBucketDatabase();
                }

                return s_database;
            }
        }

        /// <summary>
        /// The bucket of this device: by its model's family first, then by its GPU's rating, else
        /// the bucket named defaultName (built with default settings when the data lacks it).
        /// bucketName tells which family, rating or default matched.
        /// </summary>
        public static QualitySettingInfo GetCurrentQualitySetting(out string bucketName, string defaultName) {
            DeviceBucketDatabase database = Database;
            QualitySettingInfo setting;

            string deviceModel = SystemInfo.deviceModel;
            foreach (DeviceInfo device in database.Devices) {
                // A record matches when either its ModelName or its Name equals
                // SystemInfo.deviceModel. The family lists are then searched for the record's
                // Name, not its model.
                if (device.ModelName != deviceModel && device.Name != deviceModel) {
                    continue;
                }

                foreach (FamilyInfo family in database.Families) {
                    // The first family in list order that lists the device and has a resolvable ID
                    // wins. If several device records match, each one is tried in turn.
                    if (family.DeviceNameList.Contains(device.Name) && database.TryGetSetting(family.QualitySettingID, out setting)) {
                        bucketName = family.FamilyName;
                        return setting;
                    }
                }
            }

            string gpuName = SystemInfo.graphicsDeviceName;
            // GPU ratings are consulted only when no device family produced a setting.
            foreach (GPURatingInfo rating in database.GPURatings) {
                if (rating.GPUList.Contains(gpuName) && database.TryGetSetting(rating.QualitySettingID, out setting)) {
                    bucketName = rating.RatingName;
                    return setting;
                }
            }

            bucketName = defaultName;
            foreach (QualitySettingInfo qualitySetting in database.QualitySettings) {
                if (qualitySetting.Name == defaultName) {
                    return qualitySetting;
                }
            }

            // The fallback is built fresh on every call, so changes to it are not kept. Its
            // QualitySettingID stays 0, and the other fields keep their initialiser values.
            return new QualitySettingInfo { Name = defaultName };
        }

        /// <summary>
        /// Returns the first setting with the given id, so when IDs are duplicated, the earliest
        /// entry in the list wins.
        /// </summary>
        private bool TryGetSetting(int id, out QualitySettingInfo setting) {
            setting = QualitySettings.Find(s => s.QualitySettingID == id);
            return setting != null;
        }
    }
}
