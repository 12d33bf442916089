/*
 * Serializable data records for devices and GPUs, plus groupings that tie sets of them to an
 * integer quality setting ID. The two grouping classes list their members by name strings, not by
 * object references.
 */
using System;
using System.Collections.Generic;

namespace DeviceBuckets {
    [Serializable]
    public class DeviceInfo {
        public string Name;
        public string Manufacturer;
        public string CodeName;
        public string ModelName;
        public string VallaraCategory;
    }

    [Serializable]
    public class FamilyInfo {
        public string FamilyName;
        public string CategoryName;
        public int QualitySettingID;
        /// <summary>
        /// Starts as an empty list, so names can be added without a null check.
        /// </summary>
        public List<string> DeviceNameList = new List<string>();
    }

    [Serializable]
    public class GPUInfo {
        public string FullName;
        public string Vendor;
        public string GPUName;
    }

    [Serializable]
    public class GPURatingInfo {
        public string RatingName;
        public int QualitySettingID;
        public List<string> GPUList = new List<string>();
    }
}
