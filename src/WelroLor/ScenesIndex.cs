/*
 * Scene ids start with None at -1, then count from MainScene at 0 to Game_Tutorial at 7.
 */
using Rendavio;

namespace WelroLor
{
	public enum ScenesIndex
	{
		None = -1,
		MainScene,
		Launcher,
		Menu,
		Loading,
		Game_Story,
		Game_Rift,
		Login,
        Game_Tutorial
	}
}
