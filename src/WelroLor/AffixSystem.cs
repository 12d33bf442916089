namespace WelroLor
{
    using System;

    /// <summary>
    /// Gathering of constant used accros the affixe system
    /// </summary>
    public static class AffixSystem
    {
        /// <summary>
        /// System.Random is not thread-safe; all affix rolls are expected to happen on one thread.
        /// </summary>
        private static Random m_RNG = new Random();

        public static Random RNG
        {
            get { return m_RNG; }
        }
    }
}
