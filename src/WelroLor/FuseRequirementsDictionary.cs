/*
 * Stores the fuse points needed to raise gear quality, keyed by the pair (maximum affix level,
 * current affix level). Lookups throw on a missing pair, and SetFuseRequirement inserts or
 * overwrites.
 */
using System;
using System.Collections.Generic;

namespace WelroLor
{
    public class FuseRequirementsDictionary : Dictionary<KeyValuePair<byte, byte>, ushort>
    {
        public FuseRequirementsDictionary()
            : base()
        {
        }

        public FuseRequirementsDictionary(int capacity)
            : base (capacity)
        {        
        }

        public ushort GetFuseRequirement(byte affixLevelMax, byte affixLevel)
        {
            // Key holds the maximum affix level and Value holds the current level, so (3,1) and
            // (1,3) are separate entries. KeyValuePair equality compares both parts.
            KeyValuePair<byte, byte> key = new KeyValuePair<byte, byte>(affixLevelMax, affixLevel);
            ushort fuseRequirement;
            if (!TryGetValue(key, out fuseRequirement))
            {
                string errorMsg = string.Format("No entry for Affix level max {0} and Affix level {1}!", affixLevelMax, affixLevel);
                throw new ArgumentOutOfRangeException(errorMsg);
            }

            return fuseRequirement;
        }

        public void SetFuseRequirement(byte affixLevelMax, byte affixLevel, ushort fuseRequirement)
        {
            KeyValuePair<byte, byte> key = new KeyValuePair<byte, byte>(affixLevelMax, affixLevel);
            // Inserts when absent and overwrites otherwise; repeated calls for one pair keep the
            // last requirement.
            if (!ContainsKey(key))
            {
                Add(key, fuseRequirement);
            }

            else
                this[key] = fuseRequirement;
        }
    }
}
