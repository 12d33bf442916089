using Rendavio;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// The game scene's 3C module (camera, controls, characters): MightyBaseGame drives it through
	/// ManualUpdate and calls it at each step of the session; it hands each step on to the entities
	/// manager (characters and their controls) and the dungeon camera, which moves in its own LateUpdate.
	/// </summary>
	public class Mighty3CManager : MonoBehaviourExtended
	{
		private MightyCameraManager DungeonCamera
		{
			get { return SingletonMonoBehaviour<CameraManager>.Instance as MightyCameraManager; }
		}

		private WelroLorEntitiesManager Entities
		{
			get { return SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance; }
		}

		public override void ManualUpdate()
		{
			Entities.ManualUpdate();
		}

		/// <summary>
		/// Spawns the player (and summon); after the first floor the camera plays the floor intro,
		/// on the first one it keeps its initial intro state.
		/// </summary>
		public void StartIntro(bool isFirstFloor)
		{
			Entities.SpawnPlayer(isFirstFloor);
			if (!isFirstFloor)
				DungeonCamera.StartFloorIntro();
		}

		/// <summary>
		/// Gives the camera back to the game, after a floor load (isFloorStart) as after the boss
		/// intro.
		/// </summary>
		public void StartGame(bool isFloorStart)
		{
			DungeonCamera.StartGame();
		}

		public void StartFloorOutro()
		{
			DungeonCamera.StartFloorOutro();
		}

		public void StartBossIntro()
		{
			DungeonCamera.StartBossIntro();
		}

		public void StartOutro(bool isVictoryOutro)
		{
			Entities.StartOutro(isVictoryOutro);
			DungeonCamera.StartOutro();
		}

		public void RetryLevel()
		{
			Entities.RetryLevel();
		}

		public void OnBeforeLoadingFloor()
		{
			Entities.OnBeforeLoadingFloor();
		}

		public void OnFloorLoaded()
		{
			Entities.OnFloorLoaded();
		}

		public void RevivePlayer()
		{
			Entities.RevivePlayer();
			DungeonCamera.StartGame();
		}
	}
}
