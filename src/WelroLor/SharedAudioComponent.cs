/*
 * AudioComponent whose AudioManager is MainProcess's SharedAudio; the transform goes to the base
 * constructor.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public sealed class SharedAudioComponent : AudioComponent
	{
		protected override BaseAudio AudioManager
		{
			get { return SingletonMonoBehaviour<MainProcess>.Instance.SharedAudio; }
		}

		public SharedAudioComponent(Transform soundPlayersAttach)
			: base(soundPlayersAttach)
		{ }
	}
}
