/*
 * Gives rewards a non-serialized link to the level-up data they report to.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public abstract class MightyLevelUpRewardData : LevelUpRewardData
    {
        #region Variables

        [NonSerialized]
        public MightyLevelUpsData MightyLevelUpDataReference;

        #endregion
    }
}
