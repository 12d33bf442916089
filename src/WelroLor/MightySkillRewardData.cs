/*
 * A skill reward that, when fetched, hands its SkillData and the level to the owning data's skill
 * watchers.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public sealed class MightySkillRewardData : MightyLevelUpRewardData
    {
        public SkillData SkillData;

        public override void GetReward(int level)
        {
            MightyLevelUpDataReference.ProvideSkillReward(level, SkillData);
        }
    }
}
