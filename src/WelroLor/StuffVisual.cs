/*
 * Asset describing one gear item's look and drop rules: slot, type, element, mesh placement, VFX,
 * thumbnail, tier, reward sources, lootability and the rank-max and quality ranges it may roll
 * with. LoadStuffVisual fetches one by GUID from the asset database.
 */
using UnityEngine;

namespace WelroLor
{
    public class StuffVisual : MightyScriptableObject
    {
        /// <summary>
        /// Shared upper bound for both rank-max Range sliders; attribute arguments must be
        /// compile-time constants, hence const.
        /// </summary>
        private const byte s_maxRankMax = (byte)5;

        private const byte s_defaultRankMax_min = (byte)1;
        private const byte s_defaultRankMax_max = (byte)5;

        private const byte s_defaultQualityMin = (byte)1;
        private const byte s_defaultQualityMax = (byte)4;

        public GearSlot m_gearSlot;
        public GearType m_gearType;
        public GearElement m_element;
        public string m_localizationID;

        public GameObject m_mesh;
        public Vector3 m_localPosition;
        public Vector3 m_localRotation;
        public GameObject m_vfx;
        public Sprite m_thumbnailSprite;

        [Range(1, 4)]
        public byte m_tier = 1;

        public RewardSource[] m_rewardSources;

        [Range(1, s_maxRankMax)]
        public byte m_rankMax_min = s_defaultRankMax_min;

        [Range(1, s_maxRankMax)]
        public byte m_rankMax_max = s_defaultRankMax_max;

        [Range(1, 4)]
        public byte m_qualityMin = s_defaultQualityMin;

        [Range(1, 4)]
        public byte m_qualityMax = s_defaultQualityMax;

        public bool m_isLootable = true;

        /// <summary>
        /// The cast throws InvalidCastException if the GUID resolves to an asset of another type.
        /// </summary>
        public static StuffVisual LoadStuffVisual(string stuffVisualGUID)
        {
            return (StuffVisual)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(stuffVisualGUID, "Data/AssetDatabase");
        }
    }
}
