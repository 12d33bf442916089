/*
 * Base for serializable level-up rewards, each delivering itself for a given level.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public abstract class LevelUpRewardData
    {
        public abstract void GetReward(int level);
    }
}
