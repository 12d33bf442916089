/*
 * Reads a story castle's progress and unlock state from the player profile. Start shows the
 * normal-difficulty count. A press plays a sound, opens quest selection when that selection holds
 * a different castle, and then reports the castle selection to tutorial tracking.
 */
using Rendavio;

namespace WelroLor
{
	public sealed class MenuCastleStory : MenuCastle
	{
		protected override void Start()
		{
			base.Start();

			Refresh(StoryCastleDifficulty.NORMAL);
		}

		public void Refresh(StoryCastleDifficulty difficulty)
		{
			// Determine objectives completed for this difficulty
			int objectiveCount = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.GetStoryCastleObjectivesCompletedCount(Castle.CastleId, difficulty);
			// The base overload clamps this count and formats it as the progress text.
			Refresh(objectiveCount);
		}

		public override bool IsUnlocked()
		{
			return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsStoryCastleUnlocked(Castle.CastleId);
		}

		public override void NoticePress()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased(false);

			// If quest selection belongs to another castle, swap and show it
			if (SingletonMonoBehaviour<MenuStoryQuest>.Instance.m_castleData != Castle)
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowQuestSelection(Castle);
			}

			MightyTutorialTracking.TryTrackCastleSelection();
		}
	}
}
