/*
 * Maps a gear piece's affix level, rank level and maximum rank level to a fuse-point value.
 * GetFusePoints builds the composite key from a Gear and throws when no entry exists.
 * SetFusePoints inserts or overwrites the entry for the same three levels, so the table has to be
 * filled through it before any lookup.
 */
using System;
using System.Collections.Generic;

namespace WelroLor
{
    public class FusePointsConversionDictionary : Dictionary<FusePointsConversionDictionaryKey, ushort>
    {
        public FusePointsConversionDictionary()
            : base()
        {
        }

        public FusePointsConversionDictionary(int capacity)
            : base(capacity)
        {
        }

        public ushort GetFusePoints(Gear gear)
        {
            // Only AffixLevel, RankLevel and RankLevelMax go into the key; AffixLevelMax and
            // UpgradeLevel do not affect the lookup.
            FusePointsConversionDictionaryKey key =
                new FusePointsConversionDictionaryKey
                {
                    AffixLevel = gear.AffixLevel,
                    RankLevel = gear.RankLevel,
                    RankLevelMax = gear.RankLevelMax
                };

            ushort fusePoints;
            if (!TryGetValue(key, out fusePoints))
            {
                string errorMsg = string.Format("No entry for Affix level {0}, Rank level {1} and Rank level max {2}!",
                    key.AffixLevel, key.RankLevel, key.RankLevelMax);
                throw new ArgumentOutOfRangeException(errorMsg);
            }

            return fusePoints;

        }
        /// <summary>
        /// The parameters come in the order max rank, rank, affix, which is the reverse of the
        /// key's initializer order, so callers must pass the levels in this order.
        /// </summary>
        public void SetFusePoints(byte RankLevelMax, byte RankLevel, byte AffixLevel, ushort fusePoints)
        {
            FusePointsConversionDictionaryKey key = 
                new FusePointsConversionDictionaryKey
                {
                    AffixLevel = AffixLevel,
                    RankLevel = RankLevel,
                    RankLevelMax = RankLevelMax
                };

            // Inserts when the key is absent and overwrites otherwise, so setting the same three
            // levels twice keeps the last value.
            if (!ContainsKey(key))
            {
                Add(key, fusePoints);
            }

            else
                this[key] = fusePoints;
        }
    }

}
