/*
 * AudioComponent whose AudioManager is the MightyMenuSystem singleton's MenuAudio; the transform
 * goes to the base constructor.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public sealed class MenuAudioComponent : AudioComponent
	{
		protected override BaseAudio AudioManager
		{
			get { return SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuAudio; }
		}

		public MenuAudioComponent(Transform soundPlayersAttach)
			: base(soundPlayersAttach)
		{ }
	}
}
