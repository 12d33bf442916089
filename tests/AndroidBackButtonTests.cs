/*
 * Checks the back button on its quit popup. An Escape key-up opens the popup unless a scene
 * callback is set, in which case the callback takes the press and the popup stays closed. Quitting
 * releases the native service's facade and asks the player loop to quit.
 */
using Rendavio;
using Rendavio.Online.UbiServices.Native;
using UnityEngine;
using Xunit;

public class AndroidBackButtonTests
{
    /// <summary>
    /// The popup starts hidden and is wired into the button's popup field.
    /// </summary>
    static AndroidBackButton NewBackButton(out GameObject popup)
    {
        popup = new GameObject("QuitPopup");
        popup.SetActive(false);
        var button = new GameObject("BackButton").AddComponent<AndroidBackButton>();
        TestSetup.Set(button, "m_quitPopup", popup);
        return button;
    }

    [Fact]
    public void BackShowsTheQuitPopupUnlessTheSceneHandlesIt()
    {
        TestSetup.FreshPlayer();
        AndroidBackButton button = NewBackButton(out GameObject popup);

        // A frame without a key press leaves the popup hidden.
        PlayerLoop.RunFrame();
        Assert.False(popup.activeSelf);
        Input.FeedKeyUp(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.True(popup.activeSelf);

        button.ClosePopup();
        int handled = 0;
        button.Callback = () => handled++;
        Input.FeedKeyUp(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.Equal(1, handled);
        Assert.False(popup.activeSelf);
    }

    [Fact]
    public void QuittingReleasesTheNativeServiceAndQuits()
    {
        TestSetup.FreshPlayer();
        AndroidBackButton button = NewBackButton(out GameObject _);
        // The service is initialised so that QuitApplication has a facade to release.
        var native = new NativeUbiService();
        native.Init();

        button.QuitApplication();

        Assert.Null(native.Facade);
        Assert.True(PlayerLoop.QuitRequested);
    }
}
