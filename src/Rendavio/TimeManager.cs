using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// The two clocks of the game. The game clock follows Time.timeScale, so it stops while the game
    /// is paused (time scale 0) and slows down with it; the GUI clock always runs.
    /// </summary>
    public static class TimeManager
    {
        public static float GameDeltaTime { get { return Time.deltaTime; } }

        public static float GUIDeltaTime { get { return Time.unscaledDeltaTime; } }

        /// <summary>
        /// Game time since the start, paused along with the game.
        /// </summary>
        public static float GameTimeSinceStartup { get { return Time.time; } }

        /// <summary>
        /// Real time at which the current frame started.
        /// </summary>
        public static float LastFrameTime { get { return Time.unscaledTime; } }
    }
}
