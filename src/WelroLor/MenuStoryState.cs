/*
 * Menu story states Hidden, Idle, LevelSelection and QuestBriefing, valued 0 to 3.
 */
namespace WelroLor
{
	public enum MenuStoryState
	{
		Hidden,
		Idle,
		LevelSelection,
		QuestBriefing
	}
}
