using System;
using System.Collections.Generic;
using GameServer;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.OMS;
using SimpleJSON;
using WelroLor;
using Xunit;

/// <summary>The online jobs through the game's services, against the stand-in game server on this machine.</summary>
public sealed class OnlineTests : IDisposable
{
    readonly GameServerStandIn m_server = new GameServerStandIn();

    public OnlineTests()
    {
        TestSetup.FreshPlayer();
        OnlineConfiguration.GameServerUrl = m_server.Start();
    }

    public void Dispose()
    {
        m_server.Stop();
        OnlineConfiguration.GameServerUrl = null;
    }

    /// <summary>Runs frames until the request has answered (at most 300 frames of 10 ms).</summary>
    static T Run<T>(T async) where T : Async
    {
        for (int i = 0; i < 300 && !async.Triggered; i++)
        {
            UnityEngine.PlayerLoop.RunFrame();
            System.Threading.Thread.Sleep(10);
        }
        Assert.True(async.Triggered, async + " did not answer");
        return async;
    }

    static OnlineMobileService Oms { get { return OnlineMainProcess.OnlineMobileServices; } }

    static void Register(string device)
    {
        Run(Oms.InitConfiguration(new Dictionary<string, string> { { "product", "game" }, { "portal", "All" }, { "version", "0.0.1" } }));
        Oms.DeviceUid = device;
        Assert.False(Run(Oms.RegisterDevice()).IsFailed);
    }

    /// <summary>The login sequence, making the player's federated profile with this much soft currency.</summary>
    static void Login(string device, string name, int softCurrency)
    {
        Oms.DeviceUid = device;
        var connection = new ConnectionCb();
        connection.CreateNewFederatedProfile = playerName => new FederatedProfile
        {
            { "public", new JSONClass { { "Name", name }, { "Level", new JSONData(3) } } },
            { "private", new JSONClass { { "SoftCurrency", new JSONData(softCurrency) } } },
        };
        OnlineMainProcess.GuildService.Connect(connection, OnlineConfiguration.ConnectionModeType.RestTelmerelToolkit);
        Assert.False(Run(connection).IsFailed, "login failed: " + connection.FailedValue);
    }

    [Fact]
    public void RegistersTheDeviceAndReadsTheServerTime()
    {
        Register("device-a");
        string federatedId = Oms.GetPlayerFederatedId();
        Assert.False(string.IsNullOrEmpty(federatedId));

        AsyncValue<DateTime> time = Run(OnlineMainProcess.Instance.RequestServerTime());
        Assert.False(time.IsFailed);
        Assert.InRange(time.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

        // The same device registered again keeps its federated id.
        Assert.False(Run(Oms.RegisterDevice()).IsFailed);
        Assert.Equal(federatedId, Oms.GetPlayerFederatedId());
    }

    [Fact]
    public void StoresTheFederatedProfileAndReadsItBack()
    {
        Login("device-b", "Ayla", 300);
        Assert.Equal("Ayla", Oms.Profile["public"]["Name"].Value);

        FederatedProfile profile = OnlineMainProcess.GuildService.GetPlayerFederatedProfile();
        profile["private"]["SoftCurrency"] = new JSONData(450);
        Assert.False(Run(Oms.SetPlayerFederatedProfile(profile)).IsFailed);

        AsyncValue<FederatedProfile> readBack = Run(OnlineMainProcess.GuildService.RequestFederatedProfile());
        Assert.Equal(450, readBack.Value["private"]["SoftCurrency"].AsInt);
        Assert.Equal("Ayla", readBack.Value["public"]["Name"].Value);
    }

    [Fact]
    public void CreatesAGuildAndFindsItBySearch()
    {
        Login("device-c", "Bran", 300);
        GuildService guilds = OnlineMainProcess.GuildService;

        AsyncValue<CreateResult> created = Run(guilds.CreateGuild("Iron Wolves", "guild_icon1", "We hunt", "AutoAccepted", 1, 0, "FR"));
        Assert.False(created.IsFailed, created.FailedValue is CreateResult ? ((CreateResult)created.FailedValue).ErrorMessage : null);
        long guildId = created.Value.GuildId;
        Assert.Equal(guildId, guilds.GetPlayerGuildId());
        Assert.Equal("leader", guilds.GetPlayerRole());
        // The creation cost is taken from the player's soft currency.
        Assert.Equal(100, guilds.GetSoftCurrency());

        // The search menu's pattern: the name between wildcards.
        var options = new GuildService.SearchOptions { Name = "*wolves*", Limit = 10 };
        AsyncValue<JSONNode> found = Run(guilds.SearchGuild("SearchGuild", options));
        JSONArray clans = found.Value["clans"].AsArray;
        Assert.Equal(1, clans.Count);
        Assert.Equal(guildId, Convert.ToInt64(clans[0]["id"].Value));
        Assert.Equal("Iron Wolves", clans[0]["name"].Value);

        // With too little soft currency left, a second guild is refused before any request.
        AsyncValue<CreateResult> second = Run(guilds.CreateGuild("Iron Bears", "guild_icon1", "", "AutoAccepted", 1, 0, "FR"));
        Assert.True(second.IsFailed);
    }

    [Fact]
    public void ARefusedReceiptReachesTheFailurePath()
    {
        Register("device-d");
        bool failed = false;
        bool succeeded = false;
        var receipt = new Dictionary<string, string> { { "action", "transaction" }, { "receipt", "{}" }, { "signature", "none" } };
        AsyncValue<ReceiptValidation> validation = Oms.ValidateIAPPurchase(receipt);
        validation.Then += () => succeeded = true;
        validation.Except += () => failed = true;

        Run(validation);
        Assert.True(failed);
        Assert.False(succeeded);
        Assert.Null(validation.Value);
        Assert.Contains("refused", ((Exception)validation.FailedValue).Message);
    }
}
