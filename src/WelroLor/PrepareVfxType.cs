/*
 * Two phases of a prepare VFX: Start and Loop.
 */
namespace WelroLor
{
	public enum PrepareVfxType
	{
		Start,
		Loop
	}
}
