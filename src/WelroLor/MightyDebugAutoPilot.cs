/*
 * Debug helpers: one spawns an automation object when the command line asks for it, and the other
 * starts the chosen story quest as a Rift stage.
 */
using Rendavio;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace WelroLor
{
    public class MightyDebugAutoPilot : MonoBehaviour
    {
        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without that symbol. With
        /// an automated flag set, the new GameObject carries both components, so their Unity
        /// callbacks run from then on.
        /// </summary>
        [Conditional("DEBUG")]
        public static void TryStartAutomation()
        {
            if (CommandLineArguments.GetBoolean("automated", false))
                new GameObject("AutoPilot", typeof(MightyDebugAutoPilot), typeof(PerformanceTracker));
        }
    }

    public class Debug_RiftLauncher : MonoBehaviourExtended
    {
        public MenuStoryQuest  menuStoryQuest;

        public void LaunchRiftStage()
        {
            // Uses NORMAL difficulty for both the potion data and the level description, and
            // narrows the quest index to a byte.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.StartQuest(
                new LevelDescriptionData(
                    menuStoryQuest.m_castleData.CastleId, 
                    (byte)menuStoryQuest.m_questIndex, 
                    GameModes.Rift,
                    WelroLor.HealPotionData.GetPotionData(GameModes.Rift, StoryCastleDifficulty.NORMAL),
                    StoryCastleDifficulty.NORMAL
                ));
        }
    }
}
