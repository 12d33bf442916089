/*
 * Bundles intro music, loop music and four RoomAudioInfo reverb slots into one preset.
 */
using UnityEngine;
using Rendavio;
using WelroLor;


public class PresetSoundData : MightyScriptableObject
{
	public SoundData		MusicIntro				= null;
	public SoundData		MusicLoop				= null;
	public RoomAudioInfo[]	RoomAudioInfo			= new RoomAudioInfo[4];
}
