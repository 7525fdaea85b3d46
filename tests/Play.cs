using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the game from its start as the players would.</summary>
public static class Play
{
    /// <summary>From the main menu into the lobby, each pad pressing start.</summary>
    public static InputDevice[] Lobby(int players)
    {
        GameHost.Start();
        GameHost.Click("Play");
        var pads = new InputDevice[players];
        for (int i = 0; i < players; i++)
        {
            pads[i] = new InputDevice("Gamepad " + (i + 1));
            GameHost.Press(pads[i], "start");
            Host.Run(0.04f);
        }
        return pads;
    }

    /// <summary>Every pad readies up and the given minigame loads; by default waits out the spawn knockout.</summary>
    public static InputDevice[] Minigame(string scene, int players, float wait = 3.1f)
    {
        InputDevice[] pads = Lobby(players);
        StateManager.Instance.minigames.RemoveAll(m => m.sceneName != scene);
        foreach (InputDevice pad in pads) GameHost.Press(pad, "buttonNorth");
        Host.Run(1.2f + wait);
        return pads;
    }

    public static PlayerController Player(int index) => PlayerManager.Instance.Players[index].PlayerController;

    public static HandController Hand(Component fighter, string side) =>
        Utility.FindChild(fighter.transform, "GDR:" + side + "Hand").GetComponent<HandController>();

    public static Transform Find(string name) => GameObject.Find(name).transform;

    public static string Music => AudioManager.Instance.Source.clip.name;

    /// <summary>Puts a character's feet on a platform's top.</summary>
    public static void StandOn(PlayerController player, string platform) => player.transform.position = Find(platform).position;
}
