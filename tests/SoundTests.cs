/*
 * Checks sound playback. A SoundData asset caps how many copies of it play at once, and a test
 * provider builds single sound players wired to their AudioSource. The first test drives players
 * through SoundPlayerSingleData.GetInstance, Play and ManualUpdate while reading the asset's live
 * instance count. The second boots the start scene and plays two menu sounds through the shared
 * audio.
 */
using System.Collections.Generic;
using System.Linq;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class SoundTests
{
    /// <summary>The audio manager's part: a sound-player object with its AudioSource set, as its prefab has.</summary>
    sealed class Players : ISoundPlayerProvider
    {
        public SoundPlayerSingle GetSoundPlayerInstance_Single()
        {
            var go = new GameObject("SoundPlayer");
            var source = go.AddComponent<AudioSource>();
            var player = go.AddComponent<SoundPlayerSingle>();
            // The AudioSource goes into the private field by name before the player is handed out.
            TestSetup.Set(player, "m_AudioSource", source);
            return player;
        }

        public SoundPlayerRandom GetSoundPlayerInstance_Random() { return null; }
    }

    [Fact]
    public void NoMoreCopiesOfASoundPlayAtOnceThanItsCapAndAFinishedOneFreesItsSlot()
    {
        TestSetup.FreshPlayer();
        var sound = ScriptableObject.CreateInstance<SoundData>();
        sound.m_Sounds = new List<AudioClip> { AudioClip.Create("hit", 44100, 1, 44100, false) };
        // With a cap of 2, the third and fourth Play calls below find both slots taken.
        sound.m_SoundInstanceCountMax = 2;
        sound.m_SoundSourceData = ScriptableObject.CreateInstance<SoundSourceData>();
        sound.m_SoundSourceData.Volume = 0.5f;
        // Equal bounds give a fixed pitch of 1.
        sound.m_SoundSourceData.PitchRandomMin = sound.m_SoundSourceData.PitchRandomMax = 1f;
        var data = ScriptableObject.CreateInstance<SoundPlayerSingleData>();
        var provider = new Players();

        var players = new List<SoundPlayer>();
        for (int i = 0; i < 4; i++)
        {
            SoundPlayer player = data.GetInstance(sound, provider);
            player.Play();
            players.Add(player);
        }

        Assert.True(players[0].IsPlaying());
        Assert.True(players[1].IsPlaying());
        Assert.False(players[2].IsPlaying());
        Assert.False(players[3].IsPlaying());
        Assert.Equal(0.5f, players[0].Volume);
        Assert.Equal(2, sound.m_SoundInstanceCountCurrent);

        // The clip is 44100 samples at 44100 Hz, one second long, and the frames run here are
        // enough for players[0] to finish.
        for (int i = 0; i < 35; i++)
            UnityEngine.PlayerLoop.RunFrame();
        Assert.True(players[0].IsFinished());
        // ManualUpdate lets the finished player give back its slot, so the count drops from 2 to 1
        // while players[1] still holds the other.
        players[0].ManualUpdate();
        Assert.Equal(1, sound.m_SoundInstanceCountCurrent);
        players[2].Play();
        Assert.True(players[2].IsPlaying());
        // players[2] has taken the freed slot, so the cap is reached again and players[3] stays
        // silent.
        players[3].Play();
        Assert.False(players[3].IsPlaying());
    }

    [Fact]
    public void AMenuButtonsSoundPlaysThroughTheSharedAudioOfTheStartsSceneZero()
    {
        TestSetup.FreshPlayer();
        Example.BootScene.Build();
        UnityEngine.PlayerLoop.Run(5);
        SharedAudio audio = SingletonMonoBehaviour<MainProcess>.Instance.SharedAudio;

        audio.PlayButtonReleased();
        audio.PlayBackButtonReleased();

        SoundPlayerSingle[] playing = audio.GetComponentsInChildren<SoundPlayerSingle>().Where(p => p.IsPlaying()).ToArray();
        // Names are sorted before comparing, so the order in which the players were found does not
        // matter.
        Assert.Equal(new[] { "ButtonBackReleased", "ButtonReleased" }, playing.Select(p => p.AudioSource.clip.name).OrderBy(n => n));
        Assert.All(playing, p => Assert.Same(p.GetComponent<AudioSource>(), p.AudioSource));
    }
}
