/*
 * Checks the main menu screens, the volume slider, the credits label and the music played in menus
 * and in game. Scenes are changed with GameHost.Click or StateManager.LoadMainMenu, and the tests
 * then read the loaded scene name, UI components or the audio source.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void MenuButtonsOpenTheirScreensAndQuitEndsTheGame()
    {
        Play.Lobby(1);
        Assert.Equal("PregameLobby", GameHost.Scene);
        Assert.Single(PlayerManager.Instance.Players);
        StateManager.Instance.LoadMainMenu();
        Host.Run(0.04f);
        Assert.Equal("MainMenu", GameHost.Scene);
        Assert.Equal("Menu theme", Play.Music);

        GameHost.Click("Options");
        Assert.Equal("Options", GameHost.Scene);
        GameHost.Click("Main menu");
        GameHost.Click("Credits");
        Assert.Equal("Credits", GameHost.Scene);
        GameHost.Click("Main menu");
        GameHost.Click("Play");
        Assert.Equal("PregameLobby", GameHost.Scene);
        // Entering the lobby from the menu starts with no players.
        Assert.Empty(PlayerManager.Instance.Players);

        StateManager.Instance.LoadMainMenu();
        Host.Run(0.04f);
        GameObject.Find("Quit").GetComponent<Button>().onClick.Invoke();
        // After Quit, a run reports false because the game has ended.
        Assert.False(Host.Run(0.02f));
    }

    [Fact]
    public void VolumeSliderShowsTheVolumeAndStepsItTowardTheSlider()
    {
        GameHost.Start();
        GameHost.Click("Options");
        Slider slider = GameObject.Find("VolumeSlider").GetComponent<Slider>();
        Assert.Equal(10, slider.value);

        // Each slider change moves the volume one 0.1 step toward slider/10. From 1.0, a value of
        // 2 gives 0.9, 3 gives 0.8, and 9 gives 0.9.
        slider.value = 2;
        Assert.Equal(0.9f, AudioManager.Instance.Source.volume, 3);
        slider.value = 3;
        Assert.Equal(0.8f, AudioManager.Instance.Source.volume, 3);
        slider.value = 9;
        Assert.Equal(0.9f, AudioManager.Instance.Source.volume, 3);

        GameHost.Click("Main menu");
        GameHost.Click("Options");
        // Reopening Options shows the slider at volume × 10, which is 9.
        Assert.Equal(9, GameObject.Find("VolumeSlider").GetComponent<Slider>().value, 3);
    }

    [Fact]
    public void CreditsLabelNamesAssetArtistAndUrlAndHidesWithoutAsset()
    {
        GameHost.Start();
        GameHost.Click("Credits");
        Assert.Equal("\"Party Theme\" by A. Composer\nhttps://example.org/party-theme", GameObject.Find("CreditGrabber").GetComponent<Text>().text);

        GameObject empty = new GameObject("Unfilled credits");
        empty.AddComponent<CreditGrabber>();
        // A CreditGrabber with no asset deactivates its object as soon as it is added.
        Assert.False(empty.activeSelf);
    }

    [Fact]
    public void MenuTrackLoopsAndInGameTracksFollowEachOther()
    {
        GameHost.Start();
        // After 12 s the menu theme is still the clip and still playing.
        Host.Run(12);
        Assert.Equal("Menu theme", Play.Music);
        Assert.True(AudioManager.Instance.Source.isPlaying);

        GameHost.Click("Play");
        string first = Play.Music;
        Assert.StartsWith("Ingame track", first);
        // In game, a different in-game track follows after about 20 s, and 20 s later the first
        // one comes back.
        Host.Run(20.1f);
        Assert.StartsWith("Ingame track", Play.Music);
        Assert.NotEqual(first, Play.Music);
        Host.Run(20);
        Assert.Equal(first, Play.Music);
    }
}
