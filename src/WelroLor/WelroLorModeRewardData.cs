/*
 * A game mode reward that, when fetched, reports its GameModeId and the level to the owning data's
 * game mode watchers.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public sealed class WelroLorModeRewardData : MightyLevelUpRewardData
    {
        public GameModeId GameModeId;

        public override void GetReward(int level)
        {
            MightyLevelUpDataReference.ProvideGameModeReward(level, GameModeId);
        }
    }
}
