/*
 * Checks the pregame lobby: pads joining, music selection with the dpad, and readying up into a
 * minigame. Pads are made through Play.Lobby, which presses start on each one in turn. Dpad and
 * ready inputs are then applied, and the test reads PlayerManager, the current music clip and the
 * lobby's labels. Timing asserts bracket the one-second delay between everyone being ready and the
 * scene change.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Counts the Outline components under the player-space container, one per shown player box.
    /// </summary>
    static int ShownBoxes => GameObject.FindGameObjectWithTag("PlayerSpaceContainer").GetComponentsInChildren<Outline>().Length;

    [Fact]
    public void MusicSelectionStepsTracksFromThePlayersOwnPadPastHalfDeflection()
    {
        InputDevice[] pads = Play.Lobby(2);
        string first = Play.Music;

        // The second pad's full right dpad steps the track. Returning from 1 to 0.4 stays below
        // half deflection and changes nothing.
        Host.Set(pads[1], "dpad/x", 1f);
        string second = Play.Music;
        Assert.NotEqual(first, second);
        Host.Set(pads[1], "dpad/x", 0.4f);
        Assert.Equal(second, Play.Music);
        // A deflection of -0.6 from the first pad steps back.
        Host.Set(pads[0], "dpad/x", -0.6f);
        Assert.Equal(first, Play.Music);
        // An unjoined pad is ignored.
        Host.Set(new InputDevice("Gamepad 3"), "dpad/x", 1f);
        Assert.Equal(first, Play.Music);
    }

    [Fact]
    public void TrackSelectionWrapsPastBothEndsWithoutTheMenuTrack()
    {
        InputDevice[] pads = Play.Lobby(1);
        string first = Play.Music;
        // Two steps in either direction come back to the starting track.
        Host.Set(pads[0], "dpad/x", 1f);
        Host.Set(pads[0], "dpad/x", 1f);
        Assert.Equal(first, Play.Music);
        Host.Set(pads[0], "dpad/x", -1f);
        Host.Set(pads[0], "dpad/x", -1f);
        Assert.Equal(first, Play.Music);
    }

    [Fact]
    public void EachNewPadJoinsOnceWithACharacterAndABox()
    {
        Play.Lobby(1);
        Transform firstCharacter = PlayerManager.Instance.Players[0].Character;
        Assert.Equal(1, ShownBoxes);

        var second = new InputDevice("Gamepad 2");
        // A new pad pressing start adds a second player, score entry and box. It also rebuilds the
        // characters: the first one is destroyed, and Unity's overloaded == reports it as null.
        GameHost.Press(second, "start");
        Host.Run(0.04f);
        Assert.Equal(2, PlayerManager.Instance.Players.Count);
        Assert.Equal(2, StateManager.Instance.scoreBoard.Scores.Count);
        Assert.Equal(2, ShownBoxes);
        Assert.True(firstCharacter == null);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Player").Length);
        // The second pad maps to ID 1, and a pad that never joined maps to null.
        Assert.Equal(1, PlayerManager.Instance.GetPlayerFromDevice(second).ID);
        Assert.Null(PlayerManager.Instance.GetPlayerFromDevice(new InputDevice("Gamepad 3")));
    }

    [Fact]
    public void RepeatedOrOutOfLobbyStartPressesAddNoPlayer()
    {
        InputDevice[] pads = Play.Lobby(1);
        GameHost.Press(pads[0], "start");
        Host.Run(0.04f);
        Assert.Single(PlayerManager.Instance.Players);
        Assert.Equal(1, ShownBoxes);

        // Back at the main menu, start presses add no player.
        GameHost.Start();
        GameHost.Press(new InputDevice("Gamepad 1"), "start");
        Host.Run(0.04f);
        Assert.Empty(PlayerManager.Instance.Players);
    }

    [Fact]
    public void ReadyPlayersStartARandomMinigameOneSecondLater()
    {
        InputDevice[] pads = Play.Lobby(2);
        Text label = GameObject.Find("ReadyPlayersDisplay").GetComponent<Text>();
        PlayerController first = Play.Player(0);

        // Readying plays the ready sound, raises the arms, and updates the label to 1/2 in white.
        GameHost.Press(pads[0], "buttonNorth");
        Assert.True(first.PlayerData.IsReady);
        Assert.True(first.Ragdoll.readySound.isPlaying);
        Host.Run(0.6f);
        Assert.Equal("Ready: 1/2", label.text);
        Assert.Equal(Color.white, label.color);
        Assert.Same(first.Ragdoll.raiseArmsAnimation, Play.Hand(first, "Right").CurrentAnimation);

        GameHost.Press(pads[1], "buttonNorth");
        Host.Run(0.04f);
        Assert.Equal("Ready: 2/2", label.text);
        Assert.Equal(Color.green, label.color);
        // Both ready turns the label green. At 0.89 s the lobby is still loaded; by 1.09 s one of
        // the listed minigames is.
        Host.Run(0.85f);
        Assert.Equal("PregameLobby", GameHost.Scene);
        Host.Run(0.2f);
        Assert.Contains(GameHost.Scene, StateManager.Instance.minigames.Select(m => m.sceneName));
        Assert.False(PlayerManager.Instance.InPreLobby);
        Transform spawns = Play.Find("Spawnpoints");
        // Players are placed on the spawn points in order, with player i on child i.
        for (int i = 0; i < 2; i++)
            Assert.Equal(spawns.GetChild(i).position, PlayerManager.Instance.Players[i].Character.position);
    }

    [Fact]
    public void ReadyTogglesAndALobbyThatStopsBeingReadyWaitsForAllAgain()
    {
        InputDevice[] pads = Play.Lobby(2);
        foreach (InputDevice pad in pads) GameHost.Press(pad, "buttonNorth");
        Host.Run(0.5f);
        // Half a second after all were ready, the second pad unreadies. A second later the game is
        // still in the lobby.
        GameHost.Press(pads[1], "buttonNorth");
        Assert.False(Play.Player(1).PlayerData.IsReady);
        Host.Run(1);
        Assert.Equal("PregameLobby", GameHost.Scene);

        GameHost.Press(pads[1], "buttonNorth");
        Host.Run(0.5f);
        // After re-readying, the delay counts again from the new ready: at 0.5 s it is still the
        // lobby, and at 1.1 s it is not.
        Assert.Equal("PregameLobby", GameHost.Scene);
        Host.Run(0.6f);
        Assert.NotEqual("PregameLobby", GameHost.Scene);
    }
}
