/*
 * Tests that login options survive a round trip through the SaveManager: saved to Login.conf in
 * the persistent data path, then read back into a fresh instance with every online field intact.
 */
using System.IO;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class LoginOptionTests
{
    [Fact]
    public void LoginOptionsSavedToTheLoginFileComeBackOnTheNextStart()
    {
        TestSetup.FreshPlayer();
        SaveManager saves = new GameObject("Save").AddComponent<SaveManager>();
        var options = new LoginOption();
        options.OnlineOption.Online = true;
        options.OnlineOption.SandboxIndex = 5;
        options.OnlineOption.ProxyName = "localhost:3128";
        // This first save is expected to return false, still write the file and clear IsDirty; the
        // later save with true as its second argument returns true.
        Assert.False(saves.Save(options));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Login.conf")));
        Assert.False(options.IsDirty);

        var loaded = new LoginOption();
        // loadSavable fills the instance it is given and returns true here.
        Assert.True(saves.loadSavable(loaded));
        Assert.True(loaded.OnlineOption.Online);
        Assert.Equal(5, loaded.OnlineOption.SandboxIndex);
        Assert.Equal("localhost:3128", loaded.OnlineOption.ProxyName);
        Assert.True(saves.Save(loaded, true));
    }
}
