/*
 * Provides sound player instances of two kinds: single and random.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rendavio;
using Rendavio.Online;

namespace WelroLor
{
	public interface ISoundPlayerProvider
	{
		SoundPlayerSingle GetSoundPlayerInstance_Single();

		SoundPlayerRandom GetSoundPlayerInstance_Random();
	}
}
