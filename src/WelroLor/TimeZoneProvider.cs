/*
 * Returns the player's time zone from the online player profile once the online main process is
 * fully initialized. Before that, it returns int.MaxValue as a float sentinel.
 */
namespace WelroLor
{
    /// <summary>
    /// Provides the player's time zone, read from the online player profile.
    /// </summary>
    public sealed class TimeZoneProvider : ITimeZoneProvider
    {
        #region Members.

        #endregion

        #region Methods.

        public TimeZoneProvider()
        {

        }
        // ---------------------------------------- //
        public float TimeZoneEstimation
        {
            get
            {
                OnlineMainProcess   mainProcess     = OnlineMainProcess.Instance;
                if (mainProcess == null || !mainProcess.IsFullyInitialized)
                    return TIMEZONE_STANDARD;

                return mainProcess.PlayerProfile.Timezone;
            }
        }

        #endregion

        #region Inner objects.

        /// <summary>
        /// ServerTimeProvider checks for this same value.
        /// </summary>
        private const float TIMEZONE_STANDARD   = int.MaxValue;

        #endregion
    }
}
