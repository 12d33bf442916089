/*
 * Holds one gear item's saved progression state and the rules for advancing it: rank, upgrade
 * level, quality (affix level) and accumulated fuse points. Upgrade raises UpgradeLevel up to the
 * rank's cap. RankUp then resets UpgradeLevel and raises RankLevel, and both recompute the cached
 * Stats and Metascore through UpdateGearScores. AddFusePoints spends points against per-level
 * requirements to raise AffixLevel. Comparisons with the equipped gear of the same slot read the
 * cached scores, so UpdateGearScores must have run first. Static helpers parse gear ids, convert
 * gear to and from a Base64 JSON string, and build cached "current|max" strings for tracking.
 */
using Rendavio;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Together with the SerializeField fields, this marks the state that JsonUtility writes and
    /// reads in GearToUrl and UrlToGear.
    /// </summary>
    [Serializable]
    public class Gear : IAffixMatchComparable
    {
        [SerializeField]
        public string VisualGUID;
        [SerializeField]
        public GearElement Element;
        [SerializeField]
        public GearType EquipmentType;
        [SerializeField]
        public ushort UpgradeLevel;// if changed then UpdateGearScores
        [SerializeField]
        public byte RankLevel;// if changed then UpdateGearScores
        [SerializeField]
        public byte RankLevelMax = 1;
        [SerializeField]
        public byte AffixLevel;
        [SerializeField]
        public byte AffixLevelMax;// if changed then UpdateGearScores
        [SerializeField]
        public string AffixGUID;

        /// <summary>
        /// Passed to GearGenerator when computing full-potential stats; new gear starts at the
        /// midpoint 0.5.
        /// </summary>
        [SerializeField]
        public float Alignment = 0.5f;

        /// <summary>
        /// Points accumulated toward the next quality level; AddFusePoints resets it to 0 each time
        /// AffixLevel rises.
        /// </summary>
        [SerializeField]
        private ushort m_fusePoints=0;

        /// <summary>
        /// Matches ids like Gear_&lt;type&gt;_SR_&lt;digit&gt;_QU_&lt;digit&gt;_&lt;element&gt;;
        /// the two level groups each take exactly one digit.
        /// </summary>
        private static Regex s_gearRegex = new Regex("Gear_(\\S+)_SR_(\\d)_QU_(\\d)_(\\S+)");

        /// <summary>
        /// Derived data kept out of serialization; a gear read back by UrlToGear has no Stats and a
        /// zero Metascore until UpdateGearScores runs.
        /// </summary>
        [NonSerialized]
        private StatsComponent m_stats;
        [NonSerialized]
        private StatsComponent m_fullPotentialStats;
        [NonSerialized]
        private float m_metascore;

        /// <summary>
        /// Outputs get defaults first, and the method returns false when the id does not match.
        /// When it matches but the type or element text is not an enum member name, it throws
        /// ArgumentException. For example, "Gear_Helmet_SR_3_QU_2_Neutral" gives Helmet, rank 3,
        /// affix 2, Neutral.
        /// </summary>
        public static bool GetGearDataFromID(string id, out GearType gearType, out int rankMaxLevel, out int affixMaxLevel, out GearElement gearElement)
        {
            MatchCollection matches = s_gearRegex.Matches(id);
            gearType = GearType.Helmet;
            rankMaxLevel = 0;
            affixMaxLevel = 0;
            gearElement = GearElement.Neutral;
            if (matches.Count == 0)
                return false;

            GroupCollection groups = matches[0].Groups;
            string gearTypeStr = groups[1].Value;
            // The element group is greedy and takes everything after the quality digit and its
            // underscore, including any further underscores.
            string gearElementStr = groups[4].Value;
            bool rStarParseResult = int.TryParse(groups[2].Value, out rankMaxLevel);
            bool rAffixParseResult = int.TryParse(groups[3].Value, out affixMaxLevel);

            try
            {
                gearType = (GearType)Enum.Parse(typeof(GearType), gearTypeStr);
            }
            catch (ArgumentException)
            {
                throw new ArgumentException(string.Format("Wrong format for id {0} : unknown gear type {1}", id, gearTypeStr));
            }

            try
            {
                gearElement = (GearElement)Enum.Parse(typeof(GearElement), gearElementStr);
            }
            catch
            {
                throw new ArgumentException(string.Format("Wrong format for id {0} : unknown gear element {1}", id, gearElementStr));
            }

            return true;
        }

        public StatsComponent Stats { get { return m_stats; } }
        public float Metascore { get { return m_metascore; } }
        public bool IsEquipped { get { return MightyGlobalData.Instance.PlayerProfile.Stash.IsStuffEquipped(this, true); } }
        public bool IsEquippedElsewhere { get { return MightyGlobalData.Instance.PlayerProfile.Stash.IsStuffEquipped(this, false); } }
        public GearSlot GearSlot { get { return GearSystemData.GetSlotFromGearType(EquipmentType); } }
        public int FullPotentialStatsLevel { get { return GearSystemData.ComputePotentialStatsLevel(RankLevelMax, AffixLevelMax); } }
        public int StatsLevel { get { return GearSystemData.ComputeStatsLevel(RankLevel, UpgradeLevel, AffixLevelMax); } }
        public StatsComponent FullPotentialStats { get { return m_fullPotentialStats; } }
        public float UpgradeRatio
        {
            get
            {
                // The divisor is one more than the upgrade cap. With a cap of 4, UpgradeLevel 4
                // gives 4/5 = 0.8, so the ratio stays below 1 while Upgrade is the only thing
                // raising the level.
                float maxLevel = 1 + GearSystemData.GetMaxUpgrade(RankLevel);
                if (UpgradeLevel > maxLevel)
                    throw new Exception("UpgradeLevel > maxLevel !");

                return UpgradeLevel / maxLevel;
            }
        }
        public ushort RequiredFusePoints
        {
            get
            {
                // Throws at maximum quality, which is why AddFusePoints checks CanUpgradeQuality
                // before reading this again after each level-up.
                if (!CanUpgradeQuality())
                    throw new Exception("Cannot upgrade quality!");
                return Singleton<GearSystemData>.Instance.GetFuseRequirement(this);
            }
        }

        
        public ushort FusePoints
        {
            get { return m_fusePoints; }
            set
            {
                // Increases go through AddFusePoints, which may raise AffixLevel and leave fewer
                // stored points than were assigned. For example, with 30 stored, setting 50 adds
                // 20. Equal or lower values are stored directly without the max-quality check.
                if (value > m_fusePoints)
                {
                    AddFusePoints((ushort)(value - m_fusePoints));
                }
                else
                {
                    m_fusePoints = value;
                }
            }

        }

        byte IAffixMatchComparable.AffixLevelMax { get { return AffixLevelMax; } }
        GearSlot IAffixMatchComparable.GearSlot { get { return GearSlot; } }

        /// <summary>
        /// True only when the gear has a quality range and an affix id.
        /// </summary>
        public bool HasAffix {  get { return (AffixLevelMax > 0 && !string.IsNullOrEmpty(AffixGUID));  } }

        public void UpdateGearScores()
        {
            // Checks the quality invariant before scoring; GetItemInfo then writes both cached
            // fields.
            if (AffixLevel > AffixLevelMax)
                throw new Exception("AffixLevel > AffixLevelMax! : " + AffixLevel + ">" + AffixLevelMax);

            Singleton<GearGenerator>.Instance.GetItemInfo(this, out m_metascore, out m_stats);
        }

        public bool CanUpgradeQuality()
        {
            return (AffixLevel < AffixLevelMax);
        }
        /// <summary>
        /// Add (absolute) fuse points, upgrading Quality stars when needed.
        /// </summary>
        /// <returns>Whether at least one round of Quality points addition was initiated</returns>
        public bool AddFusePoints(ushort grantedFP)
        {
            // Throws even for zero points when the gear is already at maximum quality.
            if (!CanUpgradeQuality())
            {
                throw new Exception("Can't upgrade quality!");
            }
            bool ret = false;
            // Works in int so that stored points plus granted points cannot wrap. Only a remainder
            // below the current requirement is cast back to ushort, and such a remainder always
            // fits.
            int fpToApply = grantedFP;
            while (fpToApply != 0)
            {
                int newFP = m_fusePoints + fpToApply;
                int tmpReqFP = RequiredFusePoints;
                if (newFP >= tmpReqFP)
                {
                    AffixLevel++;
                    fpToApply = newFP - tmpReqFP;
                    m_fusePoints = 0;
                    ret = true;
                    //if we can't do more fusion skip the remaining FPs
                    if (!CanUpgradeQuality())
                    {
                        return ret;
                    }
                }
                else
                {
                    fpToApply = 0;
                    m_fusePoints = (ushort)newFP;
                }
            }
            return ret;
        }

        public bool CanUpgrade()
        {
            // Gear at rank 0 can never be upgraded; otherwise UpgradeLevel must be below the cap
            // for its rank.
            return (this.IsUpgradeable() && (UpgradeLevel < GearSystemData.GetMaxUpgrade(RankLevel)));
        }

        public void Upgrade()
        {
            if (!CanUpgrade())
                throw new InvalidOperationException("CanUpgrade returned false!");

            UpgradeLevel++;
            // Scores are refreshed before the progression notice is sent.
            UpdateGearScores();
            MightyGlobalData.Instance.RemoteNotifyProgression(TrackedProgressionValue.ItemUpgraded, null, true);
        }

        public bool CanRankUp()
        {
            // Rank-up needs upgrades at the rank's cap and a rank below the lower of the gear's
            // maximum and the best available rank.
            return this.IsUpgradeable() && RankLevel < GetBestRankUpLevel() && UpgradeLevel >= GearSystemData.GetMaxUpgrade(RankLevel);
        }

        public static bool IsUpgradeable(int rankLevel)
        {
            return rankLevel > 0;
        }

        public bool IsUpgradeable()
        {
            return IsUpgradeable(RankLevel);
        }

        public void RankUp()
        {
            if (!CanRankUp())
                throw new InvalidOperationException("CanRankUp returned false!");

            // UpgradeLevel is cleared so the new rank starts from zero upgrades, and the scores
            // are recomputed after both fields change.
            UpgradeLevel = 0;
            RankLevel++;
            UpdateGearScores();
        }

        public byte GetBestRankUpLevel()
        {
            return Math.Min(RankLevelMax,
                            Singleton<GearSystemData>.Instance.BestAvailableRank);
        }

        /// <summary>
        /// Scores the item at its full potential (its max rank and quality); only the
        /// full-potential stats field is overwritten, Metascore is left unchanged.
        /// </summary>
        public float ComputeFullPotential()
        {
            float metascore = 0;
            // Scores by full-potential level, type and alignment instead of the gear's current
            // rank and upgrade, so the result does not depend on progress so far.
            Singleton<GearGenerator>.Instance.GetItemInfo(FullPotentialStatsLevel, EquipmentType, Alignment, out metascore, out m_fullPotentialStats);
            return metascore;
        }

        public float CompareMetascoreToEquipped()
        {
            // Returns 0 when this gear is the equipped one and its own score when the slot is
            // empty. Otherwise it returns the score difference, where positive means this gear
            // scores higher.
            if (IsEquipped)
                return 0;

            Gear equippedGear = MightyGlobalData.Instance.PlayerProfile.Stash.GetEquippedGear(GearSlot);
            if (equippedGear == null)
                return m_metascore;

            return m_metascore - equippedGear.m_metascore;
        }

        public StatsComponent ComputeStatisticsDifferenceWithEquipped()
        {
            // Returns empty stats when this gear is equipped, a copy of its own stats when the
            // slot is empty, and otherwise the per-stat difference from the equipped gear.
            if (IsEquipped)
                return new StatsComponent();

            StatsComponent statsDifference = null;
            Gear equippedGear = MightyGlobalData.Instance.PlayerProfile.Stash.GetEquippedGear(GearSlot);
            if (equippedGear == null)
                statsDifference = new StatsComponent(m_stats);
            else
                statsDifference = m_stats - equippedGear.Stats;

            return statsDifference;
        }

        /// <summary>
        /// Sorts higher values first, comparing rank, then upgrade level, maximum affix level,
        /// maximum rank and affix level. Subtracting y from x yields a negative result when x is
        /// higher, so x goes first. The byte and ushort fields widen to int, so the differences
        /// never wrap.
        /// </summary>
        private static int _CompareDescendingOrder(Gear x, Gear y)
        {
            int difference = 0;
            if ((difference = y.RankLevel - x.RankLevel) != 0)
                return difference;
            if ((difference = y.UpgradeLevel - x.UpgradeLevel) != 0)
                return difference;
            if ((difference = y.AffixLevelMax - x.AffixLevelMax) != 0)
                return difference;
            if ((difference = y.RankLevelMax - x.RankLevelMax) != 0)
                return difference;
            if ((difference = y.AffixLevel - x.AffixLevel) != 0)
                return difference;

            return y.GetHashCode() - x.GetHashCode();
        }

        public static Comparison<Gear> CompareDescendingOrder = _CompareDescendingOrder;

        public static Gear UrlToGear(string encodedUrl)
        {
            // The text "false" and the empty string both mean no gear. Invalid Base64 still
            // throws, because decoding sits outside the try, while JSON that fails to parse
            // returns null.
            if (encodedUrl == "false" || encodedUrl == string.Empty)
                return null;

            byte[] convertedUrl = Convert.FromBase64String(encodedUrl);
            string jsonString = System.Text.Encoding.ASCII.GetString(convertedUrl);
            try
            {
                Gear gear = JsonUtility.FromJson<Gear>(jsonString);
                return gear;
            }
            catch
            {
            }
            return null;
        }

        public static string GearToUrl(Gear gear)
        {
            string jsonString = JsonUtility.ToJson(gear);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
            string base64 = Convert.ToBase64String(bytes);
            return base64;
        }

        /// <summary>
        /// Two-level cache keyed by current value and then by maximum. It builds each "current|max"
        /// string once and reuses it, so (2, 5) always returns the same "2|5" instance.
        /// </summary>
        class TrackProgressionStringsCache : Dictionary<int, Dictionary<int, string>>
        {
            public string GetTrackProgressionString(int current, int max)
            {
                if (ContainsKey(current) == false)
                {
                    Add(current, new Dictionary<int, string>());
                }

                string trackProgressionString;
                if (this[current].TryGetValue(max, out trackProgressionString) == false)
                {
                    trackProgressionString = string.Format("{0}|{1}", current, max);
                    this[current].Add(max, trackProgressionString);
                }

                return trackProgressionString;
            }
        }

        /// <summary>
        /// These static caches are shared by every Gear; one caches rank strings and the other
        /// caches affix strings.
        /// </summary>
        static TrackProgressionStringsCache starsTrackProgressionStringsCache = new TrackProgressionStringsCache();
        static TrackProgressionStringsCache affixRankTrackProgressionStringsCache = new TrackProgressionStringsCache();

        string GetAffixRankProgression()
        {
            return affixRankTrackProgressionStringsCache.GetTrackProgressionString(AffixLevel, AffixLevelMax);
        }

        string GetStarsProgression()
        {
            return starsTrackProgressionStringsCache.GetTrackProgressionString(RankLevel, RankLevelMax);
        }

        public MightyTrackingManager.GearTrackingData GetTrackingData()
        {
            // Name comes from VisualGUID and AffixName from AffixGUID, and iLvl uses the current
            // stats level rather than the full-potential level.
            return new MightyTrackingManager.GearTrackingData
            {
                Name = GetGearName(),
                iLvl = StatsLevel,
                Stars = GetStarsProgression(),
                Slot = GearSlot.ToString(),
                AffixName = GetAffixName(),
                AffixRank = GetAffixRankProgression(),
                Element = Element.ToString()
            };
        }

        public MightyTrackingManager.GearShortTrackingData GetShortTrackingData()
        {
            return new MightyTrackingManager.GearShortTrackingData
            {
                Name = GetGearName(),
                iLvl = StatsLevel
            };
        }

        string GetGearName()
        {
            return VisualGUID;
        }

        string GetAffixName()
        {
            return AffixGUID;
        }
    }
}
