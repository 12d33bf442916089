using System.IO;
using Example;
using Rendavio;
using Rendavio.Online;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelroLor;
using Xunit;

/// <summary>
/// The start through MainProcess: boot scene 0 as the example builds it, run frames, and find the
/// player's saves; a second boot on the same data folder reads them back (its energy stock too); with the stand-in game server
/// running and the login options saying online, the boot goes online.
/// </summary>
public class BootTests
{
    static void Boot(int frames)
    {
        BootScene.Build();
        PlayerLoop.Run(frames);
    }

    static MightyPlayerProfile Profile { get { return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile; } }

    [Fact]
    public void FirstBootWritesTheProfileSaveAndASecondBootReadsItBack()
    {
        string data = TestSetup.FreshPlayer();
        Boot(5);
        Assert.True(File.Exists(Path.Combine(data, "persistent", "PlayerProfile.sav")));
        Assert.True(SingletonMonoBehaviour<SaveManager>.Instance.IsSaveExisting<MightyPlayerProfile>());
        Assert.NotNull(SingletonMonoBehaviour<MightyGlobalData>.Instance.SettingsManager);

        uint soft = Profile.Resources.SoftCurrency + 1234;
        Profile.Resources.AddCurrency(MightyCurrencyType.Soft, 1234);
        // Energy spent on a quest stays spent: the next boot does not fill the stock again.
        int energy = Profile.Energy.MaxEnergy - 6;
        Profile.Energy.RequestConsumeEnergy(6, null, e => Assert.Fail(e.ToString()));
        OnlineMainProcess.Instance.SaveProfile();

        PlayerLoop.Reset();
        Boot(5);

        Assert.Equal(soft, Profile.Resources.SoftCurrency);
        Assert.Equal(energy, Profile.Energy.CurrentEnergy);
    }

    [Fact]
    public void NewPlayerGoesThroughTheSilentLoginToTheFirstTutorialDungeon()
    {
        TestSetup.FreshPlayer();

        Boot(90);

        Assert.Equal((int)ScenesIndex.Loading, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(ScenesIndex.Loading, SingletonMonoBehaviour<MainProcess>.Instance.CurrentSceneIndex);
        Assert.Equal(GameModes.Tutorial, SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.GameMode);
        Assert.False(OnlineMainProcess.Instance.IsOnline);
        Assert.True(MightyTrackingManager.Initialized);
    }

    [Fact]
    public void NewPlayerBootsOnlineAgainstTheGameServer()
    {
        TestSetup.FreshPlayer();
        var server = new GameServer.GameServerStandIn();
        OnlineConfiguration.GameServerUrl = server.Start();
        try
        {
            BootScene.Build();
            var loginOption = new LoginOption();
            loginOption.OnlineOption.Online = true;
            SingletonMonoBehaviour<SaveManager>.Instance.Save(loginOption, true);
            for (int i = 0; i < 300 && SceneManager.GetActiveScene().buildIndex != (int)ScenesIndex.Loading; i++)
            {
                PlayerLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }

            Assert.True(OnlineMainProcess.Instance.IsOnline);
            Assert.Equal((int)ScenesIndex.Loading, SceneManager.GetActiveScene().buildIndex);
            string federatedId = OnlineMainProcess.GuildService.GetPlayerFederatedId();
            Assert.Equal(federatedId, OnlineMainProcess.GuildService.GetPlayerFederatedProfile()["federated_id"].Value);
            Assert.NotEqual(System.DateTime.MaxValue, SingletonMonoBehaviour<MainProcess>.Instance.ServerTimeProvider.ServerTimeEstimation);
        }
        finally
        {
            server.Stop();
            OnlineConfiguration.GameServerUrl = null;
        }
    }
}
