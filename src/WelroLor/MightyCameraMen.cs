/*
 * Camera roles are valued 0 to 7, with NbCameras at 8 as their count.
 */
namespace WelroLor
{
	public enum MightyCameraMen
	{
		Game,
		Intro,
		Outro,
		FloorIntro,
		FloorOutro,
		BossIntro,
		BossEpicIntro,
		Free,
		NbCameras
	}
}
