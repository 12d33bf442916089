/*
 * Binds an AudioComponent to the GameAudio held by the game singleton, which through the base
 * class is also its player provider.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public sealed class GameAudioComponent : AudioComponent
	{
		public GameAudioComponent(Transform soundPlayersAttach) : base(soundPlayersAttach)
		{
		}

		protected override BaseAudio AudioManager
		{
			get { return SingletonMonoBehaviour<MightyBaseGame>.Instance.GameAudio; }
		}
	}
}
